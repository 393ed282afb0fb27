// Stands in for the cloud SDK: a layer of cumulus clouds in a box that drift with the wind.
using System.Collections.Generic;
using UnityEngine;

public class CumulusCloudLayer {
	/// <summary>Clouds at full coverage.</summary>
	const int MaxClouds = 200;
	const float FadeSeconds = 2f;

	static Color s_light = Color.white;
	static Vector3 s_lightDir = Vector3.up;
	static bool s_fog;

	Vector3 m_dimensions;
	Vector3 m_position;
	List<CumulusCloud> m_clouds = new List<CumulusCloud>();
	float m_fade = 1f;
	bool m_fadingOut;
	int m_nextToLight;

	public IList<CumulusCloud> clouds { get { return m_clouds.AsReadOnly(); } }
	public bool fadeOutComplete { get { return m_fadingOut && m_fade <= 0; } }

	/// <summary>The layer spans dimensions.x by dimensions.z around position, from position.y up
	/// by dimensions.y; round(coverage * MaxClouds) clouds are placed at random in it.</summary>
	public CumulusCloudLayer(Vector3 dimensions, Vector3 position, float coverage) {
		m_dimensions = dimensions;
		m_position = position;
		int count = Mathf.RoundToInt(Mathf.Clamp01(coverage) * MaxClouds);
		for (int i = 0; i < count; i++) {
			CumulusCloud cloud = new CumulusCloud();
			cloud.position = position + new Vector3(Random.Range(-0.5f, 0.5f) * dimensions.x, Random.Range(0f, dimensions.y), Random.Range(-0.5f, 0.5f) * dimensions.z);
			cloud.alpha = SilverLiningCumulusCloudLayer.cloudAlpha;
			m_clouds.Add(cloud);
		}
		Update();
	}

	/// <summary>Lighting kept for new clouds and Update.</summary>
	public static void UpdateLighting(Color light, Vector3 lightDir) {
		s_light = light;
		s_lightDir = lightDir;
	}

	/// <summary>Whether lit clouds take on RenderSettings fog.</summary>
	public static void UpdateFog(bool fog) {
		s_fog = fog;
	}

	/// <summary>Moves the clouds by wind and advances the fade. With wrap, a cloud leaving the box
	/// (or the ellipse inscribed in it, with ellipseCull) comes back in on the opposite side and is
	/// lit again.</summary>
	public void WrapAndUpdateClouds(bool wrap, bool ellipseCull, Color light, Vector3 lightDir, Vector3 windVelocity) {
		if (m_fadingOut)
			m_fade = Mathf.Max(0, m_fade - Time.deltaTime / FadeSeconds);
		float hx = m_dimensions.x / 2, hz = m_dimensions.z / 2;
		foreach (CumulusCloud cloud in m_clouds) {
			Vector3 local = cloud.position + windVelocity * Time.deltaTime - m_position;
			bool wrapped = false;
			if (wrap && ellipseCull) {
				float r = Mathf.Sqrt(local.x * local.x / (hx * hx) + local.z * local.z / (hz * hz));
				if (r > 1) {
					float s = -Mathf.Max(0, 2 - r) / r;
					local = new Vector3(local.x * s, local.y, local.z * s);
					wrapped = true;
				}
			} else if (wrap && (Mathf.Abs(local.x) > hx || Mathf.Abs(local.z) > hz)) {
				local = new Vector3(Mathf.Repeat(local.x + hx, 2 * hx) - hx, local.y, Mathf.Repeat(local.z + hz, 2 * hz) - hz);
				wrapped = true;
			}
			cloud.position = m_position + local;
			if (wrapped)
				Light(cloud, light, lightDir);
			cloud.alpha = SilverLiningCumulusCloudLayer.cloudAlpha * m_fade;
		}
	}

	/// <summary>Lights the next cloud in turn.</summary>
	public void UpdateOneCloud(Color light, Vector3 lightDir) {
		if (m_clouds.Count == 0)
			return;
		m_nextToLight %= m_clouds.Count;
		Light(m_clouds[m_nextToLight++], light, lightDir);
	}

	public void UpdateAllClouds(Color light, Vector3 lightDir) {
		foreach (CumulusCloud cloud in m_clouds)
			Light(cloud, light, lightDir);
	}

	/// <summary>Lights every cloud with the kept lighting and fog.</summary>
	public void Update() {
		UpdateAllClouds(s_light, s_lightDir);
	}

	public void FadeOut() {
		m_fadingOut = true;
	}

	public void DestroyClouds() {
		m_clouds.Clear();
	}

	/// <summary>Brighter the higher the light; with fog, mixed toward the fog colour by the
	/// cloud's horizontal distance from the layer's centre.</summary>
	void Light(CumulusCloud cloud, Color light, Vector3 lightDir) {
		Color c = light * (0.4f + 0.6f * Mathf.Clamp01(lightDir.normalized.y));
		if (s_fog && RenderSettings.fog) {
			Vector3 d = cloud.position - m_position;
			float dist = Mathf.Sqrt(d.x * d.x + d.z * d.z);
			c = Color.Lerp(c, RenderSettings.fogColor, 1 - (float)System.Math.Exp(-RenderSettings.fogDensity * dist));
		}
		c.a = 1;
		cloud.color = c;
	}
}
