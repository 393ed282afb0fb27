/// <summary>
/// Space debris flies straight toward a target, raycasts each frame for an impact, and then either
/// embeds in the mountain, lodges on another debris piece, or is destroyed by the forcefield. The
/// events declared here announce impact, destruction and uprooting. While embedded, a piece gathers
/// snow, counts down a death timer and forwards mouse presses to SpaceDebrisManager. BeginHover and
/// EndHover lift it out and launch it again. Destruction has two stages: m_bDestroyed hides the
/// piece and plays its impact effect, and once that effect stops the object is removed. Saves go
/// through Serialize and Deserialize or OnDeserialized, and then ApplyLoadedData restores the
/// transform according to parentId.
/// </summary>
public class SpaceDebrisImpact : IEvent {
	public SpaceDebris debris { get; private set; }
	public SpaceDebrisImpact(SpaceDebris sd) { debris = sd; }
}

public class SpaceDebrisDestroyed : IEvent {
	public SpaceDebris debris { get; private set; }
	public SpaceDebrisDestroyed(SpaceDebris sd) { debris = sd; }
}

public class SpaceDebrisUprooted : IEvent {
	public SpaceDebris debris { get; private set; }
	public SpaceDebrisUprooted(SpaceDebris sd) { debris = sd; }
}

/// <summary>
/// Carries no payload; every listening piece marks itself destroyed when it receives it.
/// </summary>
public class DestroySpaceDebris : IEvent { }

public class SpaceDebris : UnityEngine.MonoBehaviour {
	/// <summary>
	/// Serialize writes this first; Deserialize reads id, parentId and the timer only when the
	/// version is at least 2, and the hover flag only when it is at least 3.
	/// </summary>
	private const uint debrisSaveVersion = 3;

	public int MaxStuck = 1;
	public float RateOfTravelMin = 20f;
	public float RateOfTravelMax = 100f;
	public float ScaleMin = 0.85f;
	public float ScaleMax = 1.24f;
	public Rareness Rareness;
	/// <summary>
	/// Start reads it once to set direction and m_startDistance; the spawn position must differ
	/// from it, because the offset is divided by that distance.
	/// </summary>
	public UnityEngine.Vector3 target { get; set; }
	public UnityEngine.ParticleSystem TrailFX;
	public UnityEngine.ParticleSystem ImpactFX;
	/// <summary>
	/// Spun by m_rotate while in flight; debris that lands on this piece is parented under it when
	/// it is set.
	/// </summary>
	public UnityEngine.Transform RotateThis;
	[DoNotSerialize]
	public int id = -1;
	[DoNotSerialize]
	public int parentId = -1;
	public UnityEngine.Vector2 gridLocation;

	private UnityEngine.Transform m_transform;
	private UnityEngine.MeshRenderer[] m_renderers;
	private UnityEngine.Collider[] m_colliders;

	[SerializeThis]
	private UnityEngine.Vector3 m_velocity;
	[SerializeThis]
	private UnityEngine.Vector3 m_rotate;
	[SerializeThis]
	private float m_startDistance;
	[SerializeThis]
	private bool m_bImpacted;
	[SerializeThis]
	private float m_snowAccum;
	[SerializeThis]
	private bool m_bDestroyed;

	/// <summary>
	/// Set once the first destruction stage has run, so that stage runs only once; Update then
	/// waits for ImpactFX before calling Destroy.
	/// </summary>
	private bool m_bWaitForDeath;

	/// <summary>
	/// True between BeginHover and EndHover; it freezes the death timer and the flight step.
	/// </summary>
	private bool m_bHovering;

	[DoNotSerialize]
	public float m_deathTimer = 0f;

	private DelegateEventListener<DestroySpaceDebris> m_destroyListener;
	/// <summary>
	/// This is what Destroy removes; ParentDestroyed switches it to the new rigidbody root so the
	/// whole reparented hierarchy goes.
	/// </summary>
	private UnityEngine.GameObject m_destroyThis;

