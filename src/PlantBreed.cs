/// <summary>
/// The kind of plant that a PlantType entry describes.
/// </summary>
public enum PlantBreed {
	Grass, Flower, Shrub
}
