using UnityEngine;

/// <summary>
/// 2D affine transform: scale, then rotation in radians, then translation. The bottom row is
/// always (0, 0, 1), so only the top two rows are kept.
/// </summary>
public struct Matrix3x3 {
    public float m00, m01, m02;
    public float m10, m11, m12;

    public static Matrix3x3 identity {
        get {
            Matrix3x3 m = new Matrix3x3();
            m.m00 = 1f;
            m.m11 = 1f;
            return m;
        }
    }

    public static Matrix3x3 TRS(Vector2 t, float rad, Vector2 s) {
        Matrix3x3 m = new Matrix3x3();
        m.SetRS(rad, s);
        m.SetT(t);
        return m;
    }

    public void SetT(Vector2 t) {
        m02 = t.x;
        m12 = t.y;
    }

    /// <summary>
    /// Sets the rotation with unit scale; the translation is kept.
    /// </summary>
    public void SetR(float rad) {
        SetRS(rad, Vector2.one);
    }

    public void SetRS(float rad, Vector2 s) {
        float c = Mathf.Cos(rad);
        float sn = Mathf.Sin(rad);
        m00 = c * s.x;
        m01 = -sn * s.y;
        m10 = sn * s.x;
        m11 = c * s.y;
    }

    public Vector2 MultiplyPoint(Vector2 p) {
        return new Vector2(m00 * p.x + m01 * p.y + m02, m10 * p.x + m11 * p.y + m12);
    }

    /// <summary>
    /// Replaces the box min..max with the axis-aligned box around its transformed corners.
    /// </summary>
    public void TransformBound(ref Vector2 min, ref Vector2 max) {
        Vector2 center = MultiplyPoint((min + max) * 0.5f);
        Vector2 extents = (max - min) * 0.5f;
        Vector2 r = new Vector2(Mathf.Abs(m00) * extents.x + Mathf.Abs(m01) * extents.y,
                                Mathf.Abs(m10) * extents.x + Mathf.Abs(m11) * extents.y);
        min = center - r;
        max = center + r;
    }
}
