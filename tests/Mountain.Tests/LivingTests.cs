/*
 * Each test runs through Live: a new game played for one step, a shorter season cycle, the test,
 * then flora quality set back to Medium in a finally block so that a failure still restores it.
 * RunUntil steps frames through Play.Until with a bound of 120, running the optional per-frame
 * check before the stop condition. Snow and Leaves read state back from materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Seasons, weather, snow and flora life, played from the start with a short cycle.
public class LivingTests {
	static void Live(float cycleMinutes, Action test) {
		Play.Game(dir => {
			try {
				Game.Run(EngineHost.step);
				Seasons.instance.LengthOfCycleInMinutes = cycleMinutes;
				test();
			} finally {
				Quality.flora = QualityLevel.Medium;
			}
		});
	}

	static void RunUntil(Func<bool> done, Action eachFrame = null) {
		Play.Until(() => { eachFrame?.Invoke(); return done(); }, 120);
	}

	static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }

	// The snow on every flora and mountain rock, as their materials have it.
	static float[] Snow() {
		return All<SweetFlora>().Cast<Component>().Concat(All<SweetRock>().Where(r => r.onTopOfMountain))
			.Select(c => c.GetComponentInChildren<Renderer>().material.GetFloat("_SnowAccum")).ToArray();
	}

	// The mean leaf colour (texture row) of these trees, while they stand.
	static float Leaves(SweetTree[] trees) {
		// Where(t => t) uses Unity's object truth test to skip destroyed trees; Average throws if
		// none is left.
		return trees.Where(t => t).Average(t => t.Tree.material.mainTextureOffset.y);
	}

	[Fact]
	public void SeasonsTurnInOrderSnowFallsInWinterAndMeltsAndLeavesChangeColour() {
		Live(0.5f, () => {
			var seasons = Seasons.instance;
			var mountain = MountainMeshMangler.instance;
			var changes = new List<string>();
			EventManager.instance.AddListener<SeasonChanged>(e => changes.Add(e.previous + ">" + e.current));
			Action onlyInWinter = () => Assert.True(seasons.current == Season.Winter || !Weather.instance.isSnowing);
			// Play begins in spring, since the first logged change is Spring>Summer, so this run
			// passes through summer on the way.
			RunUntil(() => seasons.current == Season.Autumn && All<SweetTree>().Length > 0, onlyInWinter);
			var leafy = All<SweetTree>().Where(t => t.Breed == TreeBreed.Leafy).ToArray();
			float autumnLeaf = Leaves(leafy), lowestLine = mountain.snowLine;
			RunUntil(() => seasons.current == Season.Winter, onlyInWinter);
			RunUntil(() => seasons.current == Season.Spring, () => lowestLine = Mathf.Min(lowestLine, mountain.snowLine));
			float winterLeaf = Leaves(leafy);
			// The leafy trees' texture row drops by more than 0.05 from autumn to winter, and must
			// rise by over 0.1 again by summer.
			Assert.True(winterLeaf < autumnLeaf - 0.05f);
			Assert.True(mountain.snowAccum > 0.1f && Snow().Min() > 0.2f);
			// The snow line sank below its highest point during winter and spring; by summer all
			// snow is gone and the line is back at the top.
			Assert.True(lowestLine < mountain.HighestSnowLine);
			RunUntil(() => seasons.current == Season.Summer, onlyInWinter);
			Assert.Equal(0, mountain.snowAccum);
			Assert.Equal(0, Snow().Max());
			Assert.Equal(mountain.HighestSnowLine, mountain.snowLine);
			Assert.True(Leaves(leafy) > winterLeaf + 0.1f);
			Game.Run(EngineHost.step); // SeasonChanged is queued for the next frame.
			Assert.Equal(new[] { "Spring>Summer", "Summer>Autumn", "Autumn>Winter", "Winter>Spring", "Spring>Summer" }, changes);
			Assert.Equal(1, seasons.cycles);
		});
	}

	[Fact]
	public void FloraGrowsSeedsOnceASummerDiesIsRemovedAndReseedsBelowTen() {
		Live(0.25f, () => {
			var seasons = Seasons.instance;
			var flora = FloraManager.instance;
			RunUntil(() => seasons.current == Season.Winter); // placing is done
			var tree = All<SweetTree>()[0];
			float growth = tree.growthProgress, size = tree.transform.localScale.y;
			int trees = flora.m_totalTrees, plants = flora.m_totalPlants;
			var seeded = new List<string>();
			// From the first winter to the next autumn, each frame where tree or plant totals rise
			// is logged with its season and cycle; only the summer of cycle 1 may seed.
			RunUntil(() => seasons.cycles == 1 && seasons.current == Season.Autumn, () => {
				if (flora.m_totalTrees > trees || flora.m_totalPlants > plants) seeded.Add(seasons.current + " " + seasons.cycles);
				trees = flora.m_totalTrees;
				plants = flora.m_totalPlants;
			});
			Assert.Equal(new[] { "Summer 1" }, seeded);
			Assert.True(tree.growthProgress > growth && tree.transform.localScale.y > size);

			// All but five trees are killed. Two seconds later only five remain and the total
			// agrees, and by the autumn of cycle 2 the survivors have reseeded to over 20.
			foreach (var t in All<SweetTree>().Skip(5)) t.Die();
			Game.Run(2);
			Assert.Equal(5, All<SweetTree>().Length);
			Assert.Equal(5, flora.m_totalTrees);
			RunUntil(() => seasons.cycles == 2 && seasons.current == Season.Autumn);
			Assert.True(flora.m_totalTrees > 20);

			foreach (var f in All<SweetFlora>()) f.Die();
			Game.Run(2);
			Assert.Empty(All<SweetFlora>());
			Assert.Equal(0, flora.m_totalTrees + flora.m_totalPlants);
		});
	}

	[Fact]
	public void FloraQualityMovesTheLimits() {
		Live(0.5f, () => {
			RunUntil(() => MountainMeshMangler.instance.generated);
			// Lowering quality after generation must bring the totals within the Low limits while
			// keeping some flora.
			Quality.flora = QualityLevel.Low;
			Game.Run(20);
			var flora = FloraManager.instance;
			Assert.InRange(flora.m_totalTrees, 1, flora.TreeMaxAllowedDesktop.Low);
			Assert.InRange(flora.m_totalPlants, 1, flora.PlantMaxAllowed.Low);
		});
	}
}
