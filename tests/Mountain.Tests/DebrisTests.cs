using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DebrisTests {
	static readonly float step = EngineHost.step;

	static SpaceDebris[] All() { return UnityEngine.Object.FindObjectsOfType<SpaceDebris>(); }

	static SpaceDebris RunUntil(Func<SpaceDebris, bool> found) {
		SpaceDebris debris = null;
		Play.Until(() => debris = All().FirstOrDefault(found), 60);
		return debris;
	}

	[Fact]
	public void DebrisImpactsKillsFloraUnderItIsUprootedSteeredReleasedBurnsOnTheForcefieldAndIsDestroyed() {
		Play.Game(dir => {
			Game.Run(15);
			SaveGame.MuchDebris = true;
			var debris = RunUntil(d => d.parentId == 0);
			Assert.Equal(MountainMeshMangler.instance.transform, debris.transform.parent);

			// The impact reaches the flora on the next frame: a tree under the debris dies, and its
			// cell (emptied here, as a rock may hold it) is marked taken.
			var trees = UnityEngine.Object.FindObjectsOfType<SweetTree>().Where(t => t.isAlive).ToArray();
			trees[0].transform.position = debris.transform.position;
			var rocks = (SweetRock[,])typeof(FloraManager).GetField("m_rocks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FloraManager.instance);
			Array.Clear(rocks, 0, rocks.Length);
			Game.Run(2 * step);
			Assert.False(trees[0].isAlive);
			Assert.All(trees.Skip(1).Where(t => !debris.bounds.Contains(t.position)), t => Assert.True(t.isAlive));
			Assert.Equal(FloraManager.instance.DummyRock, rocks[(int)debris.gridLocation.x, (int)debris.gridLocation.y]);

			// Held: it shakes 1.5 s, is lifted 300 units off the mountain in 0.5 s, follows the mouse
			// and, released, flies off.
			var hover = UnityEngine.Object.FindObjectOfType<SpaceDebrisHover>();
			var body = debris.collider.gameObject;
			var stuck = debris.transform.position;
			EngineHost.MouseDown(body);
			Game.Run(step);
			Assert.True(hover.isHovering);
			Game.Run(2.1f);
			Assert.Null(debris.transform.parent);
			Assert.Equal(-1, debris.parentId);
			Assert.InRange((debris.transform.position - stuck).magnitude, 299, 301);
			var lifted = debris.transform.position;
			EngineHost.MouseDelta(50, 0);
			Game.Run(step);
			Assert.True(Vector3.Dot(debris.transform.position - lifted, debris.transform.right) < -1);
			EngineHost.MouseUp(body);
			Game.Run(step);
			Assert.False(hover.isHovering);
			var released = debris.transform.position;
			Game.Run(0.5f);
			Assert.True((debris.transform.position - released).magnitude > 40);

			// With the forcefield up the next debris burns up on its shell (radius 500).
			GameObject.Find("Forcefield").GetComponent<Collider>().enabled = true;
			int last = All().Max(d => d.id);
			var next = RunUntil(d => d.id > last);
			SpaceDebris burnt = null;
			EventManager.instance.AddListener<SpaceDebrisDestroyed>(e => { if (e.debris == next) burnt = next; });
			Play.Until(() => burnt, 60);
			Assert.InRange(next.transform.position.magnitude, 480, 501);
			Assert.Equal(-1, next.parentId);

			var left = All();
			EventManager.instance.QueueEvent(new DestroySpaceDebris());
			Game.Run(3);
			Assert.All(left, d => Assert.True(d == null));
		});
	}

	[Fact]
	public void ExtinctionBlocksSavingUntilMountainSavedShowsTheSurvivedMessage() {
		Play.Game(dir => {
			string save = Path.Combine(dir, "sdfuguio.sav");
			Game.Run(1);
			EventManager.instance.QueueEvent(new ExtinctionBegan());
			Game.Run(40);
			EventManager.instance.QueueEvent(new RequestSave());
			Game.Run(5);
			Assert.True(SpaceDebrisManager.instance.extinctionInProgress);
			Assert.False(File.Exists(save));

			EventManager.instance.QueueEvent(new MountainSaved());
			Game.Run(2 * step);
			Assert.Equal("YOU SURVIVED ANNIHILATION", Game.message);
			Assert.False(SpaceDebrisManager.instance.extinctionInProgress);
			// The autosave comes 5 s later and writes 3 s after that.
			Game.Run(9);
			Assert.True(File.Exists(save));
		});
	}
}
