using UnityEngine;

/// <summary>
/// Puts the material for the current texture quality on a renderer and reports it.
/// </summary>
public class TextureQualityHandler {
	public event System.Action<Material> OnChanged;

	Renderer m_renderer;
	string m_folder;

	public TextureQualityHandler(Renderer renderer, string resourceFolder) {
		m_renderer = renderer;
		m_folder = resourceFolder;
	}

	public void LoadMaterial() {
	}
}
