using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns debris at the mountain over time, keeps the live ones by id (0 is the mountain), hands
/// clicks to SpaceDebrisHover, and saves and loads the debris in a file of its own.
/// </summary>
public class SpaceDebrisManager : MonoBehaviour {
	public static SpaceDebrisManager instance { get; private set; }

	public SpaceDebrisInfo[] list;
	/// <summary>Mean game seconds between spawns; MuchDebris makes it ten times shorter.</summary>
	public float Interval = 600f;
	/// <summary>How far from the world origin debris starts.</summary>
	public float Distance = 2000f;

	public bool extinctionInProgress { get; private set; }
	public bool IsLoading { get; private set; }

	const string saveFile = "pqoweirutyal.sav";

	List<SpaceDebris> m_debris = new List<SpaceDebris>();
	SpaceDebrisHover m_hover;
	int m_lastId;
	float m_timer;

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}

	void Start() {
		m_hover = GetComponent<SpaceDebrisHover>();
		m_timer = NextInterval();
		EventManager.instance.AddListener<ExtinctionBegan>(e => extinctionInProgress = true);
		EventManager.instance.AddListener<MountainSaved>(e => extinctionInProgress = false);
		EventManager.instance.AddListener<MountainDestroyed>(e => extinctionInProgress = false);
		EventManager.instance.AddListener<SpaceDebrisDestroyed>(e => {
			m_debris.Remove(e.debris);
			foreach (var d in m_debris) {
				if (d.parentId == e.debris.id) d.ParentDestroyed();
			}
		});
	}

	float NextInterval() {
		return Interval * 2f * Drawings.RandomValue(2);
	}

	void Update() {
		if (!MountainMeshMangler.instance.generated || SaveGame.IsLoading) return;
		m_timer -= Time.deltaTime * (SaveGame.MuchDebris ? 10f : 1f);
		if (m_timer <= 0f) {
			m_timer = NextInterval();
			Spawn();
		}
	}

	/// <summary>
	/// Picks a kind, Common ones four times as often as Uncommon ones and those four times as
	/// often as Rare ones, and sends it from the far side of the origin at a point in the
	/// mountain's bounds, so its distance from the origin stays under its distance to the target
	/// until it has flown past.
	/// </summary>
	void Spawn() {
		SpaceDebrisInfo info = null;
		float total = 0f;
		foreach (var kind in list) {
			if (kind.DesktopOnly && Application.isMobilePlatform) continue;
			float weight = 1f / (1 << (2 * (int)kind.Rareness));
			total += weight;
			if (Random.value * total < weight) info = kind;
		}

		var b = MountainMeshMangler.instance.bounds;
		var target = new Vector3(Random.Range(b.min.x, b.max.x), Random.Range(b.min.y, b.max.y), Random.Range(b.min.z, b.max.z));
		var dir = Random.onUnitSphere;
		if (Vector3.Dot(dir, target) > 0f) dir = -dir;

		var debris = Instantiate(Resources.Load<SpaceDebris>(info.ResourceName), dir * Distance, Quaternion.identity) as SpaceDebris;
		debris.name = info.ResourceName;
		debris.target = target;
		AddDebris(debris);
	}

	/// <summary>
	/// Debris without an id (new, or from a save that kept none) gets the next one. Debris stuck to
	/// the mountain (parent id 0) also takes its cell in the flora grid.
	/// </summary>
	public void AddDebris(SpaceDebris debris) {
		m_debris.Add(debris);
		if (debris.id < 1) debris.id = m_lastId + 1;
		m_lastId = Mathf.Max(m_lastId, debris.id);
		if (debris.parentId == 0) FloraManager.instance.AddDebris(debris);
	}

	public void DebrisTouched(SpaceDebris debris) {
		if (!m_hover.isHovering) m_hover.Uproot(debris);
	}

	public void DebrisReleased(SpaceDebris debris) {
		m_hover.Release(debris);
	}

	public void Save() {
		SaveGame.WriteToFile(saveFile, writer => {
			writer.Write(m_debris.Count);
			foreach (var d in m_debris) {
				writer.Write(d.name);
				d.Serialize(writer);
			}
		});
	}

	public void Load() {
		StartCoroutine(DoLoad());
	}

	/// <summary>
	/// One debris a frame, so every loaded debris starts while IsLoading holds; parents are
	/// joined by id once all are read.
	/// </summary>
	IEnumerator DoLoad() {
		IsLoading = true;
		using (var reader = SaveGame.GetFileReader(saveFile)) {
			if (reader != null) {
				for (var n = reader.ReadInt32(); n > 0; n--) {
					var name = reader.ReadString();
					var debris = Instantiate(Resources.Load<SpaceDebris>(name)) as SpaceDebris;
					debris.name = name;
					debris.Deserialize(reader);
					yield return null;
				}
			}
		}
		foreach (var d in m_debris) {
			var parent = m_debris.Find(p => d.parentId > 0 && p.id == d.parentId);
			if (parent) d.SetParent(parent, true);
		}
		IsLoading = false;
	}
}
