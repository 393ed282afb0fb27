/*
 * Builds and keeps a deformed, vertex-coloured mountain mesh at runtime, then drives its snow line
 * and snow cover. On a new game, Start loads a template mesh, bakes three noise grids into one
 * colour texture and starts MangleMesh; with AnimateMangling set, the caller starts it through
 * Generate instead. MangleMesh waits for MountainMeshPrep, blends noise into heights through
 * applyPerlin, renders a heightmap, tints vertices and stores the mesh arrays for SaveStatic. Load
 * instead rebuilds the same mesh through DeserializeStatic and OnDeserialized. Once generated is
 * true, Update moves snow state by season and weather and pushes it to the material.
 */
using UnityEngine;
using System.Collections;
using Easing;
using TerrainToolkit;
using System.IO;

[DoNotSerializePublic]
public class MountainMeshMangler : MonoBehaviour {
	/// <summary>
	/// Static data (geometry and colour noise texture) goes to this file through SaveStatic/Load;
	/// the few per-session values go through Serialize/Deserialize instead.
	/// </summary>
	const string saveFileStatic = "grmbusosdl.sav";
	const uint saveVersionStatic = 1;
	const uint saveVersionDynamic = 1;
	public string[] Templates;
	public MeshFilter MountainTop;
	public string MountainTopHeights;
	public string MountainBottomHeights;
	public Gradient TextureGradient;
	public Gradient ColorGradient;
	public Gradient ColorGradient2;
	public Gradient ColorGradient3;
	public Gradient ColorGradient4;
	public AnimationCurve PerlinBlendFirst;
	public AnimationCurve PerlinBlendSecond;

	public AnimationCurve HueVariation;
	public AnimationCurve HueContrast;
	public bool HueVariationEnabled = true;

	public AnimationCurve SaturationVartiation;
	public AnimationCurve SaturationContrast;
	public bool SaturationVartiationEnabled = true;

	public AnimationCurve ValueVariation;
	public AnimationCurve ValueContrast;
	public bool ValueVariationEnabled = true;

	public int HighestSnowLine = 500;
	public int LowestSnowLine = 450;
	public bool AnimateMangling;
	public HeightmapCamera HeightmapCamera;
	public Material HeightMapMaterial;
	public FloraManager FloraManager;

	/// <summary>
	/// Bounds of the template before deformation; rebuilt on load from the two serialized vectors
	/// below, and used to turn vertex height into a 0..1 value for gradients and curves.
	/// </summary>
	Bounds m_originalBounds;
	[SerializeThis] Vector3 m_originalBoundsCenter;
	[SerializeThis] Vector3 m_originalBoundsSize;
	/// <summary>
	/// Snapshot of the finished mesh taken at the end of MangleMesh; OnDeserialized treats any of
	/// these being null as unusable data.
	/// </summary>
	[SerializeThis] Vector3[] m_meshVerts;
	[SerializeThis] int[] m_meshTriangles;
	[SerializeThis] Vector3[] m_meshNormals;
	[SerializeThis] Vector2[] m_meshUVs;
	[SerializeThis] Color[] m_meshColors;