	/// <summary>
	/// Local transform taken from a save, or from the current transform in OnDeserialized, and
	/// applied once the parent is known.
	/// </summary>
	private UnityEngine.Vector3 m_loadedScale;
	private UnityEngine.Vector3 m_loadedPosition;
	private UnityEngine.Quaternion m_loadedRotation;

	public MountainMeshMangler mountain { get { return MountainMeshMangler.instance; } }

	public UnityEngine.Bounds bounds {
		get {
			// Starts as a zero-size box at the pivot, so the result contains the position even
			// with no renderers.
			var bounds = new UnityEngine.Bounds(m_transform.position, UnityEngine.Vector3.zero);
			foreach (var r in m_renderers) {
				bounds.Encapsulate(r.bounds);
			}
			return bounds;
		}
	}

	public UnityEngine.Vector3 position {
		get {
			if (!m_transform) { // destroyed objects return as null, so m_transform needs to be recalled.
				m_transform = transform;
			}
			return m_transform.position;

		}

		set {
			if (!m_transform) {
				m_transform = transform;
			}
			m_transform.position = value;
		}
	}

	public UnityEngine.Vector3 localPosition {
		get {
			if (!m_transform) { // destroyed objects return as null, so m_transform needs to be recalled.
				m_transform = transform;
			}
			return m_transform.localPosition;
		}

		set {
			if (!m_transform) {
				m_transform = transform;
			}
			m_transform.localPosition = value;
		}
	}

	public UnityEngine.Collider collider {
		get {
			// First child collider or null; only valid after Start or a load has filled
			// m_colliders.
			return m_colliders.Length > 0 ? m_colliders[0] : null;
		}
	}

	/// <summary>
	/// Runs for both new and loaded pieces, but while loading it stops before the random scale,
	/// velocity and timer, because the save supplies them.
	/// </summary>
	private void Start() {
		m_transform = transform;
		if (m_renderers == null) {
			m_renderers = GetComponentsInChildren<UnityEngine.MeshRenderer>();
		}
		if (m_colliders == null) {
			m_colliders = GetComponentsInChildren<UnityEngine.Collider>();
		}

		if (m_colliders.Length > 0) {
			foreach (var collider in m_colliders) {
				// Each collider gets one forwarder, so a press on any part reaches HandleMouseDown
				// and HandleMouseUp; the check avoids subscribing twice.
				if (collider && collider.GetComponent<MouseEventForwarding>() == null) {
					var ef = collider.gameObject.AddComponent<MouseEventForwarding>();
					ef.MouseDown += HandleMouseDown;
					ef.MouseUp += HandleMouseUp;
				}
			}
		}

		m_destroyListener = EventManager.instance.AddListener<DestroySpaceDebris>(HandleDestroySpaceDebris);

		m_destroyThis = gameObject;

		if (SaveGame.IsLoading) {
			return;
		}

		// A uniform random scale; for example 1.1 also multiplies both particle start sizes by
		// 1.1.
		m_transform.localScale = UnityEngine.Vector3.one * UnityEngine.Random.Range(ScaleMin, ScaleMax);

		if (TrailFX) {
			TrailFX.startSize *= m_transform.localScale.x;
			TrailFX.simulationSpace = UnityEngine.ParticleSystemSimulationSpace.World;
		}

		if (ImpactFX) {
			ImpactFX.startSize *= m_transform.localScale.x;
			ImpactFX.simulationSpace = UnityEngine.ParticleSystemSimulationSpace.Local;
			// Unparented so moving, reparenting or hiding the debris leaves the effect where it is
			// placed.
			ImpactFX.transform.parent = null;
		}

		var toTarget = target - m_transform.position;
		m_startDistance = toTarget.magnitude;

		// Normalises the offset: (0,-300,400) gives distance 500 and direction (0,-0.6,0.8), so a
		// speed of 50 gives a velocity of (0,-30,40).
		toTarget /= m_startDistance;
		m_velocity = toTarget * UnityEngine.Random.Range(RateOfTravelMin, RateOfTravelMax);

		// Points the forward axis away from the target, so the local back axis faces the direction
		// of travel; EndHover launches along that back axis.
		m_transform.LookAt(m_transform.position - toTarget);

		// Euler spin in degrees per second, with the vector's length at most 120.
		m_rotate = UnityEngine.Random.insideUnitSphere * 120f;

		// Lifetime of 8 to 12 hours, in seconds.
		m_deathTimer = UnityEngine.Mathf.Lerp(28800f, 43200f, Drawings.RandomValue(2));
	}

