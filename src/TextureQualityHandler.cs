using UnityEngine;

/// <summary>
/// Puts the material for the current texture quality on a renderer and reports it: the renderer's
/// material name at construction, its Resources folder and the level, as "Rocks/Rock_Medium".
/// </summary>
public class TextureQualityHandler {
	public event System.Action<Material> OnChanged;

	Renderer m_renderer;
	string m_path;
	DelegateEventListener<QualitySettingChanged> m_listener;

	public TextureQualityHandler(Renderer renderer, string resourceFolder) {
		m_renderer = renderer;
		m_path = resourceFolder + renderer.sharedMaterial.name + "_";
		m_listener = EventManager.instance.AddListener<QualitySettingChanged>(evt => {
			if (!m_renderer) m_listener.Detach();
			else if (evt.setting == QualitySetting.Textures) LoadMaterial();
		});
	}

	public void LoadMaterial() {
		m_renderer.material = Resources.Load<Material>(m_path + Quality.textures);
		if (OnChanged != null) OnChanged(m_renderer.material);
	}
}
