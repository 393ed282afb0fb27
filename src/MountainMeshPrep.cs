using UnityEngine;

/// <summary>
/// Prepares a template mesh's data for MountainMeshMangler, which takes each array and sets it to
/// null.
/// </summary>
public static class MountainMeshPrep {
	public static Vector3[] vertices;
	public static int[] triangles;
	public static Vector2[] uv;
	public static Vector3[] normals;
	public static bool complete;

	public static void Begin(Mesh mesh, AnimationCurve blend) {
		vertices = mesh.vertices;
		triangles = mesh.triangles;
		uv = mesh.uv;
		normals = mesh.normals;
		complete = true;
	}
}
