/*
 * Keeps the graphics settings as static state and announces each real change. Every setter goes
 * through Set, which ignores equal values; otherwise it queues a QualitySettingChanged, so
 * listeners see the change from the next EventManager Update. An EventManager instance must exist
 * whenever a value actually changes. A preset writes all ten settings through those same setters.
 * Serialize and Deserialize store the preset, then each setting, in one fixed order.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Names only which setting changed; listeners read the new value back from Quality.
/// </summary>
public class QualitySettingChanged : IEvent {
	public QualitySetting setting { get; private set; }
	public QualitySettingChanged(QualitySetting s) { setting = s; }
}

/// <summary>
/// The graphics settings. Each change of a setting queues QualitySettingChanged for it.
/// </summary>
public static class Quality {
	/// <summary>
	/// These defaults equal what preset Two applies, so the starting preset and the starting values
	/// agree without ever applying it.
	/// </summary>
	static QualityLevel s_flora = QualityLevel.Medium, s_shadows = QualityLevel.Medium, s_textures = QualityLevel.Medium, s_particles = QualityLevel.Medium;
	static bool s_bloom = true, s_colorCorrect = true, s_sunShafts = true, s_ambientOcclude, s_lines, s_blur;

	static QualityPreset s_preset = QualityPreset.Two;

	/// <summary>
	/// One to Four set every level and toggle, One lowest and Four highest; Custom and None leave them.
	/// </summary>
	public static QualityPreset preset {
		get { return s_preset; }
		// Changing one setting later leaves this stored preset as it is; nothing here switches it
		// to Custom.
		set {
			s_preset = value;
			switch (value) {
			case QualityPreset.One: Apply(QualityLevel.Low, false, false); break;
			case QualityPreset.Two: Apply(QualityLevel.Medium, true, false); break;
			case QualityPreset.Three: Apply(QualityLevel.High, true, false); break;
			case QualityPreset.Four: Apply(QualityLevel.High, true, true); break;
			}
		}
	}

	public static QualityLevel flora { get { return s_flora; } set { Set(ref s_flora, value, QualitySetting.Flora); } }
	public static QualityLevel shadows { get { return s_shadows; } set { Set(ref s_shadows, value, QualitySetting.Shadows); } }
	public static QualityLevel textures { get { return s_textures; } set { Set(ref s_textures, value, QualitySetting.Textures); } }
	public static QualityLevel particles { get { return s_particles; } set { Set(ref s_particles, value, QualitySetting.Particles); } }
	public static bool bloom { get { return s_bloom; } set { Set(ref s_bloom, value, QualitySetting.Bloom); } }
	public static bool colorCorrect { get { return s_colorCorrect; } set { Set(ref s_colorCorrect, value, QualitySetting.ColorCorrect); } }
	public static bool sunShafts { get { return s_sunShafts; } set { Set(ref s_sunShafts, value, QualitySetting.SunShafts); } }
	public static bool ambientOcclude { get { return s_ambientOcclude; } set { Set(ref s_ambientOcclude, value, QualitySetting.AmbientOcclude); } }
	public static bool lines { get { return s_lines; } set { Set(ref s_lines, value, QualitySetting.Lines); } }
	public static bool blur { get { return s_blur; } set { Set(ref s_blur, value, QualitySetting.Blur); } }

	/// <summary>
	/// Uses the default equality for T, so writing the same enum or bool queues nothing. For
	/// example, going from Two to Three queues only the four level events.
	/// </summary>
	static void Set<T>(ref T field, T value, QualitySetting setting) {
		if (EqualityComparer<T>.Default.Equals(field, value)) return;
		field = value;
		EventManager.instance.QueueEvent(new QualitySettingChanged(setting));
	}

	static void Apply(QualityLevel level, bool effects, bool costlyEffects) {
		// The chained assignment calls every setter, right to left, and each one compares and
		// queues on its own.
		flora = shadows = textures = particles = level;
		bloom = colorCorrect = sunShafts = effects;
		ambientOcclude = lines = blur = costlyEffects;
	}

	/// <summary>
	/// Picks a preset from the machine's processors and memory (MB).
	/// </summary>
	public static void SetQualityFromDevice() {
		int cores = SystemInfo.processorCount, memory = SystemInfo.systemMemorySize;
		// Both thresholds must hold: 8 cores with 4000 MB falls to Three, and a single core always
		// gives One.
		preset = cores >= 8 && memory >= 8000 ? QualityPreset.Four : cores >= 4 && memory >= 4000 ? QualityPreset.Three
			: cores >= 2 && memory >= 2000 ? QualityPreset.Two : QualityPreset.One;
	}

	/// <summary>
	/// Writes eleven values: the preset as an int, four levels as ints and six bools. Deserialize
	/// reads them back in this same order.
	/// </summary>
	public static void Serialize(BinaryWriter writer) {
		writer.Write((int)preset);
		writer.Write((int)flora); writer.Write((int)shadows); writer.Write((int)textures); writer.Write((int)particles);
		writer.Write(bloom); writer.Write(colorCorrect); writer.Write(sunShafts); writer.Write(ambientOcclude); writer.Write(lines); writer.Write(blur);
	}

	public static void Deserialize(BinaryReader reader) {
		// Setting the preset first applies it; the stored values read next then overwrite it, so a
		// custom mix survives. Each change along the way queues an event.
		preset = (QualityPreset)reader.ReadInt32();
		flora = (QualityLevel)reader.ReadInt32(); shadows = (QualityLevel)reader.ReadInt32(); textures = (QualityLevel)reader.ReadInt32(); particles = (QualityLevel)reader.ReadInt32();
		bloom = reader.ReadBoolean(); colorCorrect = reader.ReadBoolean(); sunShafts = reader.ReadBoolean(); ambientOcclude = reader.ReadBoolean(); lines = reader.ReadBoolean(); blur = reader.ReadBoolean();
	}
}
