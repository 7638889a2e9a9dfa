/*
 * Gizmo drawing helpers: circles built from line segments, arrows with a triangular head and a
 * crossbar at the tail, and text overloads that pass a transform's position and default styling
 * down to the position-based overload.
 */
using UnityEngine;

public class ToolsGizmo 
{

    public static void DrawCircle(Vector3 pos, float radius)
    {
        DrawCircle(pos, radius, 16);
    }


    /// <summary>
    /// Draws a closed polygon in the XY plane. With steps 4, the corners sit at 0, 90, 180 and 270
    /// degrees, giving a square.
    /// </summary>
    public static void DrawCircle(Vector3 pos, float radius, int steps)
    {
        for (int i = 0; i < steps; i++)
        {
            float f1 = (float)i / (float)steps * Mathf.PI*2f;
            float f2 = (float)(i + 1) / (float)steps * Mathf.PI*2f;

            Vector3 a = pos + new Vector3(Mathf.Cos(f1) * radius, Mathf.Sin(f1) * radius);
            Vector3 b = pos + new Vector3(Mathf.Cos(f2) * radius, Mathf.Sin(f2) * radius);

            Gizmos.DrawLine(a, b);
        }
    }

    public static void DrawArrow(Vector3 A, Vector3 B)
    {
        DrawArrow(A, B, 16, 8);
    }
    /// <summary>
    /// Draws the shaft, a triangle whose tip is at B with its base tip_Length back along the shaft
    /// and tip_Width to each side, and a crossbar across A.
    /// </summary>
    public static void DrawArrow(Vector3 A, Vector3 B, float tip_Length, float tip_Width)
    {

        float offset = 0f;
        // Because offset is zero, B is not moved.
        B += (A - B).normalized * offset;
        Gizmos.DrawLine(A, B);


        Vector3 n = (B - A).normalized;

        // Cross(n, n + (0,0,8)) equals 8·(n.y, -n.x, 0), a vector perpendicular to the shaft in
        // the XY plane. If A and B differ only in z, it is zero and the head collapses onto the
        // shaft.
        Vector3 T = Vector3.Cross(n, new Vector3(n.x, n.y, n.z + 8f)).normalized;
        Vector3 P = B + (n * -tip_Length) + (T * tip_Width);
        Vector3 Pw = B + (n * -tip_Length) - (T * tip_Width);

        Gizmos.DrawLine(B, P);
        Gizmos.DrawLine(P, Pw);
        Gizmos.DrawLine(Pw, B);


        Vector3 f = Vector3.Cross((A - B).normalized, new Vector3((A - B).x, (A - B).y, (A - B).z + 8f)).normalized;
        Vector3 s = A + (f * tip_Width);
        Vector3 sw = A - (f * tip_Width);
        Gizmos.DrawLine(s, sw);
    }

    public static void Text(Transform T, string text)
    {
        // Defaults are not bold, with a colour parsed from a 24-bit hex string.
        Text(T, text, false, ToolsColor.HexToColor_24bit("dddddd"));
    }

    public static void Text(Transform T, string text, bool isBold, Color color)
    {
        Text(T.position, text, isBold, color);
    }

    public static void Text(Vector3 pos, string text, bool isBold, Color color)
    {
    }

}
