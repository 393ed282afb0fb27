[System.Serializable]
public class PlantType {
	public PlantBreed Breed;
	public float ChanceToSee;
	public float MaxSlope;
	public float PlantLineMinHeight, PlantLineMaxHeight;
	// Prefab names under Resources/Plants/, each starting "Plant" so a save can reload them.
	public string[] Prefabs;
}
