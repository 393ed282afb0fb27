/*
 * Reads the thought list once, when the class is first used, and hands out each text at most once.
 * HaveOne scans in file order for the first thought of the asked type that is not yet had and
 * whose hour gate is met by the hours Evolve last stored. Had thoughts are kept by their text.
 * That set can be saved to PlayerPrefs or to a binary stream, and restored from either.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The mountain's thoughts, read from Thoughts.txt: one "Type: text" a line, or "Type HOURS: text"
/// for a thought that comes only once playtime passes that many hours. Each is had once, in order.
/// </summary>
public static class Thoughts {
	class Thought {
		public ThoughtType type;
		public int hours;
		public string text;
	}

	static List<Thought> s_all = Read();
	static HashSet<string> s_had = new HashSet<string>();
	static float s_hours;

	static List<Thought> Read() {
		var all = new List<Thought>();
		using (var reader = new StreamReader(typeof(Thoughts).Assembly.GetManifestResourceStream("Thoughts.txt"))) {
			string line;
			while ((line = reader.ReadLine()) != null) {
				int colon = line.IndexOf(':');
				if (colon < 0) continue;
				// The part before the colon is split on spaces: "Zen 5: Breathe" gives type Zen,
				// hours 5 and text "Breathe".
				string[] head = line.Substring(0, colon).Split(' ');
				all.Add(new Thought {
					type = (ThoughtType)System.Enum.Parse(typeof(ThoughtType), head[0]),
					hours = head.Length > 1 ? int.Parse(head[1]) : 0,
					text = line.Substring(colon + 1).Trim()
				});
			}
		}
		return all;
	}

	public static string HaveOne(ThoughtType type) {
		foreach (var t in s_all) {
			// HashSet.Add returns false for a text already had, so two thoughts sharing a text are
			// handed out only once.
			if (t.type == type && t.hours <= s_hours && s_had.Add(t.text)) return t.text;
		}
		return null;
	}

	public static void Evolve(float prevHours, float nowHours) {
		s_hours = nowHours;
	}

	public static void Save() {
		PlayerPrefs.SetString("Thoughts", string.Join("\n", s_had));
		PlayerPrefs.Save();
	}

	public static void Load() {
		Reset();
		foreach (string text in PlayerPrefs.GetString("Thoughts").Split('\n')) {
			if (text != "") s_had.Add(text);
		}
	}

	public static void DeleteSave() {
		PlayerPrefs.DeleteKey("Thoughts");
		PlayerPrefs.Save();
	}

	public static void Reset() {
		s_had.Clear();
	}

	public static void Serialize(BinaryWriter writer) {
		writer.Write(s_had.Count);
		foreach (string text in s_had) writer.Write(text);
	}

	public static void Deserialize(BinaryReader reader) {
		Reset();
		for (int i = reader.ReadInt32(); i > 0; i--) s_had.Add(reader.ReadString());
	}
}
