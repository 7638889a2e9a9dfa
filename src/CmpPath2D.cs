/*
 * Holds a 2D path for the editor, with settings for smoothing, bevel and offset. pathModified
 * builds a new path each time it is read, either bevelled or cloned, and then smoothed.
 * OnDrawGizmos draws that path in yellow and its offset copy in white, links matching points in
 * cyan, and marks the path's ends with a green A and a red B.
 */
using UnityEngine;

public class CmpPath2D : MonoBehaviour
{
	[SerializeField]
	public Path2D path = Path2D.CreateCircle(Vector2.zero, 32 );
	public float offset = 64;
	[Range(0, 1)]
	public float smooth = 0.5f;
	public bool isFixed = true;
	public Path2D.eAxis axis = Path2D.eAxis.xz;
    public bool isBeveled = false;
	[HideInInspector]
	public string svg = string.Empty;

	public Path2D pathModified
	{
		// Each read allocates and smooths a new path, so every use in OnDrawGizmos rebuilds it.
		get
		{
			Path2D path = null;

            if (isBeveled)
            {
                path = Path2D.CreateBevel(this.path, 4f);
                
            }
            else
            {
                path = this.path.Clone();
                
            }
            path.Smooth(smooth);
            return path;
		}
	}
		
	// Use this for initialization
	void Start()
	{
	    
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void ParseSvgShape( string svg)
	{
		Debug.Log("Parse svg");

		path = Path2D.ParseSvgShape(svg);

		Debug.Log("path: " + path.length);
	}


	void OnDrawGizmos()
	{
		Path2D pathOffsetPlus = Path2D.CreateOffset(pathModified, offset, isFixed);

		DrawGizmoPath(Color.yellow, pathModified); 	//basic path
		DrawGizmoPath(Color.white, pathOffsetPlus); 	//path +

        Gizmos.color = Color.cyan;
        // The offset path must have at least as many points as this path, because both are indexed
        // with the same i.
        for (int i = 0; i < pathModified.length; i++)
            {
            Vector3 posA = Get3D(pathModified[i]);
            Vector3 posB = Get3D(pathOffsetPlus[i]);
            Gizmos.DrawLine(posA, posB);
        }
	}

	private void DrawGizmoPath(Color color, Path2D path)
	{

        
        path.DrawGizmos(transform.position, Path2D.eAxis.xz, color); 
		Vector3 posA = new Vector3(path[0].x, 0, path[0].y);
		Vector3 posB = new Vector3(path[path.length - 1].x, 0, path[path.length - 1].y);

		Gizmos.color = Color.green;
		Gizmos.DrawCube(this.transform.position + posA, Vector3.one * 0.5f);
		ToolsGizmo.Text(posA, "A", true, Color.green);

		Gizmos.color = Color.red;
		Gizmos.DrawCube(this.transform.position + posB, Vector3.one * 0.5f);
		ToolsGizmo.Text(posB, "B", true, Color.red);
	}

	private Vector3 Get3D( Vector2 pos)
	{
        // Path x maps to world x and path y to world z, relative to this object's position.
        return this.transform.position + new Vector3(pos.x, 0, pos.y);
        
	}

}
