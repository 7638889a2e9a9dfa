/*
 * One debug gizmo entry, colour, two points and optional text, drawn by Map.
 */
using UnityEngine;

public class DbgGizmoItem {
	public Vector3 A,B;
	public Color color;
	public string text;
	public DbgGizmoItem(Color color,Vector3 A,Vector3 B,string text = ""){
		this.color = color;
		this.A = A;
		this.B = B;
		this.text = text;
	}
}
