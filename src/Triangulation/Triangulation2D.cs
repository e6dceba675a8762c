using System;
using System.Collections.Generic;
using UnityEngine;

namespace Triangulation {
  /// <summary>
  /// Cuts a simple polygon into triangles by ear clipping.
  /// </summary>
  public static class Triangulation2D {
    /// <summary>
    /// Returns triangles that cover the polygon, each with the outline's winding. Repeated points
    /// and straight-through corners are skipped. Throws ApplicationException for fewer than three
    /// distinct points, a zero area, or an outline that cannot be cut (one that crosses itself).
    /// </summary>
    public static List<Vector2[]> Triangulate(Polygon polygon) {
      List<Vector2> ring = new List<Vector2>();
      foreach (Vector2 p in polygon.Points) {
        if (ring.Count == 0 || !Same(ring[ring.Count - 1], p)) {
          ring.Add(p);
        }
      }
      while (ring.Count > 1 && Same(ring[0], ring[ring.Count - 1])) {
        ring.RemoveAt(ring.Count - 1);
      }
      if (ring.Count < 3) {
        throw new ApplicationException(string.Format("A polygon needs at least three distinct points, this one has {0}.", ring.Count));
      }

      double area = new Polygon(ring).DoubleSignedArea;
      if (Math.Abs(area) <= double.Epsilon) {
        throw new ApplicationException("The polygon has no area.");
      }
      // Clipping works on a counter-clockwise ring; a clockwise outline is walked backwards and its
      // triangles are turned back at the end.
      bool clockwise = area < 0.0;
      if (clockwise) {
        ring.Reverse();
      }

      List<Vector2[]> result = new List<Vector2[]>();
      List<Vector2> remaining = new List<Vector2>(ring);
      int failures = 0;
      int index = 0;
      while (remaining.Count > 3) {
        if (failures > remaining.Count) {
          throw new ApplicationException("The outline cannot be cut into triangles; it may cross itself.");
        }
        int count = remaining.Count;
        index %= count;
        Vector2 prev = remaining[(index + count - 1) % count];
        Vector2 current = remaining[index];
        Vector2 next = remaining[(index + 1) % count];
        double cross = Cross(prev, current, next);
        if (Math.Abs(cross) <= Tolerance(prev, current, next)) {
          // A straight-through corner adds no area; dropping it keeps the outline the same.
          if (Dot(prev, current, next) > 0.0) {
            remaining.RemoveAt(index);
            failures = 0;
            continue;
          }
          // A spike that turns straight back: try another corner.
          index++;
          failures++;
          continue;
        }
        if (cross > 0.0 && IsEar(remaining, index, prev, current, next)) {
          result.Add(new Vector2[] { prev, current, next });
          remaining.RemoveAt(index);
          failures = 0;
          continue;
        }
        index++;
        failures++;
      }
      if (remaining.Count == 3) {
        double cross = Cross(remaining[0], remaining[1], remaining[2]);
        if (cross < 0.0 && Math.Abs(cross) > Tolerance(remaining[0], remaining[1], remaining[2])) {
          throw new ApplicationException("The outline cannot be cut into triangles; it may cross itself.");
        }
        if (cross > 0.0) {
          result.Add(new Vector2[] { remaining[0], remaining[1], remaining[2] });
        }
      }
      if (result.Count == 0) {
        throw new ApplicationException("The polygon has no area.");
      }

      if (clockwise) {
        foreach (Vector2[] triangle in result) {
          Vector2 swap = triangle[1];
          triangle[1] = triangle[2];
          triangle[2] = swap;
        }
      }
      return result;
    }

    /// <summary>
    /// A convex corner is an ear when no other corner of the ring lies inside or on its triangle.
    /// </summary>
    private static bool IsEar(List<Vector2> ring, int index, Vector2 a, Vector2 b, Vector2 c) {
      int count = ring.Count;
      for (int i = 0; i < count; i++) {
        if (i == index || i == (index + count - 1) % count || i == (index + 1) % count) {
          continue;
        }
        Vector2 p = ring[i];
        if (Same(p, a) || Same(p, b) || Same(p, c)) {
          // Where the outline touches itself at a corner, that point does not block the ear.
          continue;
        }
        if (InsideOrOn(p, a, b, c)) {
          return false;
        }
      }
      return true;
    }

    private static bool InsideOrOn(Vector2 p, Vector2 a, Vector2 b, Vector2 c) {
      double d1 = Cross(a, b, p);
      double d2 = Cross(b, c, p);
      double d3 = Cross(c, a, p);
      double tolerance = -1e-9 * Math.Max(1.0, Math.Abs(Cross(a, b, c)));
      return d1 >= tolerance && d2 >= tolerance && d3 >= tolerance;
    }

    /// <summary>
    /// Twice the signed area of the triangle a, b, c: positive when it turns left.
    /// </summary>
    private static double Cross(Vector2 a, Vector2 b, Vector2 c) {
      return ((double)b.x - a.x) * ((double)c.y - a.y) - ((double)b.y - a.y) * ((double)c.x - a.x);
    }

    /// <summary>
    /// Dot product of b - a with c - b: positive when the path goes straight on at b, negative
    /// when it turns straight back.
    /// </summary>
    private static double Dot(Vector2 a, Vector2 b, Vector2 c) {
      return ((double)b.x - a.x) * ((double)c.x - b.x) + ((double)b.y - a.y) * ((double)c.y - b.y);
    }

    private static double Tolerance(Vector2 a, Vector2 b, Vector2 c) {
      double ab = Math.Sqrt(((double)b.x - a.x) * ((double)b.x - a.x) + ((double)b.y - a.y) * ((double)b.y - a.y));
      double bc = Math.Sqrt(((double)c.x - b.x) * ((double)c.x - b.x) + ((double)c.y - b.y) * ((double)c.y - b.y));
      return 1e-9 * Math.Max(1.0, ab * bc);
    }

    private static bool Same(Vector2 a, Vector2 b) {
      return Math.Abs(a.x - b.x) <= 1e-7f && Math.Abs(a.y - b.y) <= 1e-7f;
    }
  }
}
