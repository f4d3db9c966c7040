// Stand-in for 2D Toolkit's camera (tk2dCamera): a zoom factor over a native resolution, and the
// visible area in world units that follows from it.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	public float nativeResolutionWidth = 1280f;
	public float nativeResolutionHeight = 720f;
	public float pixelsPerMeter = 16f;

	public float ZoomFactor { get; set; } = 1f;

	/// <summary>The visible area around the camera in world units; it shrinks as the zoom grows.</summary>
	public Rect ScreenExtents
	{
		get
		{
			float w = nativeResolutionWidth / (pixelsPerMeter * ZoomFactor);
			float h = nativeResolutionHeight / (pixelsPerMeter * ZoomFactor);
			return new Rect(-w / 2f, -h / 2f, w, h);
		}
	}
}
