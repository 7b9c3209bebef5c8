using UnityEngine;

public class CSingletonMonobehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	#region Members

	/// <summary>
	/// The scene's one component of type T.
	/// </summary>
	public static T Instance
	{
		get { return FindObjectOfType<T>(); }
	}

	#endregion
}