	/// <summary>
	/// Field order must match Deserialize exactly.
	/// </summary>
	public void Serialize(System.IO.BinaryWriter writer) {
		writer.Write(debrisSaveVersion);

		writer.Write(id);
		writer.Write(parentId);
		writer.Write(m_deathTimer);

		writer.Write(gridLocation);
		writer.Write(m_velocity);
		writer.Write(m_rotate);
		writer.Write(m_startDistance);
		writer.Write(m_bImpacted);
		writer.Write(m_snowAccum);
		writer.Write(m_bDestroyed);
		writer.Write(m_bHovering);
		if (!m_destroyThis) m_destroyThis = gameObject; // Spawned in the saving frame, not started yet.
		// Saves m_destroyThis, which after ParentDestroyed is the rigidbody root rather than this
		// object.
		writer.Write(m_destroyThis.transform.localScale);
		writer.Write(m_destroyThis.transform.localPosition);
		writer.Write(m_destroyThis.transform.localRotation);
		// Identity is written when RotateThis is absent, so the record length stays the same.
		if (RotateThis) {
			writer.Write(RotateThis.localRotation);
		} else {
			writer.Write(UnityEngine.Quaternion.identity);
		}
	}

	/// <summary>
	/// Accepts versions 1 to 3; fields absent from older versions keep their current values, such
	/// as id -1 and a timer of 0.
	/// </summary>
	public void Deserialize(System.IO.BinaryReader reader) {
		var version = reader.ReadUInt32();
		if (version >= 2) {
			id = reader.ReadInt32();
			parentId = reader.ReadInt32();
			m_deathTimer = reader.ReadSingle();
		}
		gridLocation = reader.ReadVector2();
		m_velocity = reader.ReadVector3();
		m_rotate = reader.ReadVector3();
		m_startDistance = reader.ReadSingle();
		m_bImpacted = reader.ReadBoolean();
		m_snowAccum = reader.ReadSingle();
		m_bDestroyed = reader.ReadBoolean();
		if (version >= 3) {
			m_bHovering = reader.ReadBoolean();
		}
		m_loadedScale = reader.ReadVector3();
		m_loadedPosition = reader.ReadVector3();
		m_loadedRotation = reader.ReadQuaternion();
		if (RotateThis) {
			RotateThis.localRotation = reader.ReadQuaternion();
		} else {
			// Read and thrown away to keep the stream aligned.
			reader.ReadQuaternion();
		}

		// Version 1 stored no parentId, so impacted pieces from it are treated as embedded in the
		// mountain.
		if (m_bImpacted && (version == 1)) {
			parentId = 0;
		}
		m_transform = transform;
		m_renderers = GetComponentsInChildren<UnityEngine.MeshRenderer>();
		m_colliders = GetComponentsInChildren<UnityEngine.Collider>();
		ApplyLoadedData();
	}

	/// <summary>
	/// Load path where the transform is already restored: the current transform becomes the loaded
	/// values, and impacted pieces give RotateThis an extra spin of 5 to 9 times m_rotate.
	/// </summary>
	private void OnDeserialized() {
		m_transform = transform;
		m_renderers = GetComponentsInChildren<UnityEngine.MeshRenderer>();
		m_colliders = GetComponentsInChildren<UnityEngine.Collider>();
		m_loadedScale = m_transform.localScale;
		m_loadedPosition = m_transform.localPosition;
		m_loadedRotation = m_transform.localRotation;
		if (m_bImpacted) {
			if (RotateThis) {
				RotateThis.Rotate(m_rotate * UnityEngine.Random.Range(5, 10));
			}
		}
		ApplyLoadedData();
	}

