/*
 * Holds three tests, each run in a fresh game. One drives the cumulus cloud layers through changes
 * in coverage, sky hour, wind and camera shake. One reads back the terrain heights and splat
 * weights. One clicks the cover-art history object to undo queued actions.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SkyTests {
	/// <summary>
	/// cumulusClouds is private and read by reflection; null slots are dropped so that Single
	/// counts only live layers.
	/// </summary>
	static CumulusCloudLayer[] Layers(SilverLiningWithTOD clouds) {
		var f = typeof(SilverLiningWithTOD).GetField("cumulusClouds", BindingFlags.NonPublic | BindingFlags.Instance);
		return ((CumulusCloudLayer[])f.GetValue(clouds)).Where(l => l != null).ToArray();
	}

	[Fact]
	public void CloudsFollowCoverageSkyTimeWindAndFadeWhileTheCameraShakes() {
		Play.Game(dir => {
			var clouds = UnityEngine.Object.FindObjectOfType<SilverLiningWithTOD>();
			SpaceDebrisManager.instance.enabled = false; // no impact shakes the camera but the test's own
			// The clouds wait for the mountain to be generated.
			Game.Run(4);
			// After four seconds exactly one layer exists.
			var first = Layers(clouds).Single();
			int made = first.clouds.Count;
			Assert.True(made > 0);
			Assert.All(first.clouds, c => Assert.True(c.color.r >= c.color.b, "sunlit"));
			Vector3 from = first.clouds[0].position;
			clouds.sky.Cycle.Hour = 0;
			clouds.cumulusCoverage = 0.2f;
			Game.Run(EngineHost.step);
			// In one step the first cloud must move by windVelocity times the step, within 0.05.
			Assert.True((first.clouds[0].position - from - clouds.windVelocity * EngineHost.step).magnitude < 0.05f, "wind");
			Assert.True((clouds.GetSunOrMoonPosition() - clouds.sky.GetSunOrMoonPosition()).magnitude < 0.01f, "sky time");
			// The changed hour and coverage produce a second layer at once, alongside the first,
			// and it is lit bluer than red.
			Assert.All(Layers(clouds).Single(l => l != first).clouds, c => Assert.True(c.color.b > c.color.r, "moonlit"));
			Game.Run(3);
			var second = Layers(clouds).Single();
			// Three seconds later the old layer has emptied and only the new one remains.
			Assert.Empty(first.clouds);
			// Made for the coverage: 0.5 before, 0.2 now.
			Assert.Equal(made * 2 / 5, second.clouds.Count);

			CameraControl.instance.Shake(3);
			Game.Run(1);
			Assert.All(second.clouds, c => Assert.True(c.alpha < 0.05f));
			// Back 15 s after the shaking ends, over 2 s.
			Game.Run(18);
			// An alpha of exactly 1 means the fade back has finished.
			Assert.All(second.clouds, c => Assert.Equal(1f, c.alpha));
		});
	}

	[Fact]
	public void TerrainGeneratorRaisesNoisyErodedHeightsFlattensEdgesAndTextures() {
		Play.Game(dir => {
			Game.Run(EngineHost.step);
			var gen = UnityEngine.Object.FindObjectOfType<MountainGenerator>();
			var data = gen.GetComponent<Terrain>().terrainData;
			int n = data.heightmapWidth;
			var h = data.GetHeights(0, 0, n, n);
			// Every cell of the first and last rows and columns is zero.
			Assert.All(Enumerable.Range(0, n), i => Assert.Equal(new[] { 0f, 0f, 0f, 0f }, new[] { h[0, i], h[i, 0], h[n - 1, i], h[i, n - 1] }));
			Assert.True(h[n / 2, n / 2] > 0.5f);
			// Noise and erosion move the unmasked heights off MountainBase.
			var inner = Enumerable.Range(3, n - 6);
			// Each height is compared with MountainBase's grayscale, sampled at the same fraction
			// of the width; cells more than 0.01 away count as moved.
			int moved = inner.Sum(x => inner.Count(y => Mathf.Abs(h[x, y] - gen.MountainBase.GetPixelBilinear((float)x / n, (float)y / n).grayscale) > 0.01f));
			Assert.True(moved > (n - 6) * (n - 6) / 2);

			Assert.Equal(new[] { gen.cliffTexture, gen.sandTexture, gen.grassTexture, gen.rockTexture }, data.splatPrototypes.Select(s => s.texture));
			var a = data.GetAlphamaps(0, 0, data.alphamapWidth, data.alphamapHeight);
			var points = Enumerable.Range(0, a.GetLength(0)).SelectMany(y => Enumerable.Range(0, a.GetLength(1)).Select(x => (x, y)));
			// At every alphamap point the four layer weights sum to 1, within 0.001.
			Assert.All(points, p => Assert.InRange(Enumerable.Range(0, 4).Sum(l => a[p.y, p.x, l]), 0.999f, 1.001f));
			// Each of the four layers weighs over 0.1 somewhere, so none goes unused.
			Assert.All(Enumerable.Range(0, 4), l => Assert.Contains(points, p => a[p.y, p.x, l] > 0.1f));
		});
	}

	/// <summary>
	/// One step after the press lets the click be handled before the test checks its result.
	/// </summary>
	static void Click(GameObject g) {
		EngineHost.MouseDown(g);
		Game.Run(EngineHost.step);
	}

	[Fact]
	public void HistoryNamesTheNewestChangeAndClicksUndoNewestFirst() {
		Play.Game(dir => {
			Game.Run(EngineHost.step);
			var history = GameObject.Find("CoverArtHistory");
			var label = history.GetComponent<DynamicText>();
			var material = history.GetComponent<Renderer>().material;
			string undone = "";
			Assert.Equal("None", label.text);
			foreach (string name in new[] { "Crop", "Tint" })
				EventManager.instance.QueueEvent(new CoverArtActionTaken(new CoverArtAction(name, () => undone += name)));
			Game.Run(EngineHost.step);
			Assert.Equal(("Tint", Color.white), (label.text, material.color));

			Click(history);
			Assert.Equal(("Crop", "Tint"), (label.text, undone));
			Assert.True(history.transform.localScale.x > 1, "bounce");
			Click(history);
			Click(history);
			// The third click finds nothing left to undo, as undone stays "TintCrop"; an empty
			// history turns the material gray.
			Assert.Equal(("None", "TintCrop", Color.gray), (label.text, undone, material.color));
			Game.Run(1);
			Assert.Equal(Vector3.one, history.transform.localScale);
		});
	}
}