	/// <summary>
	/// Raised by applyPerlin for its whole run; MangleMesh polls it to know when height blending is
	/// done.
	/// </summary>
	bool m_bProcessing;
	Gradient[] m_gradients;
	/// <summary>
	/// Raw noise grids, packed into m_perlinForColor and then dropped unless legacy saving is on; a
	/// legacy load can rebuild the texture from them.
	/// </summary>
	[SerializeThis] float[,] m_perlinForHue;
	[SerializeThis] float[,] m_perlinForSat;
	[SerializeThis] float[,] m_perlinForVal;
    /// <summary>
    /// Red holds hue noise, green saturation noise, blue value noise, matching the channels read by
    /// the variation methods.
    /// </summary>
    public Texture2D m_perlinForColor;
	[SerializeThis] Season m_lastSeason;
	[SerializeThis] float m_snowLine;
	/// <summary>
	/// m_snowLine moves toward this at 10 units per second in Update.
	/// </summary>
	[SerializeThis] public float m_targetSnowline;
	/// <summary>
	/// Snow cover kept in 0..1 and sent to the shader as _SnowAccum.
	/// </summary>
	[SerializeThis] float m_snowAccum;
	/// <summary>
	/// Seconds of unscaled time added each frame once generated, saved with the dynamic state.
	/// </summary>
	[SerializeThis] public float TotalPlaytime;
	TextureQualityHandler m_qualityHandler;
	/// <summary>
	/// When false, applyPerlin samples CoolStuff.getPerlin per vertex instead of a precomputed
	/// 512x512 grid.
	/// </summary>
	bool useTerrainPerlin;
	/// <summary>
	/// getWeight divides by this so a distance across one unit cell falls in 0..1.
	/// </summary>
	float sqrt2 = Mathf.Sqrt(2);
    /// <summary>
    /// Built from a Vector2, so z is 0; only x and y are used, giving a 256x256 texture.
    /// </summary>
    static Vector3 m_colorPerlinSize = new Vector2(256, 256);

    #region Static System
    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy, so it is null outside that lifetime.
    /// </summary>
    public static MountainMeshMangler instance { get; private set; }




#endregion
	#region Properties
	public Texture2D heightmap {
		get {
			return HeightmapCamera.image;
		}
	}

	public Bounds bounds {
		get {
			// Live bounds, which change after applyPerlin sets the deformed bounds; originalBounds
			// keeps the template's.
			return MountainTop.mesh.bounds;
		}
	}

	public Bounds originalBounds {
		get {
			return m_originalBounds;
		}
	}

	public float snowLine {
		get {
			return m_snowLine;
		}
	}

	public float snowAccum {
		get {
			return m_snowAccum;
		}
	}