	/// <summary>
	/// Registers with the manager, then places the piece. A positive parentId zeroes the scale
	/// until the parent piece calls SetParent with fromSave true, which restores the saved values.
	/// </summary>
	private void ApplyLoadedData() {
		SpaceDebrisManager.instance.AddDebris(this);

		if (m_bImpacted) {
			if (parentId == 0) {
				m_transform.parent = mountain.transform;
				m_transform.localScale = m_loadedScale;
				m_transform.localPosition = m_loadedPosition;
				m_transform.localRotation = m_loadedRotation;
			}
			else if (parentId > 0) {
				// We're expecting our parent to deal with us, so get out of the way
				// to avoid flickering or inappropriate scaling.
				UnityEngine.MonoBehaviour.print("Zeroing scale of " + name + " because parentId is " + parentId + " in ApplyLoadedData.");
				m_transform.localScale = UnityEngine.Vector3.zero;
			}
		} else {
			m_transform.localScale = m_loadedScale;
			m_transform.localPosition = m_loadedPosition;
			m_transform.localRotation = m_loadedRotation;
		}

		// A hover is not resumed after loading; a piece saved mid-hover is launched instead.
		if (m_bHovering) {
			EndHover();
		}

		if (!m_bDestroyed && (m_deathTimer == 0)) {
			// Gives 1 to 10 hours when the save carried no timer.
			m_deathTimer = UnityEngine.Mathf.Lerp(3600f, 36000f, UnityEngine.Random.value);
		}

		if (TrailFX) {
			// Start skipped particle scaling while loading, so the saved scale is applied here.
			TrailFX.startSize *= m_loadedScale.x;
			TrailFX.simulationSpace = UnityEngine.ParticleSystemSimulationSpace.World;
		}

		if (ImpactFX) {
			ImpactFX.startSize *= m_loadedScale.x;
			ImpactFX.simulationSpace = UnityEngine.ParticleSystemSimulationSpace.Local;
			ImpactFX.transform.parent = null;
		}
	}

	/// <summary>
	/// Parenting under RotateThis makes this piece spin with the other one; fromSave also undoes
	/// the zero scale set in ApplyLoadedData.
	/// </summary>
	public void SetParent(SpaceDebris debris, bool fromSave) {
		if (debris.RotateThis) {
			m_transform.parent = debris.RotateThis;
		} else {
			m_transform.parent = debris.transform;
		}
		if (fromSave) {
			m_transform.localScale = m_loadedScale;
			m_transform.localPosition = m_loadedPosition;
			m_transform.localRotation = m_loadedRotation;
		}
	}

	/// <summary>
	/// Only sets the flag; the next Update does the teardown.
	/// </summary>
	private void HandleDestroySpaceDebris(DestroySpaceDebris evt) {
		if (!m_bDestroyed) {
			m_bDestroyed = true;
		}
	}

	/// <summary>
	/// With a collider, its object gets a Rigidbody, is pushed from the old parent (force 100,
	/// radius 1000) and becomes a root; this transform then hangs under it so physics carries the
	/// debris. Without a collider, the piece is simply destroyed and detached.
	/// </summary>
	public void ParentDestroyed() {
		if (collider) {
			var body = this.collider.gameObject.AddComponent<UnityEngine.Rigidbody>();
			if (m_transform.parent) {
				body.AddExplosionForce(100f, m_transform.parent.position, 1000f);
			}
			m_transform.parent = null;
			body.transform.parent = null;
			m_transform.parent = body.transform;
			m_destroyThis = body.gameObject;
		} else {
			m_bDestroyed = true;
			m_transform.parent = null;
		}
	}

	private void HandleMouseDown() {
		// Only embedded pieces can be grabbed, but every release is passed on.
		if (m_bImpacted) {
			SpaceDebrisManager.instance.DebrisTouched(this);
		}
	}

	private void HandleMouseUp() {
		SpaceDebrisManager.instance.DebrisReleased(this);
	}

	/// <summary>
	/// Clears the impact state and unparents; the flight block still stays off until EndHover,
	/// because m_bHovering is set. The uproot event fires at once through TriggerEvent.
	/// </summary>
	public void BeginHover() {
		m_bImpacted = false;
		m_bHovering = true;
		parentId = -1;
		m_transform.parent = null;
		EventManager.instance.TriggerEvent(new SpaceDebrisUprooted(this));
	}

