using UnityEngine;

public static class MeshExtentions
{
	/// <summary>
	/// Adds the vertices, uvs, vertex colours and triangles of add to mesh; into a new mesh this
	/// makes a copy. A side that lacks uvs or colours gets zero uvs and white for them.
	/// </summary>
	public static void AppendMesh(Mesh mesh, Mesh add)
	{
		Vector3[] verticesA = mesh.vertices;
		Vector3[] verticesB = add.vertices;
		int countA = verticesA.Length;
		int countB = verticesB.Length;

		Vector2[] uv = Join(mesh.uv, countA, add.uv, countB, Vector2.zero);
		Color[] colors = Join(mesh.colors, countA, add.colors, countB, Color.white);

		int[] trianglesA = mesh.triangles;
		int[] trianglesB = add.triangles;
		int[] triangles = new int[trianglesA.Length + trianglesB.Length];
		trianglesA.CopyTo(triangles, 0);
		for (int i = 0; i < trianglesB.Length; i++)
			triangles[trianglesA.Length + i] = trianglesB[i] + countA;

		Vector3[] vertices = new Vector3[countA + countB];
		verticesA.CopyTo(vertices, 0);
		verticesB.CopyTo(vertices, countA);

		mesh.vertices = vertices;
		if (uv != null) mesh.uv = uv;
		if (colors != null) mesh.colors = colors;
		mesh.triangles = triangles;
	}

	/// <summary>
	/// Gives every vertex of the mesh the same colour.
	/// </summary>
	public static void SetVertexColor(this Mesh mesh, Color color)
	{
		Color[] colors = new Color[mesh.vertices.Length];
		for (int i = 0; i < colors.Length; i++)
			colors[i] = color;
		mesh.colors = colors;
	}

	// Per-vertex values of both meshes in a row; null when neither mesh has any.
	static T[] Join<T>(T[] a, int countA, T[] b, int countB, T fill)
	{
		bool hasA = a != null && a.Length == countA && countA > 0;
		bool hasB = b != null && b.Length == countB && countB > 0;
		if (!hasA && !hasB) return null;

		T[] joined = new T[countA + countB];
		for (int i = 0; i < countA; i++) joined[i] = hasA ? a[i] : fill;
		for (int i = 0; i < countB; i++) joined[countA + i] = hasB ? b[i] : fill;
		return joined;
	}
}
