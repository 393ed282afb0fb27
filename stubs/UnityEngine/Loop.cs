// Stand-in for the Unity engine API: the scene, the frame loop, messages, coroutines, Instantiate/Destroy and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	/// <summary>
	/// Runs the imitated engine. Each Frame the host calls advances Time by a fixed step, starts
	/// new behaviours, sends mouse messages, calls Update and LateUpdate, resumes coroutines and
	/// moves rigidbodies. It then carries out queued destroys and any requested scene load. Clone
	/// copies a hierarchy and points references inside it at the copies.
	/// </summary>
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal Coroutine m_waitFor;
		internal float m_until;
		internal int m_frame;
		internal bool m_done;
		internal Coroutine() { }
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup => unscaledTime;
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get; internal set; }
	}

	internal static class Engine {
		internal static List<GameObject> s_scene = new List<GameObject>();
		internal static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>(), s_starts = new List<MonoBehaviour>(), s_deferred;
		internal static List<Coroutine> s_routines = new List<Coroutine>();
		internal static List<Object> s_destroy = new List<Object>();
		internal static int s_level = -1;
		static readonly Dictionary<(Type, string), (MethodInfo, int)> s_methods = new Dictionary<(Type, string), (MethodInfo, int)>();

		// Finds a message method, public or not, in the class or its bases, taking no argument or one.
		static (MethodInfo, int) Find(Type type, string name) {
			if (s_methods.TryGetValue((type, name), out var m)) return m;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = type; m.Item1 == null && t != typeof(MonoBehaviour); t = t.BaseType) {
				var mi = t.GetMethods(flags).FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
				if (mi != null) m = (mi, mi.GetParameters().Length);
			}
			return s_methods[(type, name)] = m;
		}

		internal static bool Call(MonoBehaviour b, string name, object arg = null, bool withArg = false) {
			var (m, n) = Find(b.GetType(), name);
			if (m == null || (n == 1 && !withArg)) return false;
			try { m.Invoke(b, n == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
			return true;
		}

		internal static void Wake(MonoBehaviour b) {
			if (b.m_awoken) return;
			b.m_awoken = true;
			s_behaviours.Add(b);
			s_starts.Add(b);
			if (s_deferred != null) { s_deferred.Add(b); return; }
			Call(b, "Awake");
			if (b.enabled) Call(b, "OnEnable");
		}

		// Wakes the behaviours of a hierarchy that has just become active in the scene.
		internal static void Activate(GameObject g) {
			if (!g.m_active) return;
			foreach (var c in g.m_components.ToArray())
				if (c is MonoBehaviour b) { if (!b.m_awoken) Wake(b); else if (b.enabled) Call(b, "OnEnable"); }
			foreach (var t in g.m_transform.m_children.ToArray()) Activate(t.m_go);
		}

		static IEnumerable<GameObject> Tree(GameObject g) => new[] { g }.Concat(g.m_transform.m_children.ToArray().SelectMany(t => Tree(t.m_go)));

		internal static void SetScene(GameObject g, bool inScene) {
			foreach (var x in Tree(g)) {
				x.m_inScene = inScene;
				if (inScene) s_scene.Add(x);
				else {
					s_scene.Remove(x);
					foreach (var b in x.m_components.OfType<MonoBehaviour>()) Unwake(b);
				}
			}
			if (inScene && g.activeInHierarchy) Activate(g);
		}

		internal static void DestroyNow(Object o) {
			if ((object)o == null || o.m_destroyed) return;
			if (o is GameObject g) {
				var all = Tree(g).ToArray();
				// Only OnDestroy is sent; Unity sends OnDisable first to enabled behaviours on
				// active objects.
				foreach (var x in all)
					foreach (var b in x.m_components.OfType<MonoBehaviour>().ToArray()) if (b.m_awoken) Call(b, "OnDestroy");
				g.m_transform.m_parent?.m_children.Remove(g.m_transform);
				g.m_transform.m_parent = null;
				foreach (var x in all) {
					if (x.m_inScene) s_scene.Remove(x);
					foreach (var c in x.m_components) Forget(c);
					x.m_destroyed = true;
				}
			} else if (o is Component c) {
				if (c is Transform) return;
				if (c is MonoBehaviour b && b.m_awoken) Call(b, "OnDestroy");
				c.m_go.m_components.Remove(c);
				Forget(c);
			} else o.m_destroyed = true;
		}

		static void Forget(Component c) {
			if (c is MonoBehaviour b) Unwake(b);
			c.m_destroyed = true;
		}

		static void Unwake(MonoBehaviour b) { b.m_awoken = false; s_behaviours.Remove(b); s_starts.Remove(b); }

		internal static void ClearScene() {
			foreach (var g in s_scene.ToArray()) if (g.m_transform.m_parent == null) DestroyNow(g);
			EndOfFrameDestroys();
			s_scene.Clear(); s_behaviours.Clear(); s_starts.Clear(); s_routines.Clear();
		}

		internal static void LoadScene() {
			ClearScene();
			s_deferred = new List<MonoBehaviour>();
			EngineHost.sceneLoader?.Invoke();
			var woken = s_deferred;
			s_deferred = null;
			foreach (var b in woken) {
				if (!b.m_awoken) continue;
				if (!b.m_go.activeInHierarchy) { Unwake(b); continue; }
				Call(b, "Awake");
				if (b.enabled) Call(b, "OnEnable");
			}
		}

		static void EndOfFrameDestroys() {
			while (s_destroy.Count > 0) {
				var o = s_destroy[0];
				s_destroy.RemoveAt(0);
				DestroyNow(o);
			}
		}

		internal static void Step(Coroutine c) {
			try {
				if (!c.m_routine.MoveNext()) { c.m_done = true; return; }
			} catch (Exception e) { Debug.LogError(e); c.m_done = true; return; }
			c.m_frame = Time.frameCount;
			c.m_waitFor = null;
			c.m_until = 0;
			switch (c.m_routine.Current) {
				case WaitForSeconds w: c.m_until = Time.time + w.m_seconds; break;
				case Coroutine other: c.m_waitFor = other; break;
				case IEnumerator e: c.m_waitFor = c.m_owner.StartCoroutine(e); break;
			}
		}

		static bool Live(MonoBehaviour b) => !b.m_destroyed && b.m_started && b.enabled && b.m_go.activeInHierarchy;

		internal static void Frame() {
			Time.frameCount++;
			Time.unscaledDeltaTime = EngineHost.step;
			// Each frame takes the fixed EngineHost.step, not the measured time since the last
			// frame as in Unity, so deltaTime stays the same every frame unless timeScale changes.
			Time.deltaTime = EngineHost.step * Time.timeScale;
			Time.unscaledTime += Time.unscaledDeltaTime;
			Time.time += Time.deltaTime;

			var starts = s_starts.ToArray();
			s_starts.Clear();
			foreach (var b in starts) {
				if (b.m_destroyed) continue;
				if (!b.enabled || !b.m_go.activeInHierarchy) { s_starts.Add(b); continue; }
				b.m_started = true;
				Call(b, "Start");
			}

			Mouse(Input.s_downOn, "OnMouseDown");
			Mouse(Input.s_upOn, "OnMouseUp");
			var live = s_behaviours.ToArray();
			foreach (var b in live) if (Live(b)) Call(b, "Update");
			foreach (var b in live) if (Live(b)) Call(b, "LateUpdate");

			// Coroutines resume after LateUpdate here; Unity resumes yield-null and WaitForSeconds
			// coroutines after Update and before LateUpdate.
			foreach (var c in s_routines.ToArray()) {
				if (c.m_done || c.m_owner.m_destroyed) { c.m_done = true; s_routines.Remove(c); continue; }
				if (c.m_frame >= Time.frameCount || (c.m_waitFor != null ? !c.m_waitFor.m_done : Time.time < c.m_until)) continue;
				Step(c);
				if (c.m_done) s_routines.Remove(c);
			}

			// Bodies only fall and move by their velocity once a frame; Unity moves them in fixed
			// physics steps with collisions, and this stub never calls FixedUpdate.
			foreach (var g in s_scene.ToArray()) {
				var body = g.GetComponent<Rigidbody>();
				if (body == null || !g.activeInHierarchy) continue;
				if (body.useGravity) body.velocity += new Vector3(0, -9.81f, 0) * Time.deltaTime;
				g.m_transform.position += body.velocity * Time.deltaTime;
			}

			EndOfFrameDestroys();
			if (s_level >= 0) {
				s_level = -1;
				LoadScene();
			}
			Input.Clear();
		}

		static void Mouse(GameObject g, string message) {
			if (g != null && g.m_inScene && g.activeInHierarchy) g.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
		}

		internal static Bounds WorldBounds(Transform t, Mesh m) {
			if (m == null) return new Bounds(t.position, Vector3.one);
			Bounds lb = m.bounds, b = new Bounds(t.TransformPoint(lb.min), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(t.TransformPoint(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
			return b;
		}

		// Clones a GameObject's hierarchy (or a component's) out of the scene, copies the serialized fields
		// with references into the hierarchy pointed at the clones, then puts the clone in the scene.
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
			var map = new Dictionary<Object, Object>();
			if (original is GameObject || original is Component) {
				var src = original as GameObject ?? ((Component)original).m_go;
				var clone = CloneTree(src, null, map);
				clone.name = src.name + "(Clone)";
				clone.m_transform.m_pos = position ?? src.m_transform.position;
				clone.m_transform.m_rot = rotation ?? src.m_transform.rotation;
				foreach (var pair in map.ToArray())
					if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
				SetScene(clone, true);
				return map[original];
			}
			var copy = original.ShallowCopy();
			CopyFields(original, copy, map);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map) {
			var g = new GameObject(src.name, false) { m_active = src.m_active };
			Transform st = src.m_transform, t = g.m_transform;
			t.m_pos = st.m_pos; t.m_rot = st.m_rot; t.m_scale = st.m_scale; t.m_parent = parent;
			parent?.m_children.Add(t);
			map[src] = g; map[st] = t;
			foreach (var c in src.m_components) {
				if (c is Transform) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_go = g;
				g.m_components.Add(n);
				map[c] = n;
			}
			foreach (var child in st.m_children) CloneTree(child.m_go, t, map);
			return g;
		}

		// Engine types copy all their state; game scripts copy public and [SerializeField] fields.
		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map) {
			for (var t = src.GetType(); t != typeof(Component) && t != typeof(Object); t = t.BaseType) {
				if (t == typeof(MonoBehaviour)) continue;
				bool engine = t.Namespace == "UnityEngine";
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute))))
						f.SetValue(dst, Rewire(f.GetValue(src), map));
			}
		}

		static object Rewire(object v, Dictionary<Object, Object> map) {
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (v is Array a) {
				var c = (Array)a.Clone();
				if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
					for (int i = 0; i < a.Length; i++) c.SetValue(Rewire(a.GetValue(i), map), i);
				return c;
			}
			if (v is IList l && v.GetType().IsGenericType) {
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (var e in l) n.Add(Rewire(e, map));
				return n;
			}
			if (v is IDictionary d && v.GetType().IsGenericType) {
				var n = (IDictionary)Activator.CreateInstance(v.GetType());
				foreach (DictionaryEntry e in d) n[e.Key] = Rewire(e.Value, map);
				return n;
			}
			// Any other object stays the same shared reference in the clone, whereas Unity copies
			// serializable class fields by value.
			return v;
		}
	}
}
