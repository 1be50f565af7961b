using UnityEngine;

public static class DebugExtension {
    /// <summary>
    /// Draws the closed outline through the first n points, and a circle of the given radius
    /// around each point when the radius is not zero (circles, capsules, rounded boxes).
    /// </summary>
    public static void DrawPolygon2D(Vector2[] pts, int n, Color c, float radius) {
        for (int i = 0; i < n; i++) {
            Debug.DrawLine(pts[i], pts[(i + 1) % n], c);
            if (radius > 0f) {
                for (int k = 0; k < 16; k++) {
                    float a0 = k * Mathf.PI / 8f;
                    float a1 = (k + 1) * Mathf.PI / 8f;
                    Debug.DrawLine(pts[i] + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * radius,
                                   pts[i] + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * radius, c);
                }
            }
        }
    }
}
