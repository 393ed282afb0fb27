using UnityEngine;

public class MountainGenerator : MonoBehaviour {

	public Texture2D MountainBase;
	public Texture2D FlattenEdges;

	public Texture2D cliffTexture;
	public Texture2D sandTexture;
	public Texture2D grassTexture;
	public Texture2D rockTexture;

	private void Start() {
		generateMountain();
	}
	
	private void Update() {
	
	}

	/// <summary>
	/// Takes heights from MountainBase grayscale, then applies toolkit noise and erosion. It then
	/// multiplies by FlattenEdges grayscale, so black pixels bring the height to 0 and white ones
	/// leave it unchanged. Finally it textures the terrain.
	/// </summary>
	void generateMountain() {
        TerrainData terrainData = Terrain.activeTerrain.terrainData;

        float[,] heights = terrainData.GetHeights(0, 0, terrainData.heightmapWidth, terrainData.heightmapHeight);

        for (int x = 0; x < terrainData.heightmapWidth; x++) {
            for (int y = 0; y < terrainData.heightmapHeight; y++) {
                float fx = (float)x / terrainData.heightmapWidth;
                float fy = (float)y / terrainData.heightmapHeight;
                // Grayscale is in 0 to 1, the range terrain heights use.
                heights[y, x] = MountainBase.GetPixelBilinear(fx, fy).grayscale;
            }
        }

		terrainData.SetHeights(0, 0, heights);

		TerrainToolkit.TerrainToolkit terrainToolkit = GetComponent<TerrainToolkit.TerrainToolkit>();

		terrainToolkit.PerlinGenerator(10, 0.8f, 8, 0.2f);
		
		terrainToolkit.FastThermalErosion(25, 7.5f, 0.8f);

        // Read again because the toolkit calls changed the terrain heights.
        heights = terrainData.GetHeights(0, 0, terrainData.heightmapWidth, terrainData.heightmapHeight);

        for (int x = 0; x < terrainData.heightmapWidth; x++) {
            for (int y = 0; y < terrainData.heightmapHeight; y++) {
                float fx = (float)x / terrainData.heightmapWidth;
                float fy = (float)y / terrainData.heightmapHeight;
                float scale = FlattenEdges.GetPixelBilinear(fx, fy).grayscale;
                heights[y, x] *= scale;
            }
        }

        terrainData.SetHeights(0, 0, heights);


		

		float[] thresholds = new float[2];
		float[] blendRegions = new float[4];
		Texture2D[] textures = new Texture2D[4];
		
		// set these values to control where textures blend togehter.
		thresholds[0] = 30f; // cliff to [sand - grass - rock]
		thresholds[1] = 70f; // [cliff - sand - grass] to rock
		blendRegions[0] = 0.01f; // start of transition between cliff and [sand - grass - rock]
		blendRegions[1] = 0.04f; // end of transition between cliff and [sand - grass - rock]
		// The rock blend is random for each mountain; its start (0.3 to 0.5) is always below its
		// end (0.51 to 0.7).
		blendRegions[2] = Random.Range(0.3f, 0.5f); // [cliff - sand - grass] to rock start
		blendRegions[3] = Random.Range(0.51f, 0.7f); // [cliff - sand - grass] to rock end

		textures[0] = cliffTexture;
		textures[1] = sandTexture;
		textures[2] = grassTexture;
		textures[3] = rockTexture;

		terrainToolkit.TextureTerrain(thresholds, blendRegions, textures);

	}
}
