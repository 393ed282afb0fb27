using UnityEngine;

/// <summary>
/// Prepares a template mesh's data for MountainMeshMangler, which takes each array and sets it to
/// null. Begin does the work at once, so complete is true when it returns.
/// </summary>
public static class MountainMeshPrep {
	public static Vector3[] vertices;
	public static int[] triangles;
	public static Vector2[] uv;
	public static Vector3[] normals;
	public static bool complete;

	/// <summary>
	/// The first noise pass, as applyPerlin does the second: each height is blended toward noise
	/// times the template's top (or bottom, below 0) by the curve at its fraction of the way there.
	/// </summary>
	public static void Begin(Mesh mesh, AnimationCurve blend) {
		Bounds b = mesh.bounds;
		Vector3[] v = mesh.vertices;
		int offset = Random.Range(-100000, 100000);
		for (int i = 0; i < v.Length; i++) {
			int x = (int)CoolStuff.Map(v[i].x, b.min.x, b.max.x, 0, 511);
			int z = (int)CoolStuff.Map(v[i].z, b.min.z, b.max.z, 0, 511);
			float extreme = v[i].y > 0 ? b.max.y : b.min.y;
			float k = blend.Evaluate(v[i].y / extreme);
			v[i].y = 0.6f * CoolStuff.getPerlin(x + offset, z + offset, 4, 2, 0.5f) * extreme * k + v[i].y * (1 - k);
		}
		vertices = v;
		triangles = mesh.triangles;
		uv = mesh.uv;
		normals = mesh.normals;
		complete = true;
	}
}
