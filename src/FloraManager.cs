/*
 * Places, spreads and saves the rocks, trees and plants that sit on the mountain, using three
 * parallel grids of cells GridSize wide, each cell holding at most one rock, one tree and one
 * plant. Populate sizes the grids from the mountain bounds, then runs rock, tree and plant
 * placement coroutines one after another, each waiting on the shared m_bPlacing flag. Once the
 * mountain is generated, Update spreads living flora into neighbouring cells once per summer
 * cycle, removes dead flora and reseeds when counts fall below ten. Rocks and grid sizes go to a
 * static save file, and trees and plants to a dynamic one; Load reads both as concurrent
 * coroutines. Debris impacts kill flora inside the debris bounds and block the nearest cell with
 * DummyRock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

#region FloraManager

[DoNotSerializePublic]
public class FloraManager : MonoBehaviour {

	/// <summary>
	/// Saturation noise must exceed this for a tree to be placed, both in initial placement and
	/// when a tree spreads to a neighbour.
	/// </summary>
	private const float kTreeSaturationThreshold = 0.7f;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened instance.
	/// </summary>
	public static FloraManager instance { get; private set; }

	/// <summary>
	/// Stays true until both coroutines started by Load have finished, because each clears only its
	/// own flag.
	/// </summary>
	public bool IsLoading {
		get {
			return m_bStaticLoading || m_bDynamicLoading;
		}
	}

	private MountainMeshMangler Mountain { get { return MountainMeshMangler.instance; }}

	/// <summary>
	/// World-space side of one cell. DoPopulate divides the mountain bounds by it, so a 300-unit
	/// wide mountain gives 20 columns.
	/// </summary>
	public float GridSize = 15.0f;
	/// <summary>
	/// Placeholder put in m_rocks cells that hold debris, so placement and spreading treat those
	/// cells as blocked. SerializeStatic skips it.
	/// </summary>
	public SweetRock DummyRock;

	/// <summary>
	/// Prefab names under Resources/Rocks, picked at random for the extra rocks placed every fourth
	/// interior cell in PlaceRocks.
	/// </summary>
	public string[] SubRocks;
	/// <summary>
	/// Shuffled by PlaceRocks, which instantiates only the first two entries, so it needs at least
	/// two.
	/// </summary>
	public string[] FloatRocks;
	public RockType[] RockTypes;

	public TreeType[] TreeTypes;
	public FloraSettings TreeMaxAllowedMobile;
	/// <summary>
	/// The Low, Medium and High tiers of this and PlantMaxAllowed become m_maxTrees and m_maxPlants
	/// through the quality listener in Start.
	/// </summary>
	public FloraSettings TreeMaxAllowedDesktop;

	public PlantType[] PlantTypes;
	public FloraSettings PlantMaxAllowed;

	/// <summary>
	/// When false, Update does not spread plants and DoPopulate does not place them.
	/// </summary>
	private bool m_bPlacePlants = true;

	private Transform m_transform;
	/// <summary>
	/// Both sizes are written to the static save so that LoadStatic can restore them before
	/// EnsureGrids allocates the grids.
	/// </summary>
	[SerializeThis] private int m_gridSizeX;
	[SerializeThis] private int m_gridSizeZ;
	/// <summary>
	/// Indexed [x, z]. EnsureGrids allocates all three together.
	/// </summary>
	private SweetRock[,]  m_rocks;
	private SweetTree[,]  m_trees;
	private SweetPlant[,] m_plants;

	/// <summary>
	/// Caps on the totals, checked before spreading; PlaceTrees fills only up to 70% of m_maxTrees.
	/// </summary>
	private int m_maxTrees;
	/// <summary>
	/// Incremented by AddFlora, PlaceTree and PlacePlant, and decremented when Update destroys dead
	/// flora.
	/// </summary>
	public int m_totalTrees;
	private int m_maxPlants;
	public int m_totalPlants;
	public int m_totalRocks;

	/// <summary>
	/// Half the world extent covered by the heightmap. SampleHeightmap uses it to map world x and z
	/// to texture coordinates.
	/// </summary>
	[SerializeThis] private float m_heightmapHalfDim;
	/// <summary>
	/// Seasons cycle in which spreading last ran. Update compares it with the current cycle so that
	/// seeding runs once per cycle.
	/// </summary>
	[SerializeThis] private int m_lastSeedCycle;

	private bool m_bStaticLoading;
	private bool m_bDynamicLoading;
	/// <summary>
	/// Set by each placement coroutine for its whole run. DoPopulate polls it to run rocks, trees
	/// and plants in order.
	/// </summary>
	private bool m_bPlacing;

	/// <summary>
	/// Orders types by ascending ChanceToSee. PlacePlants relies on this when it takes the first
	/// type whose ChanceToSee exceeds a random value: with 0.2, 0.5 and 0.9, a roll of 0.35 picks
	/// the 0.5 type and 0.95 picks none.
	/// </summary>
	private int plantTypeComparison(PlantType pt1, PlantType pt2) {
		if (pt1.ChanceToSee < pt2.ChanceToSee) {
			return -1;
		} else if (pt1.ChanceToSee > pt2.ChanceToSee) {
			return 1;
		}
		return 0;
	}

	private void Awake() {
		instance = this;
	}

	private void OnDestroy() {
		instance = null;
	}

	private void Start()
	{
		m_transform = this.transform;

		// Must happen before any PlacePlants run, because its selection loop depends on this
		// order.
		Array.Sort<PlantType>(PlantTypes, this.plantTypeComparison);

		// Medium desktop tiers apply until a flora quality event arrives.
		m_maxTrees = TreeMaxAllowedDesktop.Medium;
		m_maxPlants = PlantMaxAllowed.Medium;
		// Only the caps change. Flora already placed above a lowered cap is left in place, and
		// only further spreading stops.
		EventManager.instance.AddListener<QualitySettingChanged>(delegate(QualitySettingChanged evt) {
			if (evt.setting == QualitySetting.Flora) {
				switch(Quality.flora) {
				case QualityLevel.Low:
					m_maxTrees = TreeMaxAllowedDesktop.Low;
					m_maxPlants = PlantMaxAllowed.Low;
					break;
				case QualityLevel.Medium:
					m_maxTrees = TreeMaxAllowedDesktop.Medium;
					m_maxPlants = PlantMaxAllowed.Medium;
					break;
				case QualityLevel.High:
					m_maxTrees = TreeMaxAllowedDesktop.High;
					m_maxPlants = PlantMaxAllowed.High;
					break;
				}
			}
		});

		// Only debris with parentId 0 affects the grids, both on impact and on removal.
		EventManager.instance.AddListener<SpaceDebrisImpact>(delegate(SpaceDebrisImpact evt) {
			if (evt.debris.parentId == 0) {
				this.ImpactOccurred(evt.debris);
			}
		});

		EventManager.instance.AddListener<SpaceDebrisDestroyed>(delegate(SpaceDebrisDestroyed evt) {
			if (evt.debris.parentId == 0) {
				this.RemoveDebris(evt.debris);
			}
		});

		// During a load, LoadStatic restores m_heightmapHalfDim from the save file, so it is not
		// read from the heightmap camera.
		if (SaveGame.IsLoading) {
			return;
		}

		m_heightmapHalfDim = Mountain.HeightmapCamera.camera.orthographicSize;
	}

	/// <summary>
	/// Allocation is keyed on m_trees being null and uses the current sizes. Sizes must therefore
	/// be set first: a call made while they are zero leaves empty grids that are never rebuilt.
	/// </summary>
	private void EnsureGrids() {
		if (m_trees == null) {
			print("Building flora grids with dimensions " + m_gridSizeX + "x" + m_gridSizeZ);
			m_trees = new SweetTree[m_gridSizeX, m_gridSizeZ];
			m_plants = new SweetPlant[m_gridSizeX, m_gridSizeZ];
			m_rocks = new SweetRock[m_gridSizeX, m_gridSizeZ];
		}
	}

	#region Serialization

	const string staticSaveFile = "dhfugqoeofig.sav";
	const uint staticSaveVersion = 1;

	const string dynamicSaveFile = "fhwerpposdfu.sav";
	const uint dynamicSaveVersion = 1;

	/// <summary>
	/// Writes only the trees, plants and seed cycle. DoPopulate writes the static rock file once
	/// after placement.
	/// </summary>
	public void Save() {
		SaveGame.WriteToFile(dynamicSaveFile, this.SerializeDynamic);
	}

	public void SaveStatic() {
		SaveGame.WriteToFile(staticSaveFile, this.SerializeStatic);
	}

	/// <summary>
	/// The two readers use separate files and interleave as coroutines. IsLoading stays true until
	/// both finish.
	/// </summary>
	public void Load() {
		this.StartCoroutine(LoadStatic());
		this.StartCoroutine(LoadDynamic());
	}

	/// <summary>
	/// Layout: version, grid X, grid Z, heightmap half size, rock count, then the prefab name and
	/// payload of each rock. LoadStatic reads fields in exactly this order.
	/// </summary>
	void SerializeStatic(BinaryWriter writer) {
		writer.Write(staticSaveVersion);
		writer.Write(m_gridSizeX);
		writer.Write(m_gridSizeZ);
		writer.Write(m_heightmapHalfDim);

		var rocks = this.GetComponentsInChildren<SweetRock>();

		// The count is one less than the SweetRock children found, matching the single DummyRock
		// the loop skips. The reader trusts this number to know how many records follow.
		writer.Write(rocks.Length - 1);

		foreach(var rock in rocks) {
			if (rock == DummyRock) {
				continue;
			}

			// Unity appends "(Clone)" to instantiated objects. Stripping it leaves the name that
			// LoadStatic loads from Resources/Rocks.
			var name = rock.name.Replace("(Clone)", string.Empty);

			writer.Write(name);
			rock.Serialize(writer);
		}
	}

	/// <summary>
	/// A null reader means no file exists, and nothing is loaded. Each rock is followed by a 0.05 s
	/// wait, so 200 rocks take at least ten seconds.
	/// </summary>
	IEnumerator LoadStatic() {
		m_bStaticLoading = true;
		using (var reader = SaveGame.GetFileReader(staticSaveFile)) {
			if (reader != null) {
				// Read to keep the stream aligned with what SerializeStatic wrote; no branch
				// depends on it.
				var saveVersion = reader.ReadUInt32();

				m_gridSizeX = reader.ReadInt32();
				m_gridSizeZ = reader.ReadInt32();
				m_heightmapHalfDim = reader.ReadSingle();

				var rockCount = reader.ReadInt32();
				for(var i = 0; i < rockCount; ++i) {
					var prefabName = reader.ReadString();
					var prefab = Resources.Load<SweetRock>("Rocks/" + prefabName);
					if (prefab) {
						var rock = GameObject.Instantiate(prefab) as SweetRock;
						rock.Deserialize(reader);
					} else {
						// Its payload can't be skipped unread, so the rocks after it can't be read.
						Debug.LogError("Unable to load " + prefabName + " from Resources!");
						break;
					}

					yield return new WaitForSeconds(0.05f);
				}
			}
		}
		// Cleared whether or not a file existed, so IsLoading can fall back to false.
		m_bStaticLoading = false;
	}

	/// <summary>
	/// Layout: version, last seed cycle, flora count, then name and payload of each tree and plant.
	/// Cells are visited x-major, with a cell's tree before its plant. The grids must already be
	/// allocated.
	/// </summary>
	void SerializeDynamic(BinaryWriter writer) {
		writer.Write(dynamicSaveVersion);

		writer.Write(m_lastSeedCycle);

		var floras = new List<SweetFlora>();

		for(var x = 0; x < m_gridSizeX; ++x) {
			for(var z = 0; z < m_gridSizeZ; ++z) {
				if (m_trees[x, z] != null) {
					floras.Add(m_trees[x, z]);
				}

				if (m_plants[x, z] != null) {
					floras.Add(m_plants[x, z]);
				}
			}
		}

		writer.Write(floras.Count);

		foreach(var flora in floras) {
			var name = flora.name.Replace("(Clone)", string.Empty);
			writer.Write(name);
			flora.Serialize(writer);
		}
	}

	IEnumerator LoadDynamic() {
		m_bDynamicLoading = true;
		using (var reader = SaveGame.GetFileReader(dynamicSaveFile)) {
			if (reader != null) {
				var saveVersion = reader.ReadUInt32();

				m_lastSeedCycle = reader.ReadInt32();

				var floraCount = reader.ReadInt32();
				for(var i = 0; i < floraCount; ++i) {
					var fabName = reader.ReadString();

					// The name prefix picks the Resources folder, so tree prefab names must start
					// with "Tree" and plant prefab names with "Plant".
					if (fabName.StartsWith("Tree")) {
						var prefab = Resources.Load<SweetTree>("Trees/" + fabName);
						if (prefab != null) {
							var tree = GameObject.Instantiate(prefab) as SweetTree;
							tree.Deserialize(reader);
						} else {
							Debug.LogError("Failed to load " + fabName + " from Resources!");
							break;
						}
					} else if (fabName.StartsWith("Plant")) {
						var prefab = Resources.Load<SweetPlant>("Plants/" + fabName);
						if (prefab != null) {
							var plant = GameObject.Instantiate(prefab) as SweetPlant;
							plant.Deserialize(reader);
						} else {
							Debug.LogError("Failed to load " + fabName + " from Resources!");
							break;
						}
					} else {
						// The payload can't be skipped unread, so the flora after it can't be read.
						break;
					}

					yield return new WaitForSeconds(0.05f);
				}
			}
		}
		m_bDynamicLoading = false;
	}

	/// <summary>
	/// Only direct children are checked. Each whose name starts with "RockFloat" gets a new
	/// SweetRock component.
	/// </summary>
	void OnDeserialized() {
		foreach(Transform o in this.transform) {
			if (o.name.StartsWith("RockFloat")) {
				o.gameObject.AddComponent<SweetRock>();
			}
		}
	}

	#endregion

	#region Flora

	/// <summary>
	/// gridLocation.x selects the column and gridLocation.y the z row, both truncated to int. An
	/// earlier occupant of the cell is overwritten without being destroyed, and the count still
	/// rises. Out-of-range flora is logged but still reparented.
	/// </summary>
	public void AddFlora(SweetFlora flora) {
		EnsureGrids();

		var gridx = (int)flora.gridLocation.x;
		var gridz = (int)flora.gridLocation.y;
		if (gridx >= 0 && gridx < m_gridSizeX && gridz >= 0 && gridz < m_gridSizeZ) {
			if (flora is SweetTree) {
				m_trees[gridx, gridz] = (flora as SweetTree);
				m_totalTrees++;
			} else if (flora is SweetPlant) {
				m_plants[gridx, gridz] = (flora as SweetPlant);
				m_totalPlants++;
			}
		} else {
			Debug.LogError("Flora " + flora.name + " tried to add with out of bounds grid location " + flora.gridLocation);
		}

		flora.transform.parent = m_transform;
	}

	/// <summary>
	/// Only rocks flagged onTopOfMountain enter the grid and count. Every rock is reparented under
	/// this object.
	/// </summary>
	public void AddRock(SweetRock rock) {
		if (rock.onTopOfMountain) {
			EnsureGrids();

			var gridx = (int)rock.gridLocation.x;
			var gridz = (int)rock.gridLocation.y;
			if (gridx >= 0 && gridx < m_gridSizeX && gridz >= 0 && gridz < m_gridSizeZ) {
				m_rocks[gridx, gridz] = rock;
				m_totalRocks++;
			} else {
				Debug.LogError("Tried to add rock " + rock.name + " at out of bounds grid location " + rock.gridLocation);
			}
		}

		rock.transform.parent = m_transform;
	}

	/// <summary>
	/// Fills the cell with DummyRock only when it is empty, so a real rock already there is kept.
	/// </summary>
	public void AddDebris(SpaceDebris debris) {
		EnsureGrids();

		var gridx = (int)debris.gridLocation.x;
		var gridz = (int)debris.gridLocation.y;
		if (gridx >= 0 && gridx < m_gridSizeX && gridz >= 0 && gridz < m_gridSizeZ) {
			if (m_rocks[gridx, gridz] == null) {
				m_rocks[gridx, gridz] = DummyRock;
			}
		} else {
			Debug.LogError("Tried to add debris " + debris.name + " at out of bounds grid location " + debris.gridLocation);
		}
		
		debris.transform.parent = m_transform;
	}

	/// <summary>
	/// Clears the cell only when it holds DummyRock, so a real rock in the same cell survives the
	/// debris leaving.
	/// </summary>
	public void RemoveDebris(SpaceDebris debris) {
		EnsureGrids();

		var gridx = (int)debris.gridLocation.x;
		var gridz = (int)debris.gridLocation.y;
		if (gridx >= 0 && gridx < m_gridSizeX && gridz >= 0 && gridz < m_gridSizeZ) {
			if (m_rocks[gridx, gridz] == DummyRock) {
				m_rocks[gridx, gridz] = null;
			}
		} else {
			Debug.LogError("Tried to remove debris " + debris.name + " from out of bounds grid location " + debris.gridLocation);
		}
	}

	#endregion

	#region Propagation

	/// <summary>
	/// Does nothing until the mountain is generated and no save is loading, because the grids and
	/// counts may not be ready before then.
	/// </summary>
	void Update() {
		if (!Mountain.generated || SaveGame.IsLoading) {
			return;
		}

		// Example: in summer with cycles at 3 and m_lastSeedCycle at 2, one frame seeds and then
		// sets m_lastSeedCycle to 3. Later frames in that cycle skip seeding.
		var canSeed = (Seasons.instance.current == Season.Summer) && (m_lastSeedCycle < Seasons.instance.cycles);
		var counter = 0;

		for(var x = 0; x < m_gridSizeX; ++x) {
			for(var z = 0; z < m_gridSizeZ; ++z) {

				var tree = m_trees[x, z];
				if (tree != null) {
					// A tree at least half grown tries +x, -x, +z and then -z, stopping at the
					// first success, so each parent adds at most one tree per cycle. The cap is
					// rechecked for every parent.
					if (tree.isAlive && canSeed && (m_totalTrees < m_maxTrees) && tree.growthProgress >= 0.5f) {
						var newTree = this.TryPlaceTree(x + 1, z, tree);
						if (newTree == null) {
							newTree = this.TryPlaceTree(x - 1, z, tree);
						}
						if (newTree == null) {
							newTree = this.TryPlaceTree(x, z + 1, tree);
						}
						if (newTree == null) {
							newTree = this.TryPlaceTree(x, z - 1, tree);
						}

						if (newTree != null) {
							counter++;
						}
					} else if (tree.isDead) {
						GameObject.Destroy(tree.gameObject);
						m_trees[x, z] = null;
						m_totalTrees--;
					}
				}

				if (m_bPlacePlants ) {
					var plant = m_plants[x, z];
					if (plant != null) {
						if (plant.isAlive) {
							// Plants spread from 40% growth, using the same neighbour order as
							// trees.
							if (canSeed && (m_totalPlants < m_maxPlants) && plant.growthProgress >= 0.4f) {
								var newPlant = this.TryPlacePlant(x + 1, z, plant);
								if (newPlant == null) {
									newPlant = this.TryPlacePlant(x - 1, z, plant);
								}
								if (newPlant == null) {
									newPlant = this.TryPlacePlant(x, z + 1, plant);
								}
								if (newPlant == null) {
									newPlant = this.TryPlacePlant(x, z - 1, plant);
								}
							}
						} else if (plant.isDead) {
							GameObject.Destroy(plant.gameObject);
							m_plants[x, z] = null;
							m_totalPlants--;
						}
					}
				}
			}
		}

		// The counts checked here already include this frame's new flora and removals. Reseeding
		// starts trees and plants with a start age between -0.1 and 0.
		if (canSeed) {
			print("Planted " + counter + " for cycle " + Seasons.instance.cycles + ". Total trees now " + m_totalTrees + ".");
			if (m_totalTrees < 10) {
				print("Total Trees fell to " + m_totalTrees + " so we are reseeding!");
				this.StartCoroutine(this.PlaceTrees(-0.1f, 0, true));
			}
			if (m_bPlacePlants && m_totalPlants < 10) {
				print("Total Plants fell to " + m_totalPlants + " so we are reseeding!");
				this.StartCoroutine(this.PlacePlants(-0.1f, 0, true));
			}
			m_lastSeedCycle = Seasons.instance.cycles;
		}
	}

	SweetTree TryPlaceTree(int gx, int gz, SweetTree parent) {
		SweetTree tree = null;

		// Callers step at most one cell out of range, so checking for -1 or the grid size is
		// enough.
		if (gx < 0 || gx == m_gridSizeX
		    || gz < 0 || gz == m_gridSizeZ) {
			return tree;
		}

		// Unity's object test counts a destroyed rock as an empty cell.
		if (m_rocks[gx, gz]) {
			return tree;
		}

		if (m_trees[gx, gz]) {
			return tree;
		}

		// Jitter is a quarter cell: with GridSize 15, the sample point falls within 3.75 units of
		// the cell corner on each axis.
		var half = (GridSize / 4.0f);
		// Cell (gx, gz) maps to the world point min + index × GridSize, which is the cell's lower
		// corner rather than its centre.
		var x = Mountain.bounds.min.x + gx * GridSize;
		var z = Mountain.bounds.min.z + gz * GridSize;

		var tx = x - half + (half * 2.0f) * UnityEngine.Random.value;
		var tz = z - half + (half * 2.0f) * UnityEngine.Random.value;
		float height, slope;
		this.SampleHeightmap(tx, tz, out height, out slope);
		var satnoise = Mountain.getSatNoise(new Vector3(tx, height, tz));
		var result = "TryPlaceTree at (" + gx + ", " + gz + "):" +
			"\nHeight: " + height + ", Slope: " + slope + ", Saturation: " + satnoise;
		// Trees only grow where saturation is above kTreeSaturationThreshold.
		if (satnoise > kTreeSaturationThreshold) {
			// The child takes the TreeType whose Breed matches the parent's. Its own slope and
			// height limits decide whether it can grow here.
			var breed = parent.Breed;
			var t = Array.Find<TreeType>(TreeTypes, delegate(TreeType obj) {
				return obj.Breed == breed;
			});
			result += " => TreeType " + t.Breed + " with MaxSlope: " + t.MaxSlope + ", MinHeight: " + t.TreeLineMinHeight + " MaxHeight: " + t.TreeLineMaxHeight;

			if (slope <= t.MaxSlope
			    && height >= t.TreeLineMinHeight && height <= t.TreeLineMaxHeight) {

				tree = PlaceTree(tx, tz, height, t, UnityEngine.Random.Range(-0.1f, 0));
			} else {
				result += " => bad loc";
			}
		} else {
			result += " => below saturation thresh";
		}

		if (tree) {
			// The child inherits 80% from its parent: a prefab lifeSpan of 10 and a parent
			// lifeSpan of 20 give 0.2×10 + 0.8×20 = 18.
			tree.lifeSpan = tree.lifeSpan * 0.2f + parent.lifeSpan * 0.8f;
			tree.valueVariation = tree.valueVariation * 0.2f + parent.valueVariation * 0.8f;
			tree.gridLocation = new Vector2(gx, gz);

			result += " => planted ";
			// PlaceTree has already counted the tree in m_totalTrees; here it is only stored in
			// the grid.
			m_trees[gx, gz] = tree;
		} else {
			result += " => planting failed!";
		}

		return tree;
	}

	/// <summary>
	/// Samples the exact cell corner without jitter. PlacePlant then offsets the actual position by
	/// 5 units.
	/// </summary>
	SweetPlant TryPlacePlant(int gx, int gz, SweetPlant parent) {
		SweetPlant plant = null;

		if (gx < 0 || gx == m_gridSizeX
		    || gz < 0 || gz == m_gridSizeZ) {
			return plant;
		}

		if (m_rocks[gx, gz]) {
			return plant;
		}

		if (m_plants[gx, gz]) {
			return plant;
		}

		var cx = Mountain.bounds.min.x + gx * GridSize;
		var cz = Mountain.bounds.min.z + gz * GridSize;
		float height, slope;
		this.SampleHeightmap(cx, cz, out height, out slope);


		var satnoise = Mountain.getSatNoise(new Vector3(cx, height, cz));
		// easep below 0.3 means saturation above 0.7.
		var easep = 1.0f - satnoise;
		if (easep < 0.3f) {
			var parentBreed = parent.Breed;
			var p = Array.Find<PlantType>(PlantTypes, delegate(PlantType obj) {
				return obj.Breed == parentBreed;
			});
			if (slope <= p.MaxSlope &&
			    height >= p.PlantLineMinHeight && height <= p.PlantLineMaxHeight) {

				plant = PlacePlant(cx, cz, height, p, UnityEngine.Random.Range(-0.1f, 0));
			}
		}

		if (plant) {
			plant.lifeSpan = plant.lifeSpan * 0.2f + parent.lifeSpan * 0.8f;
			plant.hueVariation = plant.hueVariation * 0.2f + parent.hueVariation * 0.8f;
			plant.gridLocation = new Vector2(gx, gz);

			m_plants[gx, gz] = plant;
		}

		return plant;
	}

	#endregion

	#region Impact

	/// <summary>
	/// Visits every cell, killing any tree or plant whose position lies inside the debris bounds.
	/// It also finds the cell corner nearest the impact in x and z, records it on the debris and
	/// blocks that cell with DummyRock unless a rock is already there.
	/// </summary>
	public void ImpactOccurred(SpaceDebris impacter) {
		var p = impacter.transform.position;
		var bounds = impacter.bounds;
		var x = Mountain.bounds.min.x;
		var z = Mountain.bounds.min.z;

		var closestGridDist = 1000000.0f;
		var closestGridLocation = Vector2.zero;
		for(var sx = 0; sx < m_gridSizeX; ++sx) {
			// z restarts at the mountain's minimum for each column while x advances after it, so
			// (x, z) always matches the corner of cell (sx, sz).
			z = Mountain.bounds.min.z;
			for(var sz = 0; sz < m_gridSizeZ; ++sz) {

				var tree = m_trees[sx, sz];
				var plant = m_plants[sx, sz];

				if (tree && bounds.Contains(tree.position)) {
					tree.Die();
				}

				if (plant && bounds.Contains(plant.position)) {
					plant.Die();
				}

				// Squared distance is enough because it is used only for comparison.
				var dist = (x - p.x) * (x - p.x) + (z - p.z) * (z - p.z);
				if (dist < closestGridDist) {
					closestGridDist = dist;
					closestGridLocation.x = sx;
					closestGridLocation.y = sz;
				}

				z += GridSize;
			}
			x += GridSize;
		}

		impacter.gridLocation = closestGridLocation;

		var gridx = (int)closestGridLocation.x;
		var gridz = (int)closestGridLocation.y;

		if (m_rocks[gridx, gridz] == null) {
			m_rocks[gridx, gridz] = DummyRock;
		}
	}

	/// <summary>
	/// Skips the border so the four neighbour lookups stay in range. A tree is returned when at
	/// least three of its four orthogonal neighbours hold trees.
	/// </summary>
	public List<SweetTree> GetInternalTrees() {
		var trees = new List<SweetTree>();

		for(var gx = 1; gx < m_gridSizeX - 1; ++gx) {
			for (var gz = 1; gz < m_gridSizeZ - 1; ++gz) {
				var tree = m_trees[gx, gz];
				if (tree != null) {
					var overlapCount = 0;
					if (m_trees[gx - 1, gz] != null) {
						overlapCount++;
					}
					if (m_trees[gx + 1, gz] != null) {
						overlapCount++;
					}
					if (m_trees[gx, gz - 1] != null) {
						overlapCount++;
					}
					if (m_trees[gx, gz + 1] != null) {
						overlapCount++;
					}

					if (overlapCount >= 3) {
						trees.Add(m_trees[gx, gz]);
					}
				}
			}
		}

		return trees;
	}

	#endregion

	/// <summary>
	/// Maps world x and z from the range -m_heightmapHalfDim..m_heightmapHalfDim onto 0..1 texture
	/// coordinates. Height is the bilinear pixel's grayscale, and slope is one minus its alpha, so
	/// fully opaque pixels read as flat.
	/// </summary>
	private void SampleHeightmap(float x, float z, out float height, out float slope) {
		var wx = CoolStuff.Map(x, -m_heightmapHalfDim, m_heightmapHalfDim, 0.0f, 1.0f);
		var wz = CoolStuff.Map(z, -m_heightmapHalfDim, m_heightmapHalfDim, 0.0f, 1.0f);

		var p = Mountain.heightmap.GetPixelBilinear(wx, wz);
		slope = 1.0f - p.a;
		height = p.grayscale;
	}

	private bool MountainPosition(float px, float pz, float height, Vector3 direction, out Vector3 position) {
		// The ray starts 50 units above the scaled height in mountain space and is cast up to 500
		// units against the mountain collider. PlaceRocks passes -1 with Vector3.up so that the
		// ray starts below the surface.
		var y = Mountain.bounds.max.y * height + 50.0f;
		var start = new Vector3(px, y, pz);

		start = Mountain.transform.TransformPoint(start);
		var r = new Ray(start, direction);

		RaycastHit h;
		if (Mountain.collider.Raycast(r, out h, 500.0f)) {
			position = h.point;
			return true;
		}

		// On a miss the position is zero and callers skip placement.
		position = Vector3.zero;
		return false;
	}

	#region Populate

	public void Populate(bool animated) {
		this.StartCoroutine(DoPopulate(animated));
	}

	/// <summary>
	/// Sizes are truncated: 310 / 15 = 20.67 gives 20 columns. StartCoroutine runs each placer up
	/// to its first yield, which sets m_bPlacing, so the wait loop that follows sees the flag
	/// already set.
	/// </summary>
	IEnumerator DoPopulate(bool animated) {
		m_gridSizeX = (int)(Mountain.bounds.size.x / GridSize);
		m_gridSizeZ = (int)(Mountain.bounds.size.z / GridSize);

		this.EnsureGrids();

		this.StartCoroutine(this.PlaceRocks(animated));
		while(m_bPlacing) {
			yield return null;
		}

		this.StartCoroutine(this.PlaceTrees(0.0f, 0.3f, animated));
		while(m_bPlacing) {
			yield return null;
		}

		if (m_bPlacePlants) {
			this.StartCoroutine(this.PlacePlants(0.0f, 0.3f, animated));
		}
		while(m_bPlacing) {
			yield return null;
		}

		if (!SaveGame.UseLegacySave) {
			SaveStatic();
		}
	}

	/// <summary>
	/// Only interior cells are used, so the gx±1 and gz±1 lookups below stay in range. Rock
	/// positions jitter by half a cell around the corner, and only low-saturation points under 0.2
	/// are tried.
	/// </summary>
	IEnumerator PlaceRocks(bool animated) {
		m_bPlacing = true;

		var half = GridSize / 2.0f;
		float x = Mountain.bounds.min.x + GridSize;
		float z = Mountain.bounds.min.z;
		for(var gx = 1; gx < m_gridSizeX - 1; ++gx) {
			z = Mountain.bounds.min.z + GridSize;
			for(var gz = 1; gz < m_gridSizeZ - 1; ++gz) {

				var tx = x - half + (half * 2.0f) * UnityEngine.Random.value;
				var tz = z - half + (half * 2.0f) * UnityEngine.Random.value;
				float height, slope;
				this.SampleHeightmap(tx, tz, out height, out slope);

				var satnoise = Mountain.getSatNoise(new Vector3(tx, height, tz));
				var result = "PlaceRocks at (" + gx + ", " + gz + "):" +
					"\nHeight: " + height + ", Slope: " + slope + ", Saturation: " + satnoise;
				if (satnoise < 0.2f) {
					var rock = CoolStuff.Any(RockTypes);
					Vector3 pos;
					if (slope <= rock.MaxSlope
					    && height >= rock.RockLineMinHeight && height <= rock.RockLineMaxHeight
					    && this.MountainPosition(tx, tz, height, Vector3.down, out pos)) {

						var gname = "Rocks/" + CoolStuff.Any(rock.Prefabs);
						var prefab = Resources.Load<SweetRock>(gname);
						if (prefab) {
							var rot = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up);
							var newRock = GameObject.Instantiate(prefab, pos, rot) as SweetRock;
							newRock.transform.parent = m_transform;
							
							// Scale the new rock down from an adjacent rock, if there is one.
							var mod = Vector3.one;
							if (m_rocks[gx - 1, gz]) {
								mod = m_rocks[gx - 1, gz].scale * 0.7f;
							} else if (m_rocks[gx+1, gz]) {
								mod = m_rocks[gx+1, gz].scale * 0.7f;
							} else if (m_rocks[gx, gz - 1]) {
								mod = m_rocks[gx, gz - 1].scale * 0.7f;
							} else if (m_rocks[gx, gz + 1]) {
								mod = m_rocks[gx, gz + 1].scale * 0.7f;
							}
							// Starting from Vector3.one, seven successive 0.7 steps leave
							// components of about 0.082 and a magnitude of about 0.14. Multiplying
							// by four raises them to about 0.33, so chains of neighbouring rocks
							// do not keep shrinking.
							if (mod.magnitude < 0.2f) {
								mod *= 4.0f;
							}
							newRock.scale = mod;

							// Move rocks up out of ground.
							var surfacePoint = new Vector3(pos.x, 0.0f, pos.z);
							var topPoint = new Vector3(0.0f, pos.y, 0.0f);
							// The push direction blends, by slope, between the point below at y =
							// 0 and the point on the vertical axis at the rock's height. Its
							// length is four times the rock's x scale.
							var dir = CoolStuff.Lerp(surfacePoint, topPoint, slope) - pos;
							dir.Normalize();
							dir *= 4.0f * mod.x;
							newRock.transform.position = newRock.transform.position + dir;

							newRock.gridLocation = new Vector2(gx, gz);
							m_rocks[gx, gz] = newRock;
							m_totalRocks++;

							result += " => placed";
						} else {
							Debug.LogError("Unabled to load " + gname + " during rock placement!");
						}

						if (animated) {
							yield return null;
						}
					}
				}

				// Cells whose indices are both multiples of four may get an extra rock cast up
				// from below and raised 10 units. These rocks are neither entered in m_rocks nor
				// counted.
				if (gx % 4 == 0 && gz % 4 == 0) {
					tx = x - half + (half * 2.0f) * UnityEngine.Random.value;
					tz = z - half + (half * 2.0f) * UnityEngine.Random.value;
					Vector3 pos;
					if (height > 0.2f && satnoise > 0.7f && this.MountainPosition(tx, tz, -1.0f, Vector3.up, out pos)) {
						pos.y += 10.0f;
						var rot = UnityEngine.Random.rotation;

						var name = "Rocks/" + CoolStuff.Any(this.SubRocks);
						var prefab = Resources.Load<SweetRock>(name);
						if (prefab) {
							var newRock = GameObject.Instantiate(prefab, pos, rot) as SweetRock;
							newRock.transform.parent = m_transform;
							newRock.scale = Vector3.one;
						}
					}
				}

				z += GridSize;
			}

			x += GridSize;
		}

		// Shuffling before taking the first two entries picks two of the floating rock sets at
		// random.
		CoolStuff.Shuffle(FloatRocks);
		var floatPath = "Rocks/" + FloatRocks[0];
		var pre = Resources.Load<Transform>(floatPath);
		if (pre) {
			var floaters = GameObject.Instantiate(pre) as Transform;
			floaters.parent = m_transform;
		} else {
			Debug.LogError("Unable to load " + floatPath + " from Resources!");
		}

		floatPath = "Rocks/" + FloatRocks[1];
		pre = Resources.Load<Transform>(floatPath);
		if (pre) {
			var floaters = GameObject.Instantiate(pre) as Transform;
			floaters.parent = m_transform;
		} else {
			Debug.LogError("Unable to load " + floatPath + " from Resources!");
		}

		m_bPlacing = false;
	}

	/// <summary>
	/// Returns null when the downward ray misses or the prefab fails to load. Otherwise the tree is
	/// counted here, before the caller puts it in the grid.
	/// </summary>
	SweetTree PlaceTree(float tx, float tz, float height, TreeType tree, float startAge) {
		SweetTree newTree = null;

		Vector3 pos;
		if (this.MountainPosition(tx, tz, height, -Vector3.up, out pos)) {
			var gname = "Trees/" + CoolStuff.Any(tree.Prefabs);
			var prefab = Resources.Load<SweetTree>(gname);
			if (prefab) {
				var rot = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up);
				newTree = GameObject.Instantiate(prefab, pos, rot) as SweetTree;
				newTree.transform.parent = m_transform;

				newTree.StartingAge = startAge;
				newTree.valueVariation = Mountain.getValVariation(pos);

				m_totalTrees++;
			} else {
				Debug.LogError("Unabled to load " + gname + " from Resources!");
			}
		}

		return newTree;
	}

	/// <summary>
	/// Stops at 70% of m_maxTrees, for example 350 when the cap is 500, leaving room for spreading.
	/// Cells already holding a rock or tree are skipped and counted.
	/// </summary>
	IEnumerator PlaceTrees(float startAgeMin, float startAgeMax, bool animated) {
		m_bPlacing = true;

		var bounds = Mountain.bounds;
		var half = (GridSize / 4.0f);
		float x = bounds.min.x;
		float z = bounds.min.z;

		var maxTrees = (int)(m_maxTrees * 0.7f);

		int totalSkipped = 0;
		for(var gx = 0; gx < m_gridSizeX && m_totalTrees < maxTrees; ++gx) {
			z = bounds.min.z;
			for(var gz = 0; gz < m_gridSizeZ && m_totalTrees < maxTrees; ++gz) {

				if (m_rocks[gx, gz] || m_trees[gx, gz]) {
					totalSkipped++;
				} else {

					var tx = x - half + (half * 2.0f) * UnityEngine.Random.value;
					var tz = z - half + (half * 2.0f) * UnityEngine.Random.value;
					float height, slope;
					this.SampleHeightmap(tx, tz, out height, out slope);

					var satnoise = Mountain.getSatNoise(new Vector3(tx, height, tz));
					var result = "PlaceTrees at (" + gx + ", " + gz + "):" +
						"\nHeight: " + height + ", Slope: " + slope + ", Saturation: " + satnoise;
					if (satnoise > kTreeSaturationThreshold) {
						var tree = CoolStuff.Any(TreeTypes);
						result += " => TreeType " + tree.Breed + " with MaxSlope: " + tree.MaxSlope + ", MinHeight: " + tree.TreeLineMinHeight + " MaxHeight: " + tree.TreeLineMaxHeight;
						if (slope <= tree.MaxSlope
						    && height >= tree.TreeLineMinHeight && height <= tree.TreeLineMaxHeight) {

							var newTree = PlaceTree(tx, tz, height, tree, UnityEngine.Random.Range(startAgeMin, startAgeMax));
							if (newTree) {
								result += " => planted";
								newTree.gridLocation = new Vector2(gx, gz);
							} else {
								result += " => planting failed";
							}

							// Assigned even when placement failed, in which case null leaves the
							// cell empty.
							m_trees[gx, gz] = newTree;

							if (animated) {
								yield return null;
							}
						} else {
							result += " => bad loc";
						}
					} else {
						result += " => saturation too low";
					}
				}

				z += GridSize;
			}

			x += GridSize;
		}

		print("Skipped " + totalSkipped + " possible locations because of rocks. Planted " + m_totalTrees + " trees.");
		m_bPlacing = false;
	}

	SweetPlant PlacePlant(float cx, float cz, float height, PlantType plant, float startAge) {
		SweetPlant newPlant = null;

		// Offset the plant in a random direction up to 5f away from it's exact grid location.
		var rad = UnityEngine.Random.value * Mathf.PI * 2.0f;
		var px = cx + Mathf.Sin(rad) * 5.0f;
		var pz = cz + Mathf.Cos(rad) * 5.0f;

		Vector3 pos;
		if(this.MountainPosition(px, pz, height, Vector3.down, out pos)) {
			var gname = "Plants/" + CoolStuff.Any(plant.Prefabs);
			var prefab = Resources.Load<SweetPlant>(gname);
			if (prefab) {
				var rot = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up);
				newPlant = GameObject.Instantiate(prefab, pos, rot) as SweetPlant;
				newPlant.transform.parent = m_transform;

				newPlant.StartingAge = startAge;
				newPlant.hueVariation = Mountain.getHueVariation(pos);

				m_totalPlants++;
			} else {
				Debug.LogError("Unable to load " + gname + " from Resources!");
			}
		}

		return newPlant;
	}

	/// <summary>
	/// Half of the free cells are skipped at random. A cell holding a tree gets its plant sampled
	/// and placed at the tree's position, with no saturation check; other cells use the cell corner
	/// and need saturation above 0.7.
	/// </summary>
	IEnumerator PlacePlants(float startAgeMin, float startAgeMax, bool animated) {
		m_bPlacing = true;

		float px = Mountain.bounds.min.x;
		float pz = Mountain.bounds.min.z;

		for(var gx = 0; gx < m_gridSizeX && m_totalPlants < m_maxPlants; ++gx) {
			pz = Mountain.bounds.min.z;
			// pz advances in the for-increment, so the continue statements below still move it on
			// to the next cell.
			for(var gz = 0; gz < m_gridSizeZ && m_totalPlants < m_maxPlants; ++gz, pz += GridSize) {

				if (m_rocks[gx, gz] || m_plants[gx, gz]) {
				} else {

					if (UnityEngine.Random.value < 0.5f) {
						continue;
					}

					var tree = m_trees[gx, gz];

					var chance = UnityEngine.Random.value;
					PlantType plant = null;

					for(var i = 0; i < PlantTypes.Length; ++i) {
						if (chance < PlantTypes[i].ChanceToSee) {
							plant = PlantTypes[i];
							break;
						}
					}

					// A roll above every ChanceToSee selects no type, and the cell stays empty.
					if (plant == null) continue;

					if (tree != null) {
						float height, slope;
						this.SampleHeightmap(tree.position.x, tree.position.z, out height, out slope);

						if (slope <= plant.MaxSlope
						    && height >= plant.PlantLineMinHeight &&  height <= plant.PlantLineMaxHeight) {

							var newPlant = PlacePlant(tree.position.x, tree.position.z, height, plant, UnityEngine.Random.Range(startAgeMin, startAgeMax));
							if (newPlant) {
								newPlant.gridLocation = new Vector2(gx, gz);

								m_plants[gx, gz] = newPlant;
							}

							if (animated) {
								yield return null;
							}
						}
					} else {

						float height, slope;
						this.SampleHeightmap(px, pz, out height, out slope);

						var satnoise = Mountain.getSatNoise(new Vector3(px, height, pz));
						var easep = 1.0f - satnoise;
						if (easep < 0.3f) {
							if (slope <= plant.MaxSlope
							    && height >= plant.PlantLineMinHeight && height <= plant.PlantLineMaxHeight) {

								var newPlant = PlacePlant(px, pz, height, plant, UnityEngine.Random.Range(startAgeMin, startAgeMax));
								if (newPlant) {
									newPlant.gridLocation = new Vector2(gx, gz);

									m_plants[gx, gz] = newPlant;
								}

								if (animated) {
									yield return null;
								}
							}
						}
					}
				}
			}

			px += GridSize;
		}

		m_bPlacing = false;
	}

	#endregion
}

#endregion
