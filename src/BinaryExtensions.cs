/*
 * Each Write overload has a Read method that takes the same fields in the same order, and every
 * float is a 4-byte single. Files stay readable only while the two sides match field for field.
 * All four array types share WriteArray and ReadArray, and textures and Lerpers have their own
 * pair.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Writes and reads engine values in save files. Arrays are a count then the items, a null array
/// a count of -1.
/// </summary>
public static class BinaryExtensions {
	public static void Write(this BinaryWriter w, Vector2 v) {
		w.Write(v.x); w.Write(v.y);
	}

	public static void Write(this BinaryWriter w, Vector3 v) {
		w.Write(v.x); w.Write(v.y); w.Write(v.z);
	}

	public static void Write(this BinaryWriter w, Quaternion q) {
		w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w);
	}

	public static void Write(this BinaryWriter w, Color c) {
		w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a);
	}

	public static void Write(this BinaryWriter w, Vector3[] a) {
		// T is inferred from the array as Vector3, so w.Write binds to the Vector3 extension
		// overload, not to a BinaryWriter method.
		WriteArray(w, a, w.Write);
	}

	public static void Write(this BinaryWriter w, Vector2[] a) {
		WriteArray(w, a, w.Write);
	}

	public static void Write(this BinaryWriter w, int[] a) {
		WriteArray(w, a, w.Write);
	}

	public static void Write(this BinaryWriter w, Color[] a) {
		WriteArray(w, a, w.Write);
	}

	static void WriteArray<T>(BinaryWriter w, T[] a, System.Action<T> write) {
		// -1 lets a null array be told apart from an empty one, which has a count of 0.
		w.Write(a == null ? -1 : a.Length);
		if (a != null) foreach (var v in a) write(v);
	}

	static T[] ReadArray<T>(BinaryReader r, System.Func<T> read) {
		int n = r.ReadInt32();
		// Any negative count, not only -1, comes back as null.
		if (n < 0) return null;
		var a = new T[n];
		for (int i = 0; i < n; i++) a[i] = read();
		return a;
	}

	/// <summary>
	/// Width and height, then every pixel's colour; a null texture is a width of -1.
	/// </summary>
	public static void WriteTexture2D(this BinaryWriter w, Texture2D t) {
		if (t == null) { w.Write(-1); return; }
		w.Write(t.width);
		w.Write(t.height);
		// GetPixels gives a row-by-row array of 16 bytes per colour: a 2×2 texture takes 8 header
		// bytes plus 64.
		foreach (var c in t.GetPixels()) w.Write(c);
	}

	public static void WriteLerper(this BinaryWriter w, Lerper l) {
		// The easing goes first as an int, since ReadLerper needs it for the constructor before it
		// reads the four floats.
		w.Write((int)l.easing);
		w.Write(l.from); w.Write(l.to); w.Write(l.duration); w.Write(l.elapsed);
	}

	public static Vector2 ReadVector2(this BinaryReader r) {
		return new Vector2(r.ReadSingle(), r.ReadSingle());
	}

	public static Vector3 ReadVector3(this BinaryReader r) {
		return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
	}

	public static Quaternion ReadQuaternion(this BinaryReader r) {
		return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
	}

	public static Color ReadColor(this BinaryReader r) {
		return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
	}

	public static Vector3[] ReadVector3Array(this BinaryReader r) {
		return ReadArray(r, r.ReadVector3);
	}

	public static Vector2[] ReadVector2Array(this BinaryReader r) {
		return ReadArray(r, r.ReadVector2);
	}

	public static int[] ReadIntArray(this BinaryReader r) {
		return ReadArray(r, r.ReadInt32);
	}

	public static Color[] ReadColorArray(this BinaryReader r) {
		return ReadArray(r, r.ReadColor);
	}

	/// <summary>
	/// size is the size the caller expects; the texture takes the size the file gives.
	/// </summary>
	public static Texture2D ReadTexture2D(this BinaryReader r, Vector2 size) {
		int width = r.ReadInt32();
		if (width < 0) return null;
		// The width is read first, then the height inside this call, in the order WriteTexture2D
		// wrote them.
		var t = new Texture2D(width, r.ReadInt32());
		var pixels = new Color[width * t.height];
		for (int i = 0; i < pixels.Length; i++) pixels[i] = r.ReadColor();
		t.SetPixels(pixels);
		// Apply commits the SetPixels result to the texture.
		t.Apply();
		return t;
	}

	public static Lerper ReadLerper(this BinaryReader r) {
		var l = new Lerper((EasingType)r.ReadInt32());
		l.from = r.ReadSingle(); l.to = r.ReadSingle(); l.duration = r.ReadSingle(); l.elapsed = r.ReadSingle();
		return l;
	}
}
