using System.Collections.Generic;
using UnityEngine;

public partial class PolygonTerrain {
  /// <summary>
  /// Where the line through a and b crosses the line through c and d. False, with hit left at zero,
  /// when the lines are parallel or a pair of points coincides.
  /// </summary>
  private static bool IntersectLines(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 hit) {
    hit = Vector2.zero;
    float abX = b.x - a.x;
    float abY = b.y - a.y;
    float cdX = d.x - c.x;
    float cdY = d.y - c.y;
    double denominator = (double)abX * cdY - (double)abY * cdX;
    double lengths = System.Math.Sqrt(((double)abX * abX + (double)abY * abY) * ((double)cdX * cdX + (double)cdY * cdY));
    // Relative test: the sine of the angle between the lines is below 1e-6.
    if (lengths <= 0.0 || System.Math.Abs(denominator) <= lengths * 1e-6) {
      return false;
    }
    double t = ((double)(c.x - a.x) * cdY - (double)(c.y - a.y) * cdX) / denominator;
    hit = new Vector2((float)(a.x + t * abX), (float)(a.y + t * abY));
    return true;
  }

  /// <summary>
  /// Collects triangles into submeshes and builds a Mesh from them: one vertex per triangle corner
  /// with its uv, the corner's weight in the alpha of the vertex colour, and one triangle list per
  /// submesh.
  /// </summary>
  private class MeshFactory {
    private readonly Transform transform;
    private readonly List<Vector3> vertices = new List<Vector3>();
    private readonly List<Vector2> uvs = new List<Vector2>();
    private readonly List<Color> colors = new List<Color>();
    private readonly List<int>[] triangles;

    public MeshFactory(int submeshCount, Transform transform) {
      this.transform = transform;
      triangles = new List<int>[submeshCount];
      for (int i = 0; i < submeshCount; i++) {
        triangles[i] = new List<int>();
      }
    }

    /// <summary>
    /// Each array holds one triangle. Corners are ordered so the triangle faces the camera
    /// (clockwise as seen from -z, after the transform's scale), whatever the outline's winding.
    /// </summary>
    public void AddTriangles(int submesh, List<Vector3[]> positions, Transform transform, List<float[]> weights, List<Vector2[]> uvs) {
      Transform t = transform != null ? transform : this.transform;
      bool mirrored = false;
      if (t != null) {
        Vector3 scale = t.lossyScale;
        mirrored = scale.x * scale.y < 0f;
      }
      List<int> list = triangles[submesh];
      for (int i = 0; i < positions.Count; i++) {
        Vector3[] p = positions[i];
        float cross = (p[1].x - p[0].x) * (p[2].y - p[0].y) - (p[1].y - p[0].y) * (p[2].x - p[0].x);
        bool counterClockwise = mirrored ? cross < 0f : cross > 0f;
        int[] order = counterClockwise ? new int[] { 0, 2, 1 } : new int[] { 0, 1, 2 };
        foreach (int corner in order) {
          list.Add(vertices.Count);
          vertices.Add(p[corner]);
          this.uvs.Add(uvs[i][corner]);
          colors.Add(new Color(1f, 1f, 1f, weights[i][corner]));
        }
      }
    }

    public Mesh ProduceMesh(string name) {
      Mesh mesh = new Mesh();
      mesh.name = name;
      mesh.vertices = vertices.ToArray();
      mesh.uv = uvs.ToArray();
      mesh.colors = colors.ToArray();
      mesh.subMeshCount = triangles.Length;
      for (int i = 0; i < triangles.Length; i++) {
        mesh.SetTriangles(triangles[i].ToArray(), i);
      }
      return mesh;
    }
  }
}
