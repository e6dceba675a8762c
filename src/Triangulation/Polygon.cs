using System.Collections.Generic;
using UnityEngine;

namespace Triangulation {
  /// <summary>
  /// A simple polygon's outline, in order, of either winding. The last point joins the first.
  /// </summary>
  public class Polygon {
    private readonly List<Vector2> points;

    public Polygon(IEnumerable<Vector2> points) {
      this.points = new List<Vector2>(points);
    }

    public IList<Vector2> Points {
      get {
        return points.AsReadOnly();
      }
    }

    /// <summary>
    /// Twice the signed area: positive when the outline runs counter-clockwise (y up).
    /// </summary>
    public double DoubleSignedArea {
      get {
        double sum = 0.0;
        for (int i = 0; i < points.Count; i++) {
          Vector2 a = points[i];
          Vector2 b = points[(i + 1) % points.Count];
          sum += (double)a.x * b.y - (double)b.x * a.y;
        }
        return sum;
      }
    }
  }
}
