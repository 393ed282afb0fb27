/*
 * Runs a repeating cycle measured in minutes and maps its progress through an animation curve to a
 * season and a progress value within that season. Update advances the cycle by scaled frame time,
 * and SetSeason queues a SeasonChanged event whenever the season index changes. SaveGame calls
 * Serialize and Deserialize to store the cycle length, the cycle count and the progress, and
 * loading re-derives the season from those values.
 */
using UnityEngine;
using System;
using System.IO;

public class SeasonChanged : IEvent
{
    public Season previous { get; private set; }
    public Season current { get; private set; }
    public SeasonChanged(Season previous, Season current) { this.previous = previous; this.current = current; }
}

[DoNotSerializePublic]
public class Seasons : MonoBehaviour
{
    private const uint seasonsSaveVersion = 1;

    public AnimationCurve SeasonCurve;

    /// <summary>
    /// The first instance to wake becomes the singleton, and later ones leave it unchanged.
    /// OnDestroy clears it only when the destroyed object is the singleton.
    /// </summary>
    public static Seasons instance { get; private set; }

    public Season current;

    public float currentSeasonProgress;

    public float cycleProgress;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    [SerializeThis]
    public float LengthOfCycleInMinutes = 75f;

    [SerializeThis]
    public int cycles = 0;

    [SerializeThis]
    private float m_cycleProgress = 0f;

    /// <summary>
    /// Whole cycles plus the fraction of the current one. For example, with 2 cycles, 30 minutes of
    /// progress and a 75-minute cycle, time is 2.4.
    /// </summary>
    public float time { get { return cycles + m_cycleProgress / LengthOfCycleInMinutes; } }

    void Start()
    {
        // When loading, the random length pick is skipped so the loaded length is kept.
        if (SaveGame.IsLoading) return;

        // Stretches the length by up to 20%, so 75 becomes a value between 75 and 90 minutes.
        LengthOfCycleInMinutes = UnityEngine.Random.Range(LengthOfCycleInMinutes, LengthOfCycleInMinutes * 1.2f);

        SetSeason();
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write(seasonsSaveVersion);
        writer.Write(LengthOfCycleInMinutes);
        writer.Write(cycles);
        writer.Write(m_cycleProgress);
    }

    public void Deserialize(BinaryReader reader)
    {
        uint version = reader.ReadUInt32();
        LengthOfCycleInMinutes = reader.ReadSingle();
        cycles = reader.ReadInt32();
        m_cycleProgress = reader.ReadSingle();
        OnDeserialized();
    }

    private void OnDeserialized()
    {
        SetSeason();
    }

    // Update is called once per frame
    void Update()
    {
        if (!MountainMeshMangler.instance.generated || SaveGame.IsLoading) return;

        // Converts scaled seconds to minutes, because the cycle length is in minutes.
        m_cycleProgress += Time.deltaTime * Music.timeScale / 60;

        if (m_cycleProgress >= LengthOfCycleInMinutes)
        {
            // Subtracting keeps the overshoot instead of dropping it. At most one wrap happens per
            // frame.
            m_cycleProgress -= LengthOfCycleInMinutes;
            cycles++;
        }

        SetSeason();
    }

    private void SetSeason()
    {
        float progress = m_cycleProgress / LengthOfCycleInMinutes;
        float curveValue = SeasonCurve.Evaluate(progress);
        // For example, a curve value of 2.3 gives season index 2, a currentSeasonProgress of 0.3
        // and a cycleProgress of 0.575.
        int seasonIndex = (int)Mathf.Floor(curveValue) % 4;
        Season previousSeason = this.current;
        this.current = (Season)seasonIndex;
        this.currentSeasonProgress = curveValue - seasonIndex;
        this.cycleProgress = curveValue / 4f;

        // The first call compares against the serialized current field, so an event fires if the
        // computed season differs from it.
        if (previousSeason != this.current)
        {
            EventManager.instance.QueueEvent(new SeasonChanged(previousSeason, this.current));
        }
    }
}
