// Stand-in for the Bezier curve components (BezierCurve, BezierPoint): a curve made of the
// BezierPoint children of its object, in child order; each pair of neighbours is a cubic Bezier
// segment from a point through its handle2, the next point's handle1, to the next point.
using System.Collections.Generic;
using UnityEngine;

public class BezierPoint : MonoBehaviour
{
    Vector3 h1, h2;

    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Vector3 localPosition { get => transform.localPosition; set => transform.localPosition = value; }

    // Handles are offsets in the point's own space; the two handles of a point are connected
    // (setting one mirrors the other), so the curve passes through the point smoothly.
    public Vector3 handle1 { get => h1; set { h1 = value; h2 = -value; } }
    public Vector3 handle2 { get => h2; set { h2 = value; h1 = -value; } }
    public Vector3 globalHandle1 => transform.TransformPoint(h1);
    public Vector3 globalHandle2 => transform.TransformPoint(h2);
}

public class BezierCurve : MonoBehaviour
{
    BezierPoint[] points;
    float[] lengths;
    float length;

    public BezierPoint[] GetAnchorPoints()
    {
        if (points == null)
        {
            var list = new List<BezierPoint>();
            foreach (Transform child in transform)
            {
                var p = child.GetComponent<BezierPoint>();
                if (p != null) list.Add(p);
            }
            points = list.ToArray();
        }
        return points;
    }

    // Call after moving points or handles: lengths (and the point list) are worked out again.
    public void SetDirty()
    {
        points = null;
        lengths = null;
    }

    // The world position at t (0..1) along the whole curve; segments share t by their length.
    public Vector3 GetPointAt(float t)
    {
        BezierPoint[] pts = GetAnchorPoints();
        if (pts.Length == 0) return transform.position;
        if (pts.Length == 1 || t <= 0f) return pts[0].position;
        int segments = pts.Length - 1;
        if (t >= 1f) return pts[segments].position;
        if (lengths == null)
        {
            lengths = new float[segments];
            length = 0f;
            for (int i = 0; i < segments; i++) length += lengths[i] = SegmentLength(pts[i], pts[i + 1]);
        }
        float at = t * length;
        for (int i = 0; i < segments; i++)
        {
            if (at <= lengths[i] || i == segments - 1)
                return GetPoint(pts[i], pts[i + 1], lengths[i] > 0f ? Mathf.Clamp01(at / lengths[i]) : 0f);
            at -= lengths[i];
        }
        return pts[pts.Length - 1].position;
    }

    static Vector3 GetPoint(BezierPoint p1, BezierPoint p2, float t)
    {
        Vector3 a = p1.position, b = p1.globalHandle2, c = p2.globalHandle1, d = p2.position;
        float u = 1f - t;
        return a * (u * u * u) + b * (3f * u * u * t) + c * (3f * u * t * t) + d * (t * t * t);
    }

    static float SegmentLength(BezierPoint p1, BezierPoint p2, int steps = 16)
    {
        float sum = 0f;
        Vector3 last = p1.position;
        for (int i = 1; i <= steps; i++)
        {
            Vector3 next = GetPoint(p1, p2, i / (float)steps);
            sum += (next - last).magnitude;
            last = next;
        }
        return sum;
    }
}
