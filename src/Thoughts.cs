using System.IO;

/// <summary>
/// The mountain's thoughts: each type's thoughts are had once, in turn.
/// </summary>
public static class Thoughts {
	public static string HaveOne(ThoughtType type) {
		return null;
	}

	public static void Evolve(float prevHours, float nowHours) {
	}

	public static void Save() {
	}

	public static void Load() {
	}

	public static void DeleteSave() {
	}

	public static void Reset() {
	}

	public static void Serialize(BinaryWriter writer) {
	}

	public static void Deserialize(BinaryReader reader) {
	}
}
