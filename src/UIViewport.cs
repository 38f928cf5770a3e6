using UnityEngine;

/// <summary>
/// This script turns the attached camera into a viewport camera, acting as if it's one of the Unity 2D ViewportCamera controls.
/// You can set the values through C#, or you can assign two transforms that will update the camera's properties by matching them to the positions.
/// </summary>

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	private Camera mCam;

	void Start()
	{
		mCam = GetComponent<Camera>();
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate()
	{
		if (topLeft && bottomRight)
		{
			{
			Vector3 topLeft2d = sourceCamera.WorldToScreenPoint(topLeft.position);	
			Vector3 bottomRight2d = sourceCamera.WorldToScreenPoint(bottomRight.position);	
			
			// Camera.rect is normalized with its origin at the bottom left, so bottomRight
			// supplies y. Example: on a 1000x500 screen, corners at (100,400) and (300,100) give
			// (0.1, 0.2, 0.2, 0.6).
			Rect rect = new Rect(topLeft2d.x / Screen.width,   
								 bottomRight2d.y / Screen.height , 
						 		(bottomRight2d.x - topLeft2d.x) / Screen.width , 
						 		(topLeft2d.y  - bottomRight2d.y) / Screen.height);
			// Scaling by the height fraction keeps the same world units per pixel as a full-screen
			// camera of size fullSize.
			float size = fullSize * rect.height;
								 
			if (rect != mCam.rect) mCam.rect = rect;
								   
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
			}
		}
	}
} 
