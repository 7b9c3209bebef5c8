          /*
           * Renders a fixed-size snapshot from a 3D camera and then from the GUI camera into one
           * shared render texture, and copies the result into a readable texture that can be
           * written out as PNG. Awake creates both textures and sets culling masks so that the
           * main camera never draws the ui_for_capture layer and the capture camera skips both
           * that layer and characters. snapshot runs the 3D pass before the UI pass. The pixels
           * are read only at the end of the UI pass, so screenshot_texture holds whatever the
           * render texture contains after both cameras have drawn.
           */
          using UnityEngine;

public class CCaptureManager : CSingletonMonobehaviour<CCaptureManager>
{
	#region Members

	// serialize field
	[SerializeField] private Camera camera_for_capture;
	[SerializeField] private GameObject[] ui_marks_with_capture;

	// member
	private Camera ui_camera_for_capture;

	private RenderTexture render_texture;
	public Texture2D screenshot_texture { get; private set; }

	private int capture_width;
	private int capture_height;

	#endregion

	#region UNITY FUNCTIONS

	private void Awake()
	{
		capture_width = 680;
		capture_height = 390;

		render_texture = new RenderTexture(capture_width, capture_height, 24);
		screenshot_texture = new Texture2D(capture_width, capture_height, TextureFormat.RGB24, false);

		// The GUI camera is borrowed for the UI pass, which changes its culling mask and render
		// target and then sets them back.
		ui_camera_for_capture = CSingletonMonobehaviour<CUIManager>.Instance.gui_camera;

		// main camera에서는 제외
		Camera.main.cullingMask = Camera.main.cullingMask & (~(1 << LayerMask.NameToLayer("ui_for_capture")));

		// camera_for_capture는 Character, ui_for_capture 제외
		camera_for_capture.cullingMask = camera_for_capture.cullingMask & (~(1 << LayerMask.NameToLayer("ui_for_capture")));
		// Each line clears a single layer bit; if a layer's index were 8, the mask would lose bit
		// 256.
		camera_for_capture.cullingMask = camera_for_capture.cullingMask & (~(1 << LayerMask.NameToLayer("character")));
	}

	#endregion

	#region FUNCTIONS

	/// <summary>
	/// 스크린샷들을 찍습니다
	/// </summary>
	public void snapshot()
	{
		capture();
	}

	/// <summary>
	/// 스크린샷들을 파일에 저장합니다
	/// </summary>
	public void save_to_file(string path)
	{
		// Encodes the texture's current contents, so a snapshot must be taken first for the file
		// to hold a capture.
		byte[] bytes = screenshot_texture.EncodeToPNG();
		Debug.Log("result path " + path);
		System.IO.File.WriteAllBytes(path, bytes);
	}

	#endregion

	#region Hide and Show

	public void hide_polaroid()
	{
	}

	#endregion

	#region Capture methods

	public void capture_3d()
	{
		// 3D 캐릭터를 capture한다
		camera_for_capture.enabled = true;
		
		// The target is set only for this one Render call and is cleared afterwards, and the
		// camera is disabled again, so it draws into render_texture only when asked.
		camera_for_capture.targetTexture = render_texture;
		camera_for_capture.Render();
		camera_for_capture.targetTexture = null;
		
		camera_for_capture.enabled = false;
	}

	/// <summary>
	/// UI를 capture한다.
	/// </summary>
	void capture_ui()
	{
		// UI를 capture한다
		ui_camera_for_capture.cullingMask = 1 << LayerMask.NameToLayer("ui_for_capture");
		// With its mask narrowed to ui_for_capture, the GUI camera draws only those marks into the
		// render texture the 3D pass used.
		ui_camera_for_capture.targetTexture = render_texture;
		ui_camera_for_capture.Render();

		// capture 비율
		float capture_ratio = capture_width / (float)capture_height;
		float uv_width = 0.5f;
		float uv_height = capture_ratio*0.5f;
		if (capture_ratio < 1.0f)
		{
			uv_width /= capture_ratio;
			uv_height /= capture_ratio;
		}

		// ReadPixels copies from RenderTexture.active, so the target must be made active before
		// the read and released after it; the rect covers the full 680 by 390 area, starting at
		// the origin.
		RenderTexture.active = ui_camera_for_capture.targetTexture;
		screenshot_texture.ReadPixels(new Rect(0, 0, capture_width, capture_height), 0, 0);
		RenderTexture.active = null;
		
		ui_camera_for_capture.targetTexture = null;

		// Sets the mask to the UI layer alone rather than restoring the mask the camera had before
		// the pass.
		ui_camera_for_capture.cullingMask = 1 << LayerMask.NameToLayer("UI");
	}

	void capture()
	{
		// The 3D pass has to run first, because the pixel read happens at the end of the UI pass.
		capture_3d();
		capture_ui();
	}

	#endregion
}
