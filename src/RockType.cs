[System.Serializable]
public class RockType {
	public float MaxSlope;
	public float RockLineMinHeight, RockLineMaxHeight;
	// Prefab names under Resources/Rocks/.
	public string[] Prefabs;
}
