using UnityEngine;

/// <summary>
/// Renders the mountain from above into image: height in grey, one minus slope in alpha.
/// </summary>
public class HeightmapCamera : MonoBehaviour {
	public Texture2D image;

	public void LoadMap() {
	}

	public void CaptureMap(System.Action onDone) {
		onDone();
	}
}
