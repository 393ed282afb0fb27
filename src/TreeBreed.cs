/// <summary>
/// The kind of tree that a TreeType entry describes: evergreen or leafy.
/// </summary>
public enum TreeBreed {
	Evergreen, Leafy
}
