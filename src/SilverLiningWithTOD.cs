/*
 * Drives SilverLining cumulus clouds from a TOD_Sky each frame. It converts the sky's date and
 * hour into a SilverLiningTime, updates the ephemeris for the sky's latitude and longitude, and
 * pushes sun or moon light and fog changes to the cloud layers. It keeps two layer slots: when
 * coverage or the fog option changes, the current layer fades out and a new layer is built in the
 * other slot, and faded layers are destroyed. While the screen shakes, a fade value lowers the
 * cloud alpha, and it fades back in 15 seconds after shaking stops.
 */
using UnityEngine;

public class SilverLiningWithTOD : MonoBehaviour
{
	public TOD_Sky sky;

    // Scales the silver lining scene as compared to Unity
    public float cloudScale = 0.25f;
    public bool applyFogToClouds = false;
    public float cumulusCoverage = 0.50f;
    public Vector3 cumulusPosition = new Vector3(0, 3000, 0);
    public Vector3 cumulusDimensions = new Vector3(80000, 200.0f, 80000);
    public bool wrapCumulusClouds = true;
    public bool cumulusEllipseBounds = true;
    public Vector3 windVelocity = new Vector3(10, 0, 10);
    /// <summary>
    /// A value above zero updates that many clouds per frame. Zero or less relights every cloud,
    /// but only when a lighting update is needed.
    /// </summary>
    public int cloudUpdatesPerFrame = 3;

    private SilverLiningTime time;
    private SilverLiningLocation location;

    private SilverLiningEphemeris ephemeris;

    /// <summary>
    /// Two slots let an old layer finish fading out while its replacement is shown.
    /// </summary>
    private CumulusCloudLayer[] cumulusClouds = new CumulusCloudLayer[2];
    private int currentCloudLayer = 0;

    /// <summary>
    /// Starts at 0, so the first Update with a nonzero coverage, such as 0.5, triggers
    /// CheckCloudSettings, which builds the first layer.
    /// </summary>
    private float lastCumulusCoverage;

    private bool lastApplyFogToClouds = false;

    // Fog changes
    private bool lastFog;
    private Color lastFogColor;
    private float lastFogDensity;
    private Color lastAmbientColor;

    //Gross lil' testing hackery!
    private Lerper shakeFade = new Lerper();
    private float shakeFadeTimer = 0f;
    /// <summary>
    /// True while the fade's float value is below 1, that is, while the clouds are not fully shown.
    /// </summary>
    public bool hidden { get { return (float)shakeFade < 1f; } }

    void Start()
    {	
		// Must be set before any SilverLining objects are created, because it scales the cloud
		// scene to Unity units.
		SilverLining.unitScale = cloudScale;

        time = new SilverLiningTime();

		TranslateTime();

        location = new SilverLiningLocation();
        location.SetLatitude(sky.Cycle.Latitude);
        location.SetLongitude(sky.Cycle.Longitude);

        ephemeris = new SilverLiningEphemeris();
        
        lastFogColor = new Color(0, 0, 0, 0);
        // A density of -1 differs from any real fog density, so the first NeedsFogUpdate reports a
        // change.
        lastFogDensity = -1;

        shakeFade.Begin(1f, 1f, 0f);
    }

    private void TranslateTime()
    {
        time.SetDate(sky.Cycle.Year, sky.Cycle.Month, sky.Cycle.Day);
        int hour = (int)sky.Cycle.Hour;
        // The fractional hour is split into minutes and seconds. For example, 13.7525 gives hour
        // 13, minute 45.15 and second 9.
        float minute = (float)((sky.Cycle.Hour - hour) * 60.0);
        double second = (minute - (int)minute) * 60.0;
        time.SetTime(hour, (int)minute, second, sky.Cycle.UTC, false);
    }

