/// <summary>
/// Weights debris kinds in SpaceDebrisManager.Spawn, each step four times rarer: 1, 1/4, 1/16.
/// </summary>
public enum Rareness {
	Common, Uncommon, Rare
}
