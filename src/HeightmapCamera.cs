using UnityEngine;
using System.IO;

/// <summary>
/// Renders the mountain from above into image: height in grey, one minus slope in alpha. The map is
/// kept as a PNG in the persistent data folder.
/// </summary>
public class HeightmapCamera : MonoBehaviour {
	const int size = 128;
	public Texture2D image;

	static string path { get { return Path.Combine(Application.persistentDataPath, "Heightmap.png"); } }

	public void LoadMap() {
		image = null;
		if (!File.Exists(path)) return;
		image = new Texture2D(size, size);
		image.LoadImage(File.ReadAllBytes(path));
	}

	public void CaptureMap(System.Action onDone) {
		var target = new RenderTexture(size, size, 24);
		camera.targetTexture = target;
		camera.Render();
		RenderTexture.active = target;
		image = new Texture2D(size, size);
		image.ReadPixels(new Rect(0, 0, size, size), 0, 0);
		image.Apply();
		RenderTexture.active = null;
		File.WriteAllBytes(path, image.EncodeToPNG());
		onDone();
	}
}