	public void EndHover() {
		if (m_bHovering) {
			m_bHovering = false;
			// Launches along the local back axis at RateOfTravelMax; because m_bImpacted is false,
			// flight and impact checks resume on the next Update.
			UnityEngine.Vector3 direction = m_transform.TransformDirection(UnityEngine.Vector3.back);
			m_velocity = direction * RateOfTravelMax;
		}
	}

	private void Update() {
		if (SpaceDebrisManager.instance.IsLoading || LevelSerializer.IsDeserializing) {
			return;
		}

		// For impacted pieces with no parentId that still have a parent transform, the id is
		// inferred: the mountain or an unknown parent gives 0, and those pieces are registered
		// with FloraManager.
		if (m_bImpacted && parentId == -1 && m_transform.parent != null) {
			if (m_transform.parent == mountain.transform) {
				parentId = 0;
			}
			else {
				UnityEngine.MonoBehaviour.print("Finding parent id for " + name + " with legacy save data");
				var parent = m_transform.parent.GetComponentInParent<SpaceDebris>();
				if (parent) {
					parentId = parent.id;
				}
				else {
					parentId = 0;
				}
			}
			if (parentId == 0) {
				FloraManager.instance.AddDebris(this);
			}
		}

		// Second destruction stage: once the impact effect has stopped or is missing, the object
		// is removed.
		if (m_bWaitForDeath) {
			if (ImpactFX == null || !ImpactFX.isPlaying) {
				Destroy();
				return;
			}
		}

		// Reaching zero marks the piece destroyed, and the teardown runs further down this same
		// frame.
		if (!m_bDestroyed && !m_bHovering && m_deathTimer > 0) {
			m_deathTimer -= UnityEngine.Time.deltaTime;
			if (m_deathTimer <= 0) {
				m_bDestroyed = true;
			}
		}

		if (!m_bDestroyed && !m_bImpacted && !m_bHovering) {
			// Disables this piece's own colliders so the impact ray cannot hit itself.
			var collidersInChildren = GetComponentsInChildren<UnityEngine.Collider>();
			// Disable from raycasts.
			foreach (var collider in collidersInChildren) {
				collider.enabled = false;
			}

			// Check for impact!
			var from = m_transform.position;
			var to = from + m_velocity * UnityEngine.Time.deltaTime;
			var dir = m_velocity.normalized;
			var ray = new UnityEngine.Ray(from, dir);
			UnityEngine.RaycastHit hit;
			// The first ray finds the nearest surface ahead. The second ray is cast from this
			// frame's end point against only that collider; a miss means this step would pass the
			// surface. For example, with a hit 3 units ahead and a 5-unit step, the piece snaps to
			// the hit point.
			if (UnityEngine.Physics.Raycast(ray, out hit, 10000f)) {
				var impactPos = hit.point;
				ray = new UnityEngine.Ray(to, dir);
				var impactCollider = hit.collider;
				var impactTransform = hit.transform;
				if (!impactCollider.Raycast(ray, out hit, 10000f)) {
					m_velocity = UnityEngine.Vector3.zero;
					to = impactPos;
					if (TrailFX) {
						TrailFX.Stop();
					}
					// The forcefield hides and destroys the piece with no impact event.
					if (impactCollider == Forcefield.collision) {
						m_bDestroyed = true;
						foreach (var renderer in m_renderers) {
							renderer.enabled = false;
						}
					} else {
						// The mountain gives parentId 0; a debris hit takes that piece's id and
						// parents through SetParent; anything else is destroyed.
						CameraControl.instance.Shake(10f);
						if (impactTransform == mountain.transform) {
							parentId = 0;
							m_transform.parent = impactTransform;
						} else {
							var debris = impactTransform.GetComponentInParent<SpaceDebris>();
							if (debris) {
								parentId = debris.id;
								SetParent(debris, false);
							} else {
								UnityEngine.Debug.LogError("SpaceDebris impacted " + impactTransform.name + ", which is neither mountain or debris, so it will explodddde.");
								m_bDestroyed = true;
							}
						}
						m_bImpacted = true;
						EventManager.instance.QueueEvent(new SpaceDebrisImpact(this));
					}
					UnityEngine.MonoBehaviour.print(name + " impacted with " + impactCollider.name + " and now has parent " + m_transform.parent + " with id " + parentId);
				}
			}

			// Re-enable from raycasts.
			foreach (var collider in collidersInChildren) {
				collider.enabled = true;
			}

			if (TrailFX && m_velocity != UnityEngine.Vector3.zero) {
				// The trail shows only inside the atmosphere renderer's bounds.
				var inAtmosphere = Weather.instance.Sky.Components.AtmosphereRenderer.bounds.Contains(to);
				if (TrailFX.isPlaying && !inAtmosphere) {
					TrailFX.Stop();
				}
				else if (!TrailFX.isPlaying && inAtmosphere) {
					TrailFX.Play();
				}
			}

			// On impact, to is the hit point.
			m_transform.position = to;

			// Only true on the impact frame inside this block, since the block is skipped once
			// impacted; plays the effect at the hit point with a random clip and a pitch of 0.95
			// to 1.05.
			if (m_bImpacted) {
				if (ImpactFX) {
					ImpactFX.transform.position = to;
					ImpactFX.transform.rotation = m_transform.rotation;
					ImpactFX.Play();
				}

				if (MountainSound.instance) {
					audio.clip = CoolStuff.Any(MountainSound.instance.SpaceDebrisImpacts);
					audio.pitch = UnityEngine.Random.Range(0.95f, 1.05f);
				}

				audio.Play();
			}

			if (!m_bImpacted) {
				if (RotateThis) {
					RotateThis.Rotate(m_rotate * UnityEngine.Time.deltaTime);
				}
				// Measured from the world origin; travelling farther than the start distance
				// counts as a miss.
				if (to.magnitude > m_startDistance) {
					m_bDestroyed = true;
				}
			}
		}

		if (m_bImpacted && !m_bDestroyed) {
			if (Weather.instance.isSnowing) {
				// Grows 0.05 per second while snowing, reaching the 1.2 cap from 0 in 24 s; it
				// melts at 0.1 per second only below snowLine minus 50 or outside winter.
				m_snowAccum = UnityEngine.Mathf.Clamp(m_snowAccum + 0.05f * UnityEngine.Time.deltaTime, 0f, 1.2f);
			}
			else if (m_snowAccum > 0) {
				if (position.y < MountainMeshMangler.instance.snowLine - 50f || Seasons.instance.current != Season.Winter) {
					m_snowAccum = UnityEngine.Mathf.Clamp(m_snowAccum - 0.1f * UnityEngine.Time.deltaTime, 0f, 1.2f);
				}
			}

			foreach (var renderer in m_renderers) {
				if (renderer) {
					renderer.material.SetFloat("_SnowAccum", m_snowAccum);
				}
			}
		}

		// Pieces that fall below this height are destroyed.
		if (position.y < -2000f) {
			m_bDestroyed = true;
		}

		// First destruction stage, run once: hides renderers and lights, stops the trail, plays
		// the impact effect and fires the destroyed event synchronously.
		if (m_bDestroyed && !m_bWaitForDeath) {
			m_velocity = UnityEngine.Vector3.zero;
			foreach (var renderer in m_renderers) {
				if (renderer) {
					renderer.enabled = false;
				}
			}
			var lights = GetComponentsInChildren<UnityEngine.Light>();
			foreach (var light in lights) {
				if (light) {
					light.enabled = false;
				}
			}
			if (TrailFX) {
				TrailFX.Stop();
			}
			if (ImpactFX) {
				ImpactFX.Play();
			}
			EventManager.instance.TriggerEvent(new SpaceDebrisDestroyed(this));
			m_bWaitForDeath = true;
		}
	}

	private void Destroy() {
		// Detaching stops the event manager from calling a removed object.
		m_destroyListener.Detach();
		// The impact effect was detached from this object, so it is destroyed on its own.
		if (ImpactFX) {
			UnityEngine.Object.Destroy(ImpactFX.gameObject);
		}
		UnityEngine.Object.Destroy(m_destroyThis);
	}
}
