          /*
           * Jitters one object's local position and rotation for a set time after a delay, then
           * puts back the pose it had when the jitter began. begin_shake starts the shake
           * coroutine, and the is_shaking flag keeps a second run from starting while one is
           * active.
           */
          using UnityEngine;
using System.Collections;

public class CCameraShake : MonoBehaviour 
{
	#region Members

	[SerializeField] float duration;
	[SerializeField] GameObject shaking_object;
    [SerializeField] float delay;

	/// <summary>
	/// Radius of the random position offset, in local units; each rotation component moves by a
	/// fifth of it, so 0.05 gives up to ±0.01.
	/// </summary>
	[SerializeField] float shake_intensity = 0.05f;

	// A shake that starts while another runs would take the shaken pose as the one to restore.
	bool is_shaking;
	
	#endregion

	public void begin_shake()
	{
		// StartCoroutine runs shake up to its first yield at once, so the flag is already true
		// when this returns and a second call in the same frame is skipped.
		if (!is_shaking)
			StartCoroutine(shake());
	}

	void OnDisable()
	{
		// Deactivating the object stops the running shake.
		is_shaking = false;
	}

	IEnumerator shake()
	{
		is_shaking = true;
        yield return new WaitForSeconds(delay);

		// Read after the delay, so moves made during the delay become the pose that is restored.
		Vector3 original_pos = shaking_object.transform.localPosition;
		Quaternion original_rotation = shaking_object.transform.localRotation;
		
		float begin = Time.time;
		// WaitForSeconds resumes only on a frame, so the number of steps depends on frame rate as
		// well as duration.
		while (Time.time - begin < duration)
		{
			shaking_object.transform.localPosition = original_pos + Random.insideUnitSphere * shake_intensity;
			shaking_object.transform.localRotation = new Quaternion(original_rotation.x + Random.Range(-shake_intensity, shake_intensity) * 0.2f,
			                                                        original_rotation.y + Random.Range(-shake_intensity, shake_intensity) * 0.2f,
			                                                        original_rotation.z + Random.Range(-shake_intensity, shake_intensity) * 0.2f,
			                                                        original_rotation.w + Random.Range(-shake_intensity, shake_intensity) * 0.2f);
			yield return new WaitForSeconds(0.01f);
		}

		// Restores the stored pose exactly, dropping the last random offset.
		shaking_object.transform.localPosition = original_pos;
		shaking_object.transform.localRotation = original_rotation;
		is_shaking = false;
	}
}