	/// <summary>
	/// Becomes true only at the end of MangleMesh or OnDeserialized; Update does nothing before
	/// that.
	/// </summary>
	public bool generated {
		get; private set;
	}
	#endregion
	#region General Methods
	/// <summary>
	/// Start only launches generation itself when AnimateMangling is false, so with animation on
	/// this must be called.
	/// </summary>
	public void Generate () {
		StartCoroutine(MangleMesh());
	}

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
        if (m_perlinForColor)
        {
            // The texture is created with new at runtime, so it is destroyed here explicitly.
            Destroy(m_perlinForColor);
        }
		instance = null;
	}

	// Use this for initialization
	void Start () {
		m_gradients = new Gradient[] { ColorGradient, ColorGradient2, ColorGradient3, ColorGradient4 };
		// Whenever the quality handler swaps materials, bounds and snow values are pushed again so
		// the new material matches the current state.
		m_qualityHandler = new TextureQualityHandler(renderer, "Mountain/");
		m_qualityHandler.OnChanged += (mat) => {
			mat.SetFloat("_MinVertY", m_originalBounds.min.y);
			mat.SetFloat("_MaxVertY", m_originalBounds.max.y);
			mat.SetFloat("_SnowLine", m_snowLine);
			mat.SetFloat("_SnowAccum", m_snowAccum);
		};
		renderer.material.SetFloat("_SnowLine", HighestSnowLine);
		
		// A loading game gets its mesh from Load and its state from Deserialize, so template setup
		// and generation are skipped.
		if(SaveGame.IsLoading)
		{
			return;
		}

		string templateName = Templates.Any();

		MountainTop.mesh = Resources.Load<Mesh>("Mountain/" + templateName);
        // Captured before any deformation; later height normalization uses these template bounds.
        m_originalBounds = MountainTop.mesh.bounds;
        m_originalBoundsCenter = m_originalBounds.center;
		m_originalBoundsSize = m_originalBounds.size;

        m_perlinForHue = new float[(int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y];
		m_perlinForSat = new float[(int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y];
		m_perlinForVal = new float[(int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y];
        m_perlinForHue = m_perlinForHue.generatePerlin(m_colorPerlinSize, 4, 5, 1, TerrainToolkit.TerrainToolkit.dummyGeneratorProgress);
		// Saturation noise gets different generator arguments from hue and value, which share
		// theirs.
		m_perlinForSat = m_perlinForSat.generatePerlin(m_colorPerlinSize, 8, 8, 1, TerrainToolkit.TerrainToolkit.dummyGeneratorProgress);
		m_perlinForVal = m_perlinForVal.generatePerlin(m_colorPerlinSize, 4, 5, 1, TerrainToolkit.TerrainToolkit.dummyGeneratorProgress);

        m_perlinForColor = new Texture2D((int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y);
        for (int u = 0; u < m_colorPerlinSize.x; u++)
        {
            for (int v = 0; v < m_colorPerlinSize.y; v++)
            {
                // One grid per channel, so a single bilinear lookup later returns all three noise
                // values.
                m_perlinForColor.SetPixel(u, v, new Color(m_perlinForHue[u, v], m_perlinForSat[u, v], m_perlinForVal[u, v]));
            }
        }
        m_perlinForColor.Apply();

        // Non-legacy saves store the texture itself, so the grids are not kept.
        if (!SaveGame.UseLegacySave)
        {
            m_perlinForHue = null;
            m_perlinForSat = null;
            m_perlinForVal = null;
        }

		m_lastSeason = Season.Spring;
		m_snowLine = HighestSnowLine;
		m_targetSnowline = HighestSnowLine;
		// Hidden until MangleMesh assigns the prepared geometry.
		renderer.enabled = false;
		generated = false;
		if(!AnimateMangling)
		{
			StartCoroutine(MangleMesh());
		}
	}

	public void SaveStatic()
	{
		// SerializeStatic does the writing; MangleMesh calls this after generation when legacy
		// saving is off.
		SaveGame.WriteToFile(saveFileStatic, SerializeStatic);
	}

	public void Serialize(BinaryWriter writer)
	{
		// Field order here must match Deserialize exactly; each value is read back in this
		// sequence.
		writer.Write(saveVersionDynamic);
		writer.Write(TotalPlaytime);
		writer.Write((int)m_lastSeason);
		writer.Write(m_snowLine);
		writer.Write(m_targetSnowline);
		writer.Write(m_snowAccum);
	}

	public void Deserialize(BinaryReader reader)
	{
		uint version = reader.ReadUInt32();
		TotalPlaytime = reader.ReadSingle();
		m_lastSeason = (Season)reader.ReadInt32();
		m_snowLine = reader.ReadSingle();
		m_targetSnowline = reader.ReadSingle();
		m_snowAccum = reader.ReadSingle();
	}

	public void Load()
	{
		// DeserializeStatic runs as the read callback and finishes by rebuilding the mesh through
		// OnDeserialized.
		SaveGame.ReadFromFile(saveFileStatic, DeserializeStatic);
	}

	void SerializeStatic(BinaryWriter writer)
	{
		writer.Write(saveVersionStatic);
		writer.Write(m_originalBoundsCenter);
		writer.Write(m_originalBoundsSize);
		writer.Write(m_meshVerts);
		writer.Write(m_meshTriangles);
		writer.Write(m_meshNormals);
		writer.Write(m_meshUVs);
		writer.Write(m_meshColors);
        // Written last and read last, at the fixed m_colorPerlinSize.
        writer.WriteTexture2D(m_perlinForColor);
    }
	
	void DeserializeStatic(BinaryReader reader)
	{
		uint version = reader.ReadUInt32();
		m_originalBoundsCenter = reader.ReadVector3();
		m_originalBoundsSize = reader.ReadVector3();
		m_meshVerts = reader.ReadVector3Array();
		m_meshTriangles = reader.ReadIntArray();
		m_meshNormals = reader.ReadVector3Array();
		m_meshUVs = reader.ReadVector2Array();
		m_meshColors = reader.ReadColorArray();
        // Releases the texture Start may have built before the loaded one replaces it.
        if (m_perlinForColor)
        {
            Destroy(m_perlinForColor);
        }

        m_perlinForColor = reader.ReadTexture2D(m_colorPerlinSize);
        OnDeserialized();
	}

	void OnDeserialized()
	{
		Mesh mesh = new Mesh();		
		// Without every array the mesh cannot be rebuilt, so the save is deleted and the game
		// restarted.
		if(m_meshVerts == null || m_meshTriangles == null || m_meshNormals == null || m_meshColors == null || m_meshUVs == null)
		{
			// oh noes data got corrupted. Start new game...
			SaveGame.Delete();
			LoadingScreen.instance.Restart();
			return;
		}

		// Vertices go in before triangles so the triangle indices refer to an existing vertex
		// array.
		mesh.vertices = m_meshVerts;
		mesh.triangles = m_meshTriangles;
		mesh.normals = m_meshNormals;
		mesh.colors = m_meshColors;
		mesh.uv = m_meshUVs;
		m_originalBounds = new Bounds(m_originalBoundsCenter, m_originalBoundsSize);
		MountainTop.mesh = mesh;
		GetComponent<MeshCollider>().sharedMesh = mesh;
		// A stored heightmap is reused; one is rendered from the rebuilt mesh only if none loaded.
		HeightmapCamera.LoadMap();
		if(HeightmapCamera.image == null)
		{
			RenderHeightmap();
		}

        // A save that carried the grids but no texture gets its texture rebuilt exactly as Start
        // builds it.
        if (m_perlinForColor == null && m_perlinForHue != null && m_perlinForSat != null && m_perlinForVal != null)
        {
            MonoBehaviour.print("Generating perlin texture from legacy save data...");
            m_perlinForColor = new Texture2D((int)m_colorPerlinSize.x, (int)m_colorPerlinSize.y);
            for (int u = 0; u < m_colorPerlinSize.x; u++)
            {
                for (int v = 0; v < m_colorPerlinSize.y; v++)
                {
                    m_perlinForColor.SetPixel(u, v, new Color(m_perlinForHue[u, v], m_perlinForSat[u, v], m_perlinForVal[u, v]));
                }
            }
            m_perlinForColor.Apply();
        }

        if (!SaveGame.UseLegacySave)
        {
            m_perlinForHue = null;
            m_perlinForSat = null;
            m_perlinForVal = null;
        }

		if(SaveGame.HasLegacySave)
		{
			Quality.SetQualityFromDevice();
		}

		m_qualityHandler.LoadMaterial();
		generated = true;
	}

	void ChooseNewSnowline()
	{
		// Integer Random.Range excludes the upper bound, so with the defaults the target is 450 to
		// 499.
		m_targetSnowline = Random.Range(LowestSnowLine, HighestSnowLine);
	}

    void Update()
    {
        if (!generated)
        {
            return;
        }

        float lastPlaytime = TotalPlaytime;
        TotalPlaytime += Time.unscaledDeltaTime;
        // Elapsed time passed in hours, e.g. 7200 s becomes 2.0.
        Thoughts.Evolve(lastPlaytime / 3600.0f, TotalPlaytime / 3600.0f);

        if (Weather.instance.isSnowing)
        {
            // At Music.timeScale 1, going from no snow to full cover takes 40 s of snowfall;
            // melting back takes 10 s.
            m_snowAccum = Mathf.Clamp(m_snowAccum + (0.025f * Time.deltaTime * Music.timeScale), 0, 1);
        }
        else
        {
            m_snowAccum = Mathf.Clamp(m_snowAccum - (0.1f * Time.deltaTime * Music.timeScale), 0, 1);
        }


        // Season changes are seen by comparing with m_lastSeason, which is updated after the
        // switch, so each transition branch fires on the first frame of the new season.
        switch (Seasons.instance.current)
        {
            case Season.Spring:
                if (m_lastSeason == Season.Winter)
                {
                    // Leaving winter sends the line back up to the highest value.
                    m_targetSnowline = HighestSnowLine;
                }
                m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10f * Time.deltaTime);
                break;
            case Season.Autumn:
                m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10f * Time.deltaTime);
                break;
            case Season.Winter:
                if (m_lastSeason == Season.Autumn)
                {
                    // Entering winter from autumn picks a new lower target.
                    ChooseNewSnowline();
                }

                if (Weather.instance.isSnowing && m_snowLine > m_targetSnowline)
                {
                    m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10f * Time.deltaTime);
                }
                else if (m_snowLine < m_targetSnowline)
                {
                    m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10f * Time.deltaTime);
                }
                break;
            case Season.Summer:
                m_snowLine = Mathf.MoveTowards(m_snowLine, m_targetSnowline, 10f * Time.deltaTime);
                break;
        }

        m_lastSeason = Seasons.instance.current;
        renderer.material.SetFloat("_SnowLine", m_snowLine);
        renderer.material.SetFloat("_SnowAccum", m_snowAccum);
    }

    Color samplePerlin(Vector3 location, Bounds bound)
    {
        // Horizontal position is mapped to clamped 0..1 texture coordinates, so points outside the
        // bounds read the edge texels.
        float u = Mathf.Clamp01(CoolStuff.Map(location.x, bound.min.x, bound.max.x, 0, 1));
        float v = Mathf.Clamp01(CoolStuff.Map(location.z, bound.min.z, bound.max.z, 0, 1));
        return m_perlinForColor.GetPixelBilinear(u, v);
    }

    /// <summary>
    /// Gets the hue variation.
    /// </summary>
    /// <returns>Variation to apply to hue from -x to x</returns>
    /// <param name="location">Position of mesh.</param>
    public float getHueVariation(Vector3 location)
    {
        float height = location.y;
        // Height is normalized against template bounds while noise is looked up against live
        // bounds.
        float heightPct = CoolStuff.Map(height, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);
        float variationMax = HueVariation.Evaluate(heightPct);
        float perlin = samplePerlin(location, bounds).r;
        // The contrast curve mixes eased noise with raw noise; a blend factor of 1 uses the eased
        // noise only.
        float easedNoise = Easing.Expo.easeInOut(perlin, 0f, 1f, 1f);
        float blendFactor = HueContrast.Evaluate(heightPct);
        float blendedNoise = (easedNoise * blendFactor) + (perlin * (1 - blendFactor));
        // Centred around zero: with variationMax 20, noise 0 gives -20, 0.5 gives 0, 1 gives +20.
        float jiggle = -variationMax + (variationMax * 2.0f * blendedNoise);
        return jiggle;
    }

    public float getSatVariation(Vector3 location)
    {
        float height = location.y;
        float heightPct = CoolStuff.Map(height, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);
        float variationMax = SaturationVartiation.Evaluate(heightPct);
        // Same steps as hue but reads the green channel and the saturation curves.
        float perlin = samplePerlin(location, bounds).g;
        float easedNoise = Easing.Expo.easeInOut(perlin, 0f, 1f, 1f);
        float blendFactor = SaturationContrast.Evaluate(heightPct);
        float blendedNoise = (easedNoise * blendFactor) + (perlin * (1 - blendFactor));
        float jiggle = -variationMax + (variationMax * 2.0f * blendedNoise);
        return jiggle;
    }

    public float getSatNoise(Vector3 location)
    {
        float height = location.y;
        float heightPct = CoolStuff.Map(height, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);
        float perlin = samplePerlin(location, bounds).g;
        float easedNoise = Easing.Expo.easeInOut(perlin, 0f, 1f, 1f);
        float blendFactor = SaturationContrast.Evaluate(heightPct);
        float blendedNoise = (easedNoise * blendFactor) + (perlin * (1 - blendFactor));
        // Returns the blended 0..1 noise without the variation-curve scaling or centring.
        return blendedNoise;
    }

    public float getValVariation(Vector3 location)
    {
        float height = location.y;
        float heightPct = CoolStuff.Map(height, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);
        float variationMax = ValueVariation.Evaluate(heightPct);
        float perlin = samplePerlin(location, bounds).b;
        float easedNoise = Easing.Expo.easeInOut(perlin, 0f, 1f, 1f);
        float blendFactor = ValueContrast.Evaluate(heightPct);
        float blendedNoise = (easedNoise * blendFactor) + (perlin * (1 - blendFactor));
        // Not centred like hue and saturation: the result runs from 0 to variationMax, e.g. max
        // 0.2 and noise 0.5 give 0.1.
        float jiggle = (variationMax * blendedNoise);
        return jiggle;
    }

    float getWeight(float vx, float vy, int hx, int hy)
	{
		// Example: (0.5, 0.5) against (0, 0) gives about 0.707 / 1.414 = 0.5.
		return Mathf.Sqrt((vx - hx) * (vx - hx) + (vy - hy) * (vy - hy)) / sqrt2;
	}
	IEnumerator MangleMesh() {
		Mesh mesh = MountainTop.mesh;
		m_qualityHandler.LoadMaterial();
		// Prep is begun here only when it holds no vertices; the loop below waits on complete
		// either way.
		if(MountainMeshPrep.vertices == null)
		{
			MountainMeshPrep.Begin(mesh, PerlinBlendFirst);
		}

        Texture2D topHeights = Resources.Load<Texture2D>("Mountain/" + MountainTopHeights);
        Texture2D bottomHeights = Resources.Load<Texture2D>("Mountain/" + MountainBottomHeights);

		while(!MountainMeshPrep.complete)
		{
			yield return null;
		}

		// Each prepared array is moved into the mesh and its static slot cleared so the data is
		// not held twice.
		mesh.vertices = MountainMeshPrep.vertices;
		MountainMeshPrep.vertices = null;
		mesh.triangles = MountainMeshPrep.triangles;
		MountainMeshPrep.triangles = null;
		mesh.uv = MountainMeshPrep.uv;
		MountainMeshPrep.uv = null;
		Color[] colors = new Color[mesh.vertices.Length];
		for(int v = 0; v < colors.Length; v++)
		{
			// Flat grey placeholder until the final tint pass overwrites it.
			colors[v] = Color.white*0.6f;
		}
		mesh.colors = colors;
		mesh.RecalculateNormals();
		MountainMeshPrep.normals = null;
		renderer.enabled = true;

        
        // Reveal animation: the mesh starts collapsed at the origin, then in 15-unit bands from
        // the top down each band's vertices return and those below sit on the band's height.
        if (AnimateMangling)
        {
            Vector3[] originalVerts = mesh.vertices;
            Vector3[] crunchedVerts = new Vector3[originalVerts.Length];
            mesh.vertices = crunchedVerts;
            yield return null;

            // E.g. bounds 0..100: bands 100..115, 85..100, and so on until Y drops below -15, one
            // frame each.
            float prevY = bounds.max.y + 15;
            for (float Y = bounds.max.y; Y >= bounds.min.y - 15; Y -= 15)
            {
                for (int v = 0; v < originalVerts.Length; v++)
                {
                    float vertY = originalVerts[v].y;
                    if (vertY <= prevY && vertY >= Y)
                    {
                        crunchedVerts[v] = originalVerts[v];
                    }
                    else
                    {
                        if (vertY < Y)
                        {
                            crunchedVerts[v] = Vector3.up * Y;
                        }
                    }
                }
                prevY = Y;
                mesh.vertices = crunchedVerts;
                yield return null;
            }
        }
        
		
		// A started coroutine runs to its first yield at once, so m_bProcessing is already true
		// when the wait loop checks it.
		StartCoroutine(applyPerlin(mesh, 4, 4, 0.5f, PerlinBlendSecond));
		while(m_bProcessing)
		{
			yield return null;
		}

		print("Recalculating normals");
		yield return null;
		mesh.RecalculateNormals();
		yield return null;
		print("Normal calculation complete");
		
		yield return null;
		print("Rendering heightmap");
		// Rendered after final heights and normals so the heightmap shows the deformed mesh.
		RenderHeightmap();
		yield return null;
		print("Heightmap renderered");

		Vector3[] verts = mesh.vertices;
		bool[] proc = new bool[verts.Length];
		Gradient gradient = m_gradients.Any();
		
		float lastY = bounds.max.y + 15;
		// Colours are assigned in 10-unit bands from the top so the animated mode shows them
		// sweeping downward.
		for(float y = bounds.max.y; y >= bounds.min.y - 10; y -= 10)
		{
			for(int v = 0; v < verts.Length; v++)
			{
				float height = verts[v].y;
				if(!proc[v] && height <= lastY && height >= y)
				{
					float normHeight = CoolStuff.Map(height, m_originalBounds.min.y, m_originalBounds.max.y, 0, 1);
					if(normHeight > 1)
					{
						print("Norm height was high: " + normHeight);
					}
					// The gradient gives the base colour by normalized height, then HSV offsets
					// are added per enabled channel and clamped.
					Holor pixel = new Holor(gradient.Evaluate(normHeight));

                    if (HueVariationEnabled)
                    {
                        float jiggle = getHueVariation(verts[v]);
                        pixel.h = Mathf.Clamp(pixel.h + jiggle, 0, 360);
                    }
                    
                    if (SaturationVartiationEnabled)
                    {
                        // Saturation
                        float jiggle = getSatVariation(verts[v]);
                        pixel.s = Mathf.Clamp(pixel.s + jiggle, 0, 1);
                    }

                    if (ValueVariationEnabled)
                    {
                        // Value
                        float jiggle = getValVariation(verts[v]);
                        pixel.v = Mathf.Clamp(pixel.v + jiggle, 0, 1);
                    }

					
					Color tint = pixel.toRGB();
					// Above zero the vertex's height share of the template top is compared with
					// the top height texture at the same spot; below zero the bottom texture is
					// used. If the texture value is higher, the tint darkens by (1 - diff)^4, e.g.
					// diff 0.2 gives 0.8^4, about 0.41.
					if(verts[v].y > 0)
					{
						float maxY = m_originalBounds.max.y;
						float currH = verts[v].y / maxY;
						float lu = CoolStuff.Map(verts[v].x, bounds.min.x, bounds.max.x, 0, 1);
						float lv = CoolStuff.Map(verts[v].z, bounds.min.z, bounds.max.z, 0, 1);
						float startH = topHeights.GetPixelBilinear(lu, lv).grayscale;
						
						float diff = startH - currH;
						if(diff > 0)
						{
							tint *= Mathf.Pow(1.0f - diff, 4);
						}
					}
					else
					{
						float maxY = m_originalBounds.max.y;
						// Negated so depth below zero compares as a positive share, still divided
						// by the template top.
						float currH = -verts[v].y / maxY;
						float lu = CoolStuff.Map(verts[v].x, bounds.min.x, bounds.max.x, 0, 1);
						float lv = CoolStuff.Map(verts[v].z, bounds.min.z, bounds.max.z, 0, 1);
						float startH = bottomHeights.GetPixelBilinear(lu, lv).grayscale;
						
						float diff = startH - currH;
						if(diff > 0)
						{
							tint *= Mathf.Pow(1.0f - diff, 4);
						}
					}

					colors[v] = tint;
				}
			}
			
			lastY = y;


			if(AnimateMangling)
			{
				mesh.colors = colors;
				yield return null;
			}
		}

        print("Applying final mesh colors");
		mesh.colors = colors;
		yield return null;
		print("Colors applied");
		// Snapshot kept for SerializeStatic.
		m_meshVerts = verts;
		m_meshTriangles = mesh.triangles;
		m_meshNormals = mesh.normals;
		m_meshColors = colors;
		m_meshUVs = mesh.uv;

		print ("Apply mesh to mesh collider...");
		yield return null;
		// The collider gets the mesh only after heights and colours are final.
		GetComponent<MeshCollider>().sharedMesh = mesh;
		yield return null;
		print ("Mesh applied");
		// The height textures are only needed for tinting and are released here.
		Resources.UnloadAsset(topHeights);
		Resources.UnloadAsset(bottomHeights);
		FloraManager.Populate(AnimateMangling);

		Quality.SetQualityFromDevice();

		if(!SaveGame.UseLegacySave)
		{
			SaveStatic();
		}
		
		// Set last so Update starts only after the mesh, collider, flora and save are done.
		generated = true;
	}

	void RenderHeightmap()
	{
		Vector3 pos = HeightmapCamera.transform.position;
		// The camera is raised to the mesh top and its far clip set to that same height.
		pos.y = bounds.max.y;
		HeightmapCamera.transform.position = pos;
		HeightmapCamera.camera.farClipPlane = pos.y;
		Material mountainMat = renderer.material;
		// The mountain material is swapped for the heightmap material and put back in the capture
		// callback, so it stays replaced until capture finishes.
		renderer.material = HeightMapMaterial;
		renderer.material.SetFloat("_MaxHeight", pos.y);
		HeightmapCamera.CaptureMap(() => {
			renderer.material = mountainMat;
			HeightmapCamera.camera.targetTexture = null;
		});
	}

	IEnumerator applyPerlin(Mesh mesh, int perlinOctaves, int perlinFrequency, float perlinAmplitude, AnimationCurve perlinCurve)
	{
		// Raised before the first yield so MangleMesh's wait loop sees it.
		m_bProcessing = true;
		print("applyPerlin...");
		Vector3[] verts = mesh.vertices;
		bool[] proc = new bool[verts.Length];	
		Bounds bounds = mesh.bounds;
		Bounds newBounds = mesh.bounds;
		Vector2 perlinSize = new Vector2(512, 512);
		float[,] perlin = new float[(int)perlinSize.x, (int)perlinSize.y];

        if (useTerrainPerlin)
        {
            print("Generating perlin for applyPerlin...");
            yield return null;
            perlin = perlin.generatePerlin(perlinSize, perlinOctaves, perlinFrequency, perlinAmplitude, TerrainToolkit.TerrainToolkit.dummyGeneratorProgress);
            yield return null;
            print("Finished generating perlin");
        }


		// Random offset shifts where getPerlin is sampled so each generation differs.
		int perlinOffset = Random.Range(-100000, 100000);
		float lastY = bounds.max.y + 10;
		for(float y = bounds.max.y; y >= bounds.min.y - 10; y -= 10)
		{
			for(int v = 0; v < verts.Length; v++)
			{
				Vector3 vert = verts[v];
				if(!proc[v] && vert.y <= lastY && vert.y >= y)
				{
					// Horizontal position becomes an index in 0..511, truncated toward zero.
					int x = (int)CoolStuff.Map(vert.x, bounds.min.x, bounds.max.x, 0, perlinSize.x - 1);
					int z = (int)CoolStuff.Map(vert.z, bounds.min.z, bounds.max.z, 0, perlinSize.y - 1);
					
					float perlinSample = useTerrainPerlin ? perlin[x, z] : (0.6f * CoolStuff.getPerlin(x + perlinOffset, z + perlinOffset, perlinOctaves, perlinFrequency, perlinAmplitude));
					float oldHeightAtPoint = vert.y;
					float newHeightAtPoint = vert.y > 0 ? perlinSample * m_originalBounds.max.y : perlinSample * m_originalBounds.min.y;
					float blendSamplePct = vert.y > 0 ? CoolStuff.Map(vert.y, 0, m_originalBounds.max.y, 0, 1) : CoolStuff.Map(vert.y, 0, m_originalBounds.min.y, 0, 1);
					float perlinBlend = perlinCurve.Evaluate(blendSamplePct);
					// Example: y 50, template top 100, so pct 0.5; curve gives 0.4, noise 0.3
					// gives target 30; result 30 * 0.4 + 50 * 0.6 = 42.
					float blendedHeightAtPoint = newHeightAtPoint * perlinBlend + oldHeightAtPoint * (1 - perlinBlend);
					verts[v].y = blendedHeightAtPoint;
					// Starts from the pre-blend bounds and only grows, so it covers old and new
					// positions.
					newBounds.Encapsulate(verts[v]);
					proc[v] = true;
				}
			}
			
			lastY = y;

			if(AnimateMangling)
			{
				mesh.vertices = verts;
				mesh.RecalculateNormals();
				yield return null;
			}
		}
		print("Applying final verts and bounds...");
		yield return null;
		mesh.vertices = verts;
		mesh.RecalculateNormals();
		// Set after vertices so the explicitly grown bounds replace those computed from the new
		// vertices.
		mesh.bounds = newBounds;
		yield return null;
		print("Changes applied.");
		m_bProcessing = false;
	}
#endregion
}
