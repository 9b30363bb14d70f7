/*
 * Fits the cameras to a centered 16:9 area by letterboxing or pillarboxing their viewport rects.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraAspectRatioScript : MonoBehaviour
{
	public Camera Camera;

	public List<Camera> SubCameras = new List<Camera>();

	private void Start()
	{
		UpdateAspectRatio();
	}

	public void UpdateAspectRatio()
	{
		float targetAspect = 16f / 9f;
		// scaleHeight is the screen aspect divided by 16:9. For 1920x1200 it is 0.9, so the height
		// becomes 0.9 and y becomes 0.05.
		float scaleHeight = (float)Screen.width / (float)Screen.height / targetAspect;
		// The main camera comes from GetComponent, not from the Camera field.
		UpdateSingleCamera(GetComponent<Camera>(), scaleHeight);
		foreach (Camera subCamera in SubCameras)
		{
			UpdateSingleCamera(subCamera, scaleHeight);
		}
	}

	public void UpdateSingleCamera(Camera camera, float scaleheight)
	{
		if (scaleheight < 1f)
		{
			Rect rect = camera.rect;
			rect.width = 1f;
			rect.height = scaleheight;
			rect.x = 0f;
			rect.y = (1f - scaleheight) / 2f;
			camera.rect = rect;
		}
		else
		{
			// Wider screens are pillarboxed instead. For 2560x1080, scaleHeight is about 1.333, so
			// the width is 0.75 and x is 0.125.
			float scaleWidth = 1f / scaleheight;
			Rect rect = camera.rect;
			rect.width = scaleWidth;
			rect.height = 1f;
			rect.x = (1f - scaleWidth) / 2f;
			rect.y = 0f;
			camera.rect = rect;
		}
	}
}
