[System.Serializable]
public class TreeType {
	public TreeBreed Breed;
	public float MaxSlope;
	public float TreeLineMinHeight, TreeLineMaxHeight;
	// Prefab names under Resources/Trees/, each starting "Tree" so a save can reload them.
	public string[] Prefabs;
}
