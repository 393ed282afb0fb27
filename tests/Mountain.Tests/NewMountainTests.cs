/*
 * Plays a fresh game, started with seed 1, for forty game seconds, one engine step at a time.
 * Along the way it records each change of the generation state, each new non-empty message and the
 * game time when the first save file appears. It then checks the order of states and messages,
 * when the save happened, the generated mesh and its colours, the flora counts and where flora
 * sits, and the other files left in the data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class NewMountainTests {
	[Fact]
	public void NewMountainPlaysTheIntroGeneratesPlacesFloraAndSaves() {
		Play.Game(dir => {
			var generation = UnityEngine.Object.FindObjectOfType<MountainGeneration>();
			var states = new List<MountainGeneration.State>();
			var messages = new List<string>();
			float savedAt = -1;
			while (Game.time < 40) {
				Game.Run(EngineHost.step);
				// A state is added only when it differs from the last one recorded, so the list
				// holds transitions; "Done" is expected twice because SavingGame comes between
				// them.
				if (states.Count == 0 || states[states.Count - 1] != generation.m_state) states.Add(generation.m_state);
				// Empty messages are skipped, and a message shown over many steps is recorded
				// once.
				if (Game.message != "" && (messages.Count == 0 || messages[messages.Count - 1] != Game.message)) messages.Add(Game.message);
				// savedAt stays -1 until the file first exists, so it holds the time of the first
				// save only.
				if (savedAt < 0 && File.Exists(Path.Combine(dir, "sdfuguio.sav"))) savedAt = Game.time;
			}

			Assert.Equal(new[] { "Wait", "Thanks", "Generating", "Welcome", "Enjoy", "Done", "SavingGame", "Done" }, states.Select(s => s.ToString()));
			Assert.Equal(new[] { "YOU ARE NOW BEING GENERATED.", "WELCOME TO MOUNTAIN.\nYOU ARE MOUNTAIN.\nYOU ARE GOD.", "PLEASE ENJOY YOUR TIME HERE.", "SAVING..." }, messages);
			// MenuMain's first autosave is 30 s in; the save itself follows 3 s later.
			Assert.InRange(savedAt, 30, 34);

			var mountain = MountainMeshMangler.instance;
			Mesh mesh = mountain.MountainTop.mesh, template = Resources.Load<Mesh>("Mountain/Template");
			Assert.True(mountain.generated);
			// Generation moves heights only.
			Assert.Equal(template.vertices.Select(v => (v.x, v.z)), mesh.vertices.Select(v => (v.x, v.z)));
			Assert.NotEqual(template.vertices.Select(v => v.y), mesh.vertices.Select(v => v.y));
			Assert.Equal(mesh.vertexCount, mesh.colors.Length);
			// More than half the vertex colours being distinct shows the colours vary over the
			// mesh rather than being one fill.
			Assert.True(mesh.colors.Distinct().Count() > mesh.vertexCount / 2);

			var flora = FloraManager.instance;
			Assert.True(flora.m_totalTrees > 0 && flora.m_totalPlants > 0 && flora.m_totalRocks > 0);
			var placed = UnityEngine.Object.FindObjectsOfType<SweetFlora>().Select(f => f.transform)
				.Concat(UnityEngine.Object.FindObjectsOfType<SweetRock>().Where(r => r != flora.DummyRock).Select(r => r.transform));
			Assert.Equal(flora.m_totalTrees + flora.m_totalPlants, UnityEngine.Object.FindObjectsOfType<SweetFlora>().Length);
			Bounds b = mountain.bounds;
			Assert.All(placed, t => Assert.True(b.Contains(t.position), t.name + " at " + t.position));
			// A rock stands in the cell it blocks, not in the one before it.
			var rocks = UnityEngine.Object.FindObjectsOfType<SweetRock>().Where(r => r.onTopOfMountain);
			// Each rock's x offset from the bounds' left edge in grid cells, minus its cell index:
			// with GridSize 2, a rock at min.x + 7 gives 3.5, and with gridLocation.x 3 that is
			// 0.5. The average must stay within half a cell.
			Assert.InRange(rocks.Average(r => (r.transform.position.x - b.min.x) / flora.GridSize - r.gridLocation.x), -0.5f, 0.5f);

			Assert.All(new[] { "grmbusosdl.sav", "dhfugqoeofig.sav", "Heightmap.png" }, f => Assert.True(File.Exists(Path.Combine(dir, f)), f));
		});
	}
}
