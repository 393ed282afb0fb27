/*
 * Holds the game's option flags, the chosen screen resolution and three question strings, and
 * saves and loads the game world to files under the persistent data path. Each flag setter writes
 * its backing field and mirrors it to PlayerPrefs only when UseLegacySave is set. Save and Load
 * pick a path depending on whether the legacy save file exists: the legacy path reads the flags
 * from PlayerPrefs, and the other path drives the flora, debris and mesh managers and then a
 * versioned binary environment file. Serialize and Deserialize must read and write the same fields
 * in the same order. WillLoad and EndLoad set a loading flag that IsLoading combines with the
 * serializer's and managers' own loading states.
 */
using UnityEngine;
using System.IO;

public class GameResolutionChanged : IEvent { }
public class ToggleDevsOnly : IEvent { }
public class UnlockKeys : IEvent { }

public static class SaveGame
{
    /// <summary>
    /// Backing field for UnlockedKeys. Load writes it directly, which skips the setter's
    /// PlayerPrefs write, and Serialize writes it as the first flag after the version.
    /// </summary>
    private static bool s_bUnlockedKeys = false;

    public static bool UnlockedKeys
    {
        get { return s_bUnlockedKeys; }
        set
        {
            s_bUnlockedKeys = value;

            if (UseLegacySave)
            {
                PlayerPrefs.SetInt("UnlockedKeys", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// Because this is readonly and false, flag changes stay in memory and reach disk only through
    /// the environment file that Save writes.
    /// </summary>
    public static readonly bool UseLegacySave = false;

    private static bool s_bExtinctionAllowed = true;

    public static bool ExtinctionAllowed
    {
        get { return s_bExtinctionAllowed; }
        set
        {
            s_bExtinctionAllowed = value;

            if (UseLegacySave)
            {
                PlayerPrefs.SetInt("ExtinctionAllowed", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// After Load, a true value queues a ToggleDevsOnly event.
    /// </summary>
    private static bool s_bDevMenu = false;

    public static bool DevMenu
    {
        get { return s_bDevMenu; }
        set
        {
            s_bDevMenu = value;

            if (UseLegacySave)
            {
                PlayerPrefs.SetInt("DevMenu", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }

    private static bool s_bThinkingAllowed = true;

    public static bool ThinkingAllowed
    {
        get { return s_bThinkingAllowed; }
        set
        {
            s_bThinkingAllowed = value;

            if (UseLegacySave)
            {
                PlayerPrefs.SetInt("ThinkingAllowed", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// MuchDebris is not part of the environment file, and Load and Delete both reset it to false.
    /// </summary>
    private static bool s_bMuchDebris = false;

    public static bool MuchDebris
    {
        get { return s_bMuchDebris; }
        set
        {
            s_bMuchDebris = value;

            if (UseLegacySave)
            {
                PlayerPrefs.SetInt("MuchDebris", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// Reads straight from PlayerPrefs, and GetInt returns 0 when the key is missing. The setter
    /// skips SetResolution when the stored value already matches, so setting the same value does
    /// not resize the screen or raise an event.
    /// </summary>
    public static GameResolution Resolution
    {
        get { return (GameResolution)PlayerPrefs.GetInt("Resolution"); }
        set
        {
            if (Resolution != value)
            {
                SetResolution(value);
            }
        }
    }

    /// <summary>
    /// Small, Medium and Large are windowed squares of 333, 666 and 999 pixels. Wide uses the last
    /// entry of Screen.resolutions in fullscreen, and Oculus uses 1920x1080 in fullscreen. Any
    /// other value leaves the screen unchanged, but it is still stored and the change event is
    /// still queued.
    /// </summary>
    private static void SetResolution(GameResolution value)
    {
        switch (value)
        {
            case GameResolution.Small:
                Screen.SetResolution(333, 333, false);
                break;
            case GameResolution.Medium:
                Screen.SetResolution(666, 666, false);
                break;
            case GameResolution.Large:
                Screen.SetResolution(999, 999, false);
                break;
            case GameResolution.Wide:
                // Indexing Length - 1 throws if the platform reports no resolutions.
                UnityEngine.Resolution r = Screen.resolutions[Screen.resolutions.Length - 1];
                Screen.SetResolution(r.width, r.height, true);
                break;
            case GameResolution.Oculus:
                Screen.SetResolution(1920, 1080, true);
                break;
        }

        PlayerPrefs.SetInt("Resolution", (int)value);
        Debug.Log("Game Resolution now set to " + value);
        EventManager.instance.QueueEvent(new GameResolutionChanged());
    }

    /// <summary>
    /// Converts seconds to hours, so a TotalPlaytime of 5400 gives 1.5.
    /// </summary>
    public static float TotalPlaytimeHours { get { return MountainMeshMangler.instance.TotalPlaytime / 3600f; } }

    /// <summary>
    /// Starts with three empty strings so that Serialize can always write three strings, even if
    /// SetQuestion was never called. SetQuestion accepts only ids 0 to 2 and throws for any other
    /// id.
    /// </summary>
    private static string[] s_questions = new string[] { string.Empty, string.Empty, string.Empty };

    public static void SetQuestion(int id, string prompt)
    {
        s_questions[id] = prompt;
    }

    private static string saveFile = "Mountain.sav";

    public static bool HasLegacySave
    {
        get { return File.Exists(Path.Combine(Application.persistentDataPath, saveFile)); }
    }

    /// <summary>
    /// Deserialize branches on this value: files below 4 carry an extra bool, files below 2 have no
    /// quality block, and files below 3 have no questions.
    /// </summary>
    private static uint envSaveVersion = 4;
    private static string envSaveFile = "sdfuguio.sav";

    public static bool HasSaveGame
    {
        get { return File.Exists(Path.Combine(Application.persistentDataPath, envSaveFile)); }
    }

    public static bool CanResume
    {
        get { return HasLegacySave || HasSaveGame; }
    }

    private static bool s_loading = false;
    /// <summary>
    /// Seasons and SilverLiningWithTOD skip their Update work while this is true, and Seasons.Start
    /// skips picking a random cycle length.
    /// </summary>
    public static bool IsLoading
    {
        get { return LevelSerializer.IsDeserializing || s_loading || FloraManager.instance.IsLoading || SpaceDebrisManager.instance.IsLoading; }
    }

    /// <summary>
    /// The migration branch deletes the legacy file and the thoughts save before writing. As a
    /// result, HasLegacySave is false afterward and later calls skip migration. The mesh and flora
    /// static saves run only during that one migration. SaveEnvironment runs last, after the flora
    /// and debris saves.
    /// </summary>
    public static void Save()
    {
        if (UseLegacySave)
        {
            Debug.Log("Saving game with legacy save...");

            Thoughts.Save();
            LevelSerializer.SerializeLevelToFile(saveFile);

            return;
        }

        if (HasLegacySave)
        {
            Debug.Log("Migrating legacy save...");

            File.Delete(Path.Combine(Application.persistentDataPath, saveFile));
            Thoughts.DeleteSave();

            MountainMeshMangler.instance.SaveStatic();
            FloraManager.instance.SaveStatic();
        }

        Debug.Log("Saving game...");

        FloraManager.instance.Save();
        SpaceDebrisManager.instance.Save();

        SaveEnvironment();
    }

    /// <summary>
    /// Nothing here calls WillLoad or EndLoad, so the caller must pair them around a load, or
    /// IsLoading stays true.
    /// </summary>
    public static void WillLoad()
    {
        s_loading = true;
    }

    public static void EndLoad()
    {
        s_loading = false;
    }

    public static void Load()
    {
        if (HasLegacySave)
        {
            Debug.Log("Restoring legacy saved game...");
            // A missing UnlockedKeys key means false, while the other three flags keep their
            // current in-memory values when their keys are absent.
            s_bUnlockedKeys = PlayerPrefs.HasKey("UnlockedKeys") && PlayerPrefs.GetInt("UnlockedKeys") == 1;

            if (PlayerPrefs.HasKey("ExtinctionAllowed")) s_bExtinctionAllowed = PlayerPrefs.GetInt("ExtinctionAllowed") == 1;
            if (PlayerPrefs.HasKey("DevMenu")) s_bDevMenu = PlayerPrefs.GetInt("DevMenu") == 1;
            if (PlayerPrefs.HasKey("ThinkingAllowed")) s_bThinkingAllowed = PlayerPrefs.GetInt("ThinkingAllowed") == 1;

            Thoughts.Load();

            LevelSerializer.LoadSavedLevelFromFile(saveFile);
        }
        else
        {
            Debug.Log("Restoring saved game...");

            MountainMeshMangler.instance.Load();
            FloraManager.instance.Load();
            SpaceDebrisManager.instance.Load();

            LoadEnvironment();
        }

        // Set through the property after both branches, so a loaded game always starts with
        // MuchDebris off.
        MuchDebris = false;

        // The events are queued only after every subsystem has loaded, so listeners see the
        // restored state.
        if (DevMenu) EventManager.instance.QueueEvent(new ToggleDevsOnly());
        if (UnlockedKeys) EventManager.instance.QueueEvent(new UnlockKeys());
    }

    /// <summary>
    /// Calls SetResolution directly rather than the property, so the screen is resized even when
    /// the stored value is unchanged. With no stored key, it falls back to Medium, which is 666x666
    /// windowed.
    /// </summary>
    public static void RestoreResolution()
    {
        if (PlayerPrefs.HasKey("Resolution"))
        {
            SetResolution(Resolution);
        }
        else
        {
            SetResolution(GameResolution.Medium);
        }
    }

    /// <summary>
    /// Resets the flags to the same defaults as their field initializers. Only one file is deleted:
    /// the legacy file if present, otherwise the environment file. File.Delete does nothing when
    /// the file is missing.
    /// </summary>
    public static void Delete()
    {
        Debug.Log("Deleting saved game.");

        UnlockedKeys = false;
        ExtinctionAllowed = true;
        DevMenu = false;
        ThinkingAllowed = true;
        MuchDebris = false;

        if (HasLegacySave)
        {
            File.Delete(Path.Combine(Application.persistentDataPath, saveFile));
            Thoughts.DeleteSave();
            Thoughts.Reset();
        }
        else
        {
            File.Delete(Path.Combine(Application.persistentDataPath, envSaveFile));
            Thoughts.Reset();
        }

        Quality.SetQualityFromDevice();
    }

    private static void SaveEnvironment()
    {
        WriteToFile(envSaveFile, Serialize);
    }

    private static void LoadEnvironment()
    {
        ReadFromFile(envSaveFile, Deserialize);
    }

    /// <summary>
    /// The write order is the file format. After the version come four flags, then the subsystem
    /// blocks in a fixed order, then three length-prefixed strings. Any change here needs a
    /// matching change in Deserialize and a higher envSaveVersion.
    /// </summary>
    private static void Serialize(BinaryWriter writer)
    {
        writer.Write(envSaveVersion);
        writer.Write(s_bUnlockedKeys);
        writer.Write(s_bExtinctionAllowed);
        writer.Write(s_bDevMenu);
        writer.Write(s_bThinkingAllowed);

        MountainMeshMangler.instance.Serialize(writer);
        Seasons.instance.Serialize(writer);
        Weather.instance.Serialize(writer);
        CameraControl.instance.Serialize(writer);
        Thoughts.Serialize(writer);
        Quality.Serialize(writer);

        writer.Write(s_questions[0]);
        writer.Write(s_questions[1]);
        writer.Write(s_questions[2]);
    }

    private static void Deserialize(BinaryReader reader)
    {
        uint version = reader.ReadUInt32();
        s_bUnlockedKeys = reader.ReadBoolean();
        s_bExtinctionAllowed = reader.ReadBoolean();
        s_bDevMenu = reader.ReadBoolean();
        s_bThinkingAllowed = reader.ReadBoolean();

        // Files older than version 4 hold a fifth bool after the flags. It is read and discarded
        // to keep the stream aligned for the blocks that follow.
        if (version < 4)
        {
            reader.ReadBoolean();
        }

        MountainMeshMangler.instance.Deserialize(reader);
        Seasons.instance.Deserialize(reader);
        Weather.instance.Deserialize(reader);
        CameraControl.instance.Deserialize(reader);
        Thoughts.Deserialize(reader);

        // Version 1 files have no quality block, so quality is chosen from the device instead.
        if (version >= 2) Quality.Deserialize(reader);
        else Quality.SetQualityFromDevice();

        // Older files leave the questions at their current values instead of clearing them.
        if (version >= 3)
        {
            s_questions[0] = reader.ReadString();
            s_questions[1] = reader.ReadString();
            s_questions[2] = reader.ReadString();
        }
    }

    /// <summary>
    /// Writes a file to the persistent data path.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="write">The callback to write the data through. You should avoid closing the stream in the callback.</param>
    public static void WriteToFile(string fileName, System.Action<BinaryWriter> write)
    {
        // File.Create truncates any existing file. Exceptions, including those thrown by the
        // callback, are logged and swallowed, so the caller cannot tell the save failed, and a
        // partly written file may remain.
        string filePath = Path.Combine(Application.persistentDataPath, fileName);

        try
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(filePath)))
            {
                write(writer);
                writer.Flush();
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("SaveGame could not write to " + fileName + " because: " + ex.ToString());
        }
    }

    /// <summary>
    /// Returns a BinaryWriter to write to a file in the persistent data path.
    /// Be sure to cleanup the Binary writer by calling Flush and Close when done!
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    public static BinaryWriter GetFileWriter(string fileName)
    {
        // Returns null when the file cannot be created. The caller owns the writer and must
        // dispose it.
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        BinaryWriter writer = null;

        try
        {
            writer = new BinaryWriter(File.Create(filePath));
        }
        catch (System.Exception ex)
        {
            Debug.LogError("SaveGame could not create a writer for " + fileName + " because: " + ex.ToString());
        }

        return writer;
    }

    /// <summary>
    /// Reads a file from the persistent data path.
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    /// <param name="read">The callback to read the data from. You should avoid closing the stream in the callback.</param>
    public static void ReadFromFile(string fileName, System.Action<BinaryReader> read)
    {
        string filePath = Path.Combine(Application.persistentDataPath, fileName);

        try
        {
            // FileMode.Open throws for a missing file, and that exception is logged here. If the
            // callback throws partway through, the fields it already assigned keep their new
            // values.
            using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open)))
            {
                read(reader);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("SaveGame could not read from " + fileName + " because: " + ex.ToString());
        }
    }

    /// <summary>
    /// Returns a BinaryReader to read from a file in the persistent data path.
    /// Be sure to cleanup the Binary reader by calling Close when done!
    /// </summary>
    /// <param name="fileName">The name of the file.</param>
    public static BinaryReader GetFileReader(string fileName)
    {
        string filePath = Path.Combine(Application.persistentDataPath, fileName);
        BinaryReader reader = null;

        try
        {
            // Returns null when the file cannot be opened. The caller owns the reader and must
            // dispose it.
            reader = new BinaryReader(File.Open(filePath, FileMode.Open));
        }
        catch (System.Exception ex)
        {
            Debug.LogError("SaveGame could not create a reader for " + fileName + " because: " + ex.ToString());
        }

        return reader;
    }
}