    void Update()
    {
        // Clouds do not move until the mountain mesh exists and no load is in progress.
        if (!MountainMeshMangler.instance.generated || SaveGame.IsLoading) return;

        if (shakeFadeTimer > 0f)
        {
            shakeFadeTimer -= Time.deltaTime;

            if (shakeFadeTimer <= 0f)
            {
                shakeFade.Begin(0f, 1f, 2f);
            }
        }

        if (CoolStuff.isShaking)
        {
            // Each frame of shaking restarts the fade toward 0 from its current value and rearms
            // the 15-second timer. The fade back in therefore begins only 15 seconds after the
            // last shaking frame.
            shakeFade.Begin(shakeFade.value, 0f, 0.25f);
            shakeFadeTimer = 15f;
        }

        if (!shakeFade.done)
        {
            shakeFade.Update();
            SilverLiningCumulusCloudLayer.cloudAlpha = shakeFade.value;
        }

        TranslateTime();
        ephemeris.Update(time, location);
        bool lightingChanged = false;

        if (NeedsLightingUpdate())
        {
            // NeedsLightingUpdate returns true, so the shared lighting is pushed every frame.
            CumulusCloudLayer.UpdateLighting(GetSunOrMoonColor(), GetSunOrMoonPosition());
        }

        // Fog
        if (NeedsFogUpdate())
        {
            CumulusCloudLayer.UpdateFog(applyFogToClouds || lightingChanged);
        }

        // Both slots are updated, so a fading layer keeps drifting and fading while the new one
        // takes over.
        for (int i = 0; i < cumulusClouds.Length; ++i)
        {
            CumulusCloudLayer clouds = cumulusClouds[i];
            if (clouds != null)
            {
                clouds.WrapAndUpdateClouds(wrapCumulusClouds, cumulusEllipseBounds, GetSunOrMoonColor(), GetSunOrMoonPosition(), windVelocity);

                if (cloudUpdatesPerFrame > 0)
                {
                    for (int j = 0; j < cloudUpdatesPerFrame; ++j)
                        clouds.UpdateOneCloud(sky.GetSunOrMoonColor(), sky.GetSunOrMoonPosition());
                }
                else if (NeedsLightingUpdate() || lightingChanged)
                {
                    clouds.UpdateAllClouds(GetSunOrMoonColor(), GetSunOrMoonPosition());
                    clouds.Update();
                }

                // Once its fade completes, a layer is destroyed and its slot is freed for the next
                // swap.
                if (clouds.fadeOutComplete)
                {
                    clouds.DestroyClouds();
                    cumulusClouds[i] = null;
                }
            }
        }

        CheckCloudSettings();
    }

    /// <summary>
    /// For example, with the current slot 0, the slot-0 layer starts fading, the new layer goes
    /// into slot 1, and any layer still left in slot 1 is destroyed at once. The cached values are
    /// updated last, so the swap happens once per change.
    /// </summary>
    void CheckCloudSettings()
    {
        if (cumulusCoverage != lastCumulusCoverage ||
            applyFogToClouds != lastApplyFogToClouds)
        {
            if (cumulusClouds[currentCloudLayer] != null)
            {
                cumulusClouds[currentCloudLayer].FadeOut();
            }

            currentCloudLayer = (currentCloudLayer + 1) % cumulusClouds.Length;

            CumulusCloudLayer clouds = new CumulusCloudLayer(cumulusDimensions, cumulusPosition, cumulusCoverage);
            clouds.WrapAndUpdateClouds(wrapCumulusClouds, cumulusEllipseBounds, GetSunOrMoonColor(), GetSunOrMoonPosition(), windVelocity);
            clouds.UpdateAllClouds(GetSunOrMoonColor(), GetSunOrMoonPosition());
            clouds.Update();

            if (cumulusClouds[currentCloudLayer] != null)
            {
                cumulusClouds[currentCloudLayer].DestroyClouds();
                cumulusClouds[currentCloudLayer] = null;
            }
            cumulusClouds[currentCloudLayer] = clouds;

            CumulusCloudLayer.UpdateFog(applyFogToClouds);

            lastCumulusCoverage = cumulusCoverage;
            lastApplyFogToClouds = applyFogToClouds;
        }
    }

    private void CreateClouds()
    {
        cumulusClouds[0] = new CumulusCloudLayer(cumulusDimensions, cumulusPosition, cumulusCoverage);

        lastCumulusCoverage = cumulusCoverage;
        lastApplyFogToClouds = applyFogToClouds;
        currentCloudLayer = 0;
    }

    /// <summary>
    /// Updates the cached fog values as a side effect. A second call in the same frame returns
    /// false.
    /// </summary>
    private bool NeedsFogUpdate()
    {
        bool fogChanged = false;

        if (RenderSettings.fog != lastFog)
        {
            lastFog = RenderSettings.fog;
            fogChanged = true;
        }
        if (RenderSettings.fogColor != lastFogColor)
        {
            lastFogColor = RenderSettings.fogColor;
            fogChanged = true;
        }
        if (RenderSettings.fogDensity != lastFogDensity)
        {
            lastFogDensity = RenderSettings.fogDensity;
            fogChanged = true;
        }

        return fogChanged;
    }

    private bool NeedsLightingUpdate()
    {
		return true;
    }

    public bool IsOvercast()
    {
		return false;
    }

    public bool GetLightingChanged()
    {
        return true;
    }

	/// <summary>
	/// Before Start creates the ephemeris, this returns a straight-up direction.
	/// </summary>
	public Vector3 GetSunOrMoonPosition() {
		if(ephemeris != null) {
			if(sky.IsDay) {
				return ephemeris.GetSunPositionHorizon();
			}
			else {
				return ephemeris.GetMoonPositionHorizon();
			}
		}
		else {
			return new Vector3(0,1,0);
		}
	}

	/// <summary>
	/// The color follows TOD_Sky's day flag, which is the same test used to choose between the sun
	/// and moon positions.
	/// </summary>
	public Color GetSunOrMoonColor() {
		if(sky.IsDay) {
			return sky.SunColor;
		}
		else {
			return sky.MoonColor;
		}
	}
}
