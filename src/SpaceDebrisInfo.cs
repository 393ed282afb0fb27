/// <summary>
/// Settings for one debris kind: rareness, a desktop-only flag and a resource name.
/// </summary>
public class SpaceDebrisInfo : UnityEngine.ScriptableObject {
	public Rareness Rareness;
	public bool DesktopOnly;
	public string ResourceName = string.Empty;
}
