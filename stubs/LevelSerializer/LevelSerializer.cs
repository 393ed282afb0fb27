// Stands in for the level serializer asset: saves and restores the scene's objects and marked fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The file holds every active scene object, parents before children: its name, its parent's
/// index in the file (-1 for a root), its local pose, then each component but the Transform with
/// its fields. The fields are those marked SerializeThis, plus the public ones unless the class is
/// marked DoNotSerializePublic or the field DoNotSerialize; fields holding engine objects or
/// delegates are skipped. Plain classes and structs are written field by field.
/// </summary>
public static class LevelSerializer {
	const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	public static bool IsDeserializing { get; private set; }

	public static void SerializeLevelToFile(string filename) {
		List<Transform> objects = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null && t.gameObject.activeInHierarchy).ToList();
		Dictionary<Transform, int> indices = new Dictionary<Transform, int>();
		for (int i = 0; i < objects.Count; i++) {
			indices[objects[i]] = i;
			foreach (Transform child in objects[i])
				if (child.gameObject.activeInHierarchy)
					objects.Add(child);
		}
		using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(Application.persistentDataPath, filename)))) {
			writer.Write(objects.Count);
			foreach (Transform t in objects) {
				writer.Write(t.name);
				writer.Write(t.parent == null ? -1 : indices[t.parent]);
				Write(writer, typeof(Vector3), t.localPosition);
				Write(writer, typeof(Quaternion), t.localRotation);
				Write(writer, typeof(Vector3), t.localScale);
				Component[] components = t.GetComponents<Component>().Where(c => !(c is Transform)).ToArray();
				writer.Write(components.Length);
				foreach (Component c in components) {
					writer.Write(c.GetType().AssemblyQualifiedName);
					foreach (FieldInfo f in Fields(c.GetType()))
						Write(writer, f.FieldType, f.GetValue(c));
				}
			}
		}
	}

	/// <summary>Each saved object is matched to a scene object of its name under its restored parent
	/// that no earlier record took; if there is none, the Resources prefab of its name (without
	/// "(Clone)") is instantiated there; with neither, it and its children are skipped. Fields are
	/// restored onto the components the object has. Afterwards each restored object is sent
	/// OnDeserialized.</summary>
	public static void LoadSavedLevelFromFile(string filename) {
		IsDeserializing = true;
		GameObject[] prefabs = Resources.LoadAll<GameObject>("");
		List<GameObject> restored = new List<GameObject>();
		HashSet<GameObject> taken = new HashSet<GameObject>();
		using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(Application.persistentDataPath, filename)))) {
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++) {
				string name = reader.ReadString();
				int parentIndex = reader.ReadInt32();
				Transform parent = parentIndex < 0 ? null : restored[parentIndex]?.transform;
				GameObject go = null;
				if (parentIndex < 0 || parent != null) {
					IEnumerable<Transform> candidates = parent != null ? parent.Cast<Transform>() : UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
					Transform found = candidates.FirstOrDefault(t => t.name == name && !taken.Contains(t.gameObject));
					GameObject prefab = prefabs.FirstOrDefault(p => p.name == name.Replace("(Clone)", string.Empty));
					if (found != null) {
						go = found.gameObject;
					} else if (prefab != null) {
						go = (GameObject)UnityEngine.Object.Instantiate(prefab);
						go.name = name;
						go.transform.parent = parent;
					}
				}
				restored.Add(go);
				object position = Read(reader, typeof(Vector3), null), rotation = Read(reader, typeof(Quaternion), null), scale = Read(reader, typeof(Vector3), null);
				if (go != null) {
					taken.Add(go);
					go.transform.localPosition = (Vector3)position;
					go.transform.localRotation = (Quaternion)rotation;
					go.transform.localScale = (Vector3)scale;
				}
				int components = reader.ReadInt32();
				for (int c = 0; c < components; c++) {
					Type type = Type.GetType(reader.ReadString());
					Component component = go == null ? null : go.GetComponent(type);
					foreach (FieldInfo f in Fields(type)) {
						object value = Read(reader, f.FieldType, component == null ? null : f.GetValue(component));
						if (component != null) f.SetValue(component, value);
					}
				}
			}
		}
		foreach (GameObject go in restored)
			if (go != null) go.SendMessage("OnDeserialized", null, SendMessageOptions.DontRequireReceiver);
		IsDeserializing = false;
	}

	static bool Marked(MemberInfo member, string attribute) {
		return member.GetCustomAttributes(true).Any(a => a.GetType().Name == attribute || a.GetType().Name == attribute + "Attribute");
	}

	/// <summary>A component's saved fields, its own and its base classes' up to the engine's.</summary>
	static IEnumerable<FieldInfo> Fields(Type type) {
		bool publics = !Marked(type, "DoNotSerializePublic");
		for (Type t = type; t != null && t.Namespace != "UnityEngine"; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Instance))
				if (Storable(f.FieldType) && (Marked(f, "SerializeThis") || (publics && f.IsPublic && !Marked(f, "DoNotSerialize"))))
					yield return f;
	}

	static bool Storable(Type t) {
		if (t.IsArray)
			return Storable(t.GetElementType());
		return t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.Namespace == null || !t.Namespace.StartsWith("System"))
			&& !typeof(UnityEngine.Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract;
	}

	/// <summary>A plain class's or struct's fields, its own and its base classes'.</summary>
	static IEnumerable<FieldInfo> PlainFields(Type type) {
		for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(Instance))
				if (Storable(f.FieldType))
					yield return f;
	}

	static void Write(BinaryWriter writer, Type t, object value) {
		if (t.IsEnum) {
			writer.Write(Convert.ToInt64(value));
		} else if (t.IsPrimitive) {
			writer.Write(Convert.ToDouble(value));
		} else if (!t.IsValueType && value == null) {
			writer.Write(false);
		} else {
			if (!t.IsValueType)
				writer.Write(true);
			if (t == typeof(string)) {
				writer.Write((string)value);
			} else if (t.IsArray) {
				Array array = (Array)value;
				for (int d = 0; d < array.Rank; d++)
					writer.Write(array.GetLength(d));
				foreach (object element in array)
					Write(writer, t.GetElementType(), element);
			} else {
				foreach (FieldInfo f in PlainFields(t))
					Write(writer, f.FieldType, f.GetValue(value));
			}
		}
	}

	/// <summary>Reads a value of type t; a plain class's fields go into existing when there is one.</summary>
	static object Read(BinaryReader reader, Type t, object existing) {
		if (t.IsEnum)
			return Enum.ToObject(t, reader.ReadInt64());
		if (t.IsPrimitive)
			return Convert.ChangeType(reader.ReadDouble(), t);
		if (!t.IsValueType && !reader.ReadBoolean())
			return null;
		if (t == typeof(string))
			return reader.ReadString();
		if (t.IsArray) {
			int[] lengths = new int[t.GetArrayRank()];
			for (int d = 0; d < lengths.Length; d++)
				lengths[d] = reader.ReadInt32();
			Array array = Array.CreateInstance(t.GetElementType(), lengths);
			int[] index = new int[lengths.Length];
			for (int i = 0; i < array.Length; i++) {
				for (int d = lengths.Length - 1, rest = i; d >= 0; rest /= lengths[d], d--)
					index[d] = rest % lengths[d];
				array.SetValue(Read(reader, t.GetElementType(), null), index);
			}
			return array;
		}
		object value = existing ?? Activator.CreateInstance(t, true);
		foreach (FieldInfo f in PlainFields(t))
			f.SetValue(value, Read(reader, f.FieldType, f.GetValue(value)));
		return value;
	}
}
