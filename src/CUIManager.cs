/*
 * A singleton-based component that only holds the GUI camera, which Scene assigns.
 */
using UnityEngine;

public class CUIManager : CSingletonMonobehaviour<CUIManager>
{
	#region Members

	public Camera gui_camera;

	#endregion
}
