/// <summary>
/// A shared game-time scale; Weather multiplies its snow timing by it.
/// </summary>
public static class Music {
	public static float timeScale = 1f;
}
