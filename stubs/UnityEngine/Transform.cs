// Stand-in for the Unity engine API: Transform, a hierarchy of translate-rotate-scale nodes.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Vector3 m_pos, m_scale = Vector3.one;
		internal Quaternion m_rot = Quaternion.identity;
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		internal Transform() { }

		public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
		public Transform Find(string name) {
			var t = this;
			foreach (var part in name.Split('/')) {
				t = t.m_children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public Transform parent { get => m_parent; set => SetParent(value); }
		// Keeps the world pose, as Unity 4's parent setter does.
		public void SetParent(Transform p) {
			if ((object)p == m_parent) return;
			Vector3 pos = position, s = lossyScale;
			Quaternion rot = rotation;
			m_parent?.m_children.Remove(this);
			m_parent = p;
			p?.m_children.Add(this);
			position = pos;
			rotation = rot;
			m_scale = p == null ? s : Div(s, p.lossyScale);
			if (p != null && p.m_go.m_inScene != m_go.m_inScene) Engine.SetScene(m_go, p.m_go.m_inScene);
		}

		public Vector3 localPosition { get => m_pos; set => m_pos = value; }
		public Quaternion localRotation { get => m_rot; set => m_rot = value; }
		public Vector3 localScale { get => m_scale; set => m_scale = value; }
		public Vector3 position {
			get => m_parent == null ? m_pos : m_parent.TransformPoint(m_pos);
			set => m_pos = m_parent == null ? value : m_parent.InverseTransformPoint(value);
		}
		public Quaternion rotation {
			get => m_parent == null ? m_rot : m_parent.rotation * m_rot;
			set => m_rot = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}
		public Vector3 lossyScale => m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale);
		/// <summary>
		/// Read-only here; in Unity, setting right turns the transform to face that direction.
		/// </summary>
		public Vector3 right => rotation * Vector3.right;

		public Vector3 TransformPoint(Vector3 p) {
			for (var t = this; t != null; t = t.m_parent) p = t.m_pos + t.m_rot * Vector3.Scale(t.m_scale, p);
			return p;
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (m_parent != null) p = m_parent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(m_rot) * (p - m_pos), m_scale);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public void LookAt(Vector3 worldPosition) {
			var d = worldPosition - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d);
		}
		public void Rotate(Vector3 eulerAngles) => m_rot = m_rot * Quaternion.Euler(eulerAngles);

		static float Div(float a, float b) => b == 0 ? 0 : a / b;
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));
	}
}
