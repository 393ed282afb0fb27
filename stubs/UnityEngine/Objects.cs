// Stand-in for the Unity engine API: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 660, 661
namespace UnityEngine {
	public class Object {
		internal bool m_destroyed;
		public virtual string name { get; set; } = "";
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static bool operator ==(Object a, Object b) {
			bool an = (object)a == null || a.m_destroyed, bn = (object)b == null || b.m_destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o != null;

		public static void Destroy(Object obj) { if ((object)obj != null) Engine.s_destroy.Add(obj); }
		public static Object Instantiate(Object original) => Engine.Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, position, rotation);
		internal Object ShallowCopy() => (Object)MemberwiseClone();

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Engine.s_scene.Where(g => g.activeInHierarchy).SelectMany(g => g.m_components.OfType<T>()).ToArray();
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object {
		internal List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_active = true, m_inScene;

		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool inScene) {
			this.name = name;
			m_transform = new Transform { m_go = this };
			m_components.Add(m_transform);
			if (m_inScene = inScene) Engine.s_scene.Add(this);
		}

		public Transform transform => m_transform;
		public bool activeInHierarchy => m_active && (m_transform.m_parent == null || m_transform.m_parent.m_go.activeInHierarchy);
		public void SetActive(bool value) {
			if (value == m_active) return;
			// Deactivating only clears the flag in this stub, whereas Unity also calls OnDisable
			// on the object's behaviours.
			m_active = value;
			if (value && m_inScene && activeInHierarchy) Engine.Activate(this);
		}

		public static GameObject Find(string name) {
			var parts = name.Trim('/').Split('/');
			foreach (var g in Engine.s_scene) {
				if (g.name != parts[0] || !g.activeInHierarchy) continue;
				var t = parts.Length == 1 ? g.m_transform : g.m_transform.Find(string.Join("/", parts.Skip(1)));
				if (t != null && t.m_go.activeInHierarchy) return t.m_go;
			}
			return null;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_go = this;
			m_components.Add(c);
			if (c is MonoBehaviour b && m_inScene && activeInHierarchy) Engine.Wake(b);
			return c;
		}

		public T GetComponent<T>() { foreach (var c in m_components) if (c is T t) return t; return default; }
		public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() { var l = new List<T>(); Collect(l); return l.ToArray(); }
		void Collect<T>(List<T> list) {
			if (!activeInHierarchy) return;
			list.AddRange(m_components.OfType<T>());
			foreach (var t in m_transform.m_children) t.m_go.Collect(list);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool found = false;
			foreach (var b in m_components.OfType<MonoBehaviour>().ToArray())
				found |= Engine.Call(b, methodName, value, true);
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object {
		internal GameObject m_go;
		public GameObject gameObject => m_go;
		public Transform transform => m_go.m_transform;
		public override string name { get => m_go.name; set => m_go.name = value; }
		public Renderer renderer => GetComponent<Renderer>();
		public Collider collider => GetComponent<Collider>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Camera camera => GetComponent<Camera>();
		public T GetComponent<T>() => m_go.GetComponent<T>();
		public T[] GetComponents<T>() => m_go.GetComponents<T>();
		public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>();
		public T GetComponentInParent<T>() {
			for (var t = transform; t != null; t = t.m_parent) { var c = t.m_go.GetComponent<T>(); if (c != null) return c; }
			return default;
		}
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
			m_go.SendMessage(methodName, value, options);
	}

	public class Behaviour : Component {
		internal bool m_enabled = true;
		public bool enabled {
			get => m_enabled;
			set {
				if (value == m_enabled) return;
				// Turning a behaviour off only clears the flag here, whereas Unity calls OnDisable
				// on it.
				m_enabled = value;
				if (value && this is MonoBehaviour b && b.m_awoken && m_go.m_inScene && m_go.activeInHierarchy) Engine.Call(b, "OnEnable");
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool m_awoken, m_started;
		public Coroutine StartCoroutine(IEnumerator routine) {
			var c = new Coroutine { m_owner = this, m_routine = routine };
			Engine.Step(c);
			if (!c.m_done) Engine.s_routines.Add(c);
			return c;
		}
		public static void print(object message) => Debug.Log(message);
	}

	public class ScriptableObject : Object {
		/// <summary>
		/// This stub only constructs the object, while Unity also calls Awake and OnEnable on the
		/// new instance.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
}
