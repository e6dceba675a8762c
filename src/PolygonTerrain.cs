/*
 * Builds this object's mesh from an editable 2D outline. The outline is triangulated into the
 * interior slot of a MeshFactory, then each Displacement adds strips of quads along runs of edges
 * that face its direction, with one factory slot per displacement. Update drives the work,
 * rebuilding only when no mesh exists or the polygon is flagged Modified, after first matching
 * each vertex's offset array to the Displacements count. In the editor outside play mode it also
 * fetches components and restores a default triangle. The outline can be copied to a
 * PolygonCollider2D after each rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public partial class PolygonTerrain : MonoBehaviour {
  public bool AutoExportToCollider;
  private MeshFilter _filter;
  private PolygonCollider2D _collider2D;
  /// <summary>
  /// Set once a failed triangulation has been logged, so later failures stay silent; a successful
  /// rebuild clears it.
  /// </summary>
  private bool didShowWarning;
  /// <summary>
  /// Default strip: with S 0 there is no inner band, and E -0.25 at angle 0 gives a band reaching
  /// 0.25 units below each rightward-running edge, pushed to z -0.01.
  /// </summary>
  public Displacement[] Displacements = new Displacement[] { new Displacement(0f, -0.25f, -0.01f, true, false, 0f) };
  [ReadOnlyInInspector]
  [SerializeField]
  public EditablePolygon Polygon = new EditablePolygon();

  /// <summary>
  /// Each displacement is copied through Clone; the polygon, with its vertices cloned, is copied
  /// only when copyPolygon is set.
  /// </summary>
  public void CopyFrom(PolygonTerrain copyFrom, bool copyPolygon) {
    Displacements = new Displacement[copyFrom.Displacements.Length];
    for (int i = 0; i < Displacements.Length; i++) {
      Displacements[i] = copyFrom.Displacements[i].Clone();
    }
    if (copyPolygon) {
      Polygon.CopyFrom(copyFrom.Polygon, copyPolygon);
    }
  }

  private void Start() {
    _filter = GetComponent<MeshFilter>();
    _collider2D = GetComponent<PolygonCollider2D>();
    // Fewer than three vertices cannot be triangulated, so the outline is replaced by a default
    // triangle.
    if (Polygon.VertexCount < 3) {
      Polygon.Vertices.Clear();
      Polygon.AppendVertex(new Vector2(0f, 1f));
      Polygon.AppendVertex(new Vector2(1f, -1f));
      Polygon.AppendVertex(new Vector2(-1f, -1f));
    }
  }

  public void Update() {
    if (Application.isEditor && !Application.isPlaying) {
      if (_filter == null) {
        _filter = GetComponent<MeshFilter>();
      }
      if (_collider2D == null) {
        _collider2D = GetComponent<PolygonCollider2D>();
      }
      // A missing or degenerate outline gets the same default triangle as in Start.
      if (Polygon == null) {
        Polygon = new EditablePolygon();
        Polygon.AppendVertex(new Vector2(0f, 1f));
        Polygon.AppendVertex(new Vector2(1f, -1f));
        Polygon.AppendVertex(new Vector2(-1f, -1f));
      }
      if (Polygon.VertexCount < 3) {
        Polygon.Vertices.Clear();
        Polygon.AppendVertex(new Vector2(0f, 1f));
        Polygon.AppendVertex(new Vector2(1f, -1f));
        Polygon.AppendVertex(new Vector2(-1f, -1f));
      }
    }
    // Keeps every vertex's DisplacementOffsets the same length as Displacements, since
    // ProcessPolygon indexes them by displacement number.
    if (Displacements.Length != Polygon.DisplacementCount) {
      Polygon.ChangeDisplacementCount(Displacements.Length);
    }
    // Nothing to rebuild when a mesh exists and no edit has flagged the polygon.
    if (_filter.sharedMesh != null && !Polygon.Modified) {
      return;
    }
    ProcessPolygon();
    // Cleared even when triangulation failed, so if a mesh already exists the next retry waits for
    // the next edit.
    Polygon.Modified = false;
    if (AutoExportToCollider && _collider2D != null) {
      Polygon.ExportToCollider(_collider2D);
    }
  }

  /// <summary>
  /// Builds the whole mesh and swaps it into the filter. The interior comes first, with all weights
  /// 1 and planar UVs. Then, for each displacement and each surface (a run of edges facing its
  /// direction), it walks edge by edge, building quads between the edge and the inner offset line
  /// (S) and between the inner and outer lines (E), with both ends of the strip clipped to the
  /// neighbouring edges.
  /// </summary>
  private void ProcessPolygon() {
    try {
      bool[] signs = null;
      List<List<int>> surfaces = null;
      float angle = 0f;
      MeshFactory factory = new MeshFactory(Displacements.Length + 1, transform);
      List<PolygonVertex> vertices = Polygon.Vertices;
      // Local position of the world origin. Subtracting it from local points gives UVs that equal
      // world coordinates when the object is only translated, so the texture stays put as the
      // object moves.
      Vector2 texOffset = transform.InverseTransformPoint(Vector3.zero);
      List<Vector2[]> triangles = Triangulation.Triangulation2D.Triangulate(new Triangulation.Polygon(vertices.Select(v => v.Position)));
      List<Vector2[]> uvs = triangles.Select(l => l.Select(v => v - texOffset).ToArray()).ToList();
      List<Vector3[]> positions = triangles.Select(l => l.Select(v => (Vector3)v).ToArray()).ToList();
      List<float[]> weights = triangles.Select(l => l.Select(v => 1f).ToArray()).ToList();
      factory.AddTriangles(0, positions, transform, weights, uvs);
      Vector2 direction = new Vector2(0f, 1f);
      // signs and surfaces depend only on the angle, so they are recomputed only when it differs
      // from the previous displacement's. direction is (sin, cos), measured clockwise from +Y; for
      // example, 90 degrees gives (1, 0).
      for (int k = 0; k < Displacements.Length; k++) {
        Displacement displacement = Displacements[k];
        if (signs == null || surfaces == null || !Mathf.Approximately(angle, displacement.Angle)) {
          angle = displacement.Angle;
          float sin = Mathf.Sin(angle * Mathf.Deg2Rad);
          float cos = Mathf.Cos(angle * Mathf.Deg2Rad);
          direction = new Vector2(sin, cos);
          signs = CalculateSigns(sin, cos);
          surfaces = CalculateSurfaces(signs);
        }
        foreach (List<int> surface in surfaces) {
          // surface[0] is the non-facing edge before the run, so vertex index+1 is where the strip
          // starts; before and after are the far ends of the edges on either side of it.
          int index = surface[0];
          PolygonVertex current = WrapGet(vertices, index + 1);
          float offset = current.DisplacementOffsets[k];
          Vector2 inner = current.Position + direction * displacement.S * offset;
          Vector2 outer = current.Position + direction * displacement.E * offset;
          PolygonVertex before = WrapGet(vertices, index);
          PolygonVertex after = WrapGet(vertices, index + 2);
          // The line from the offset start to the unscaled offset of the following vertex is
          // intersected with edge before->current, pulling the strip's start onto that edge
          // instead of letting it jut past.
          Vector2 afterInner = after.Position + direction * displacement.S;
          Vector2 hit;
          if (IntersectLines(before.Position, current.Position, inner, afterInner, out hit)) {
            inner = hit;
          }
          Vector2 afterOuter = after.Position + direction * displacement.E;
          if (IntersectLines(before.Position, current.Position, outer, afterOuter, out hit)) {
            outer = hit;
          }
          float distance = 0f;
          positions = new List<Vector3[]>();
          weights = new List<float[]>();
          uvs = new List<Vector2[]>();
          for (int n = 1; n < surface.Count; n++) {
            index = surface[n];
            PolygonVertex previous = current;
            Vector2 previousInner = inner;
            Vector2 previousOuter = outer;
            current = WrapGet(vertices, index + 1);
            offset = current.DisplacementOffsets[k];
            inner = current.Position + direction * displacement.S * offset;
            outer = current.Position + direction * displacement.E * offset;
            // On the last edge of a run, the offset end points are likewise moved onto the
            // following non-facing edge current->next.
            if (!WrapGet(signs, index + 1)) {
              PolygonVertex next = WrapGet(vertices, index + 2);
              if (IntersectLines(current.Position, next.Position, previousInner, inner, out hit)) {
                inner = hit;
              }
              if (IntersectLines(current.Position, next.Position, previousOuter, outer, out hit)) {
                outer = hit;
              }
            }
            // distance is the length walked along the run so far and becomes the U coordinate of
            // flowing UVs.
            float nextDistance = distance + Vector2.Distance(current.Position, previous.Position);
            // With ScaleWidth, V runs from S/E to 1, so the outer edge sits at 1 whatever E is (E
            // of 0 gives 0 instead of dividing); for example, S -0.1 and E -0.4 give 0.25 to 1.
            // Without ScaleWidth, V takes the distances S and E directly.
            float innerV = displacement.ScaleWidth ? (displacement.E != 0f ? displacement.S / displacement.E : 0f) : displacement.S;
            float outerV = displacement.ScaleWidth ? 1f : displacement.E;
            // First band, from the edge out to the inner line; skipped when S is zero.
            if (Mathf.Abs(displacement.S) > float.Epsilon) {
              Vector2 uvA = new Vector2(distance, 0f);
              Vector2 uvB = new Vector2(nextDistance, 0f);
              Vector2 uvC = new Vector2(nextDistance, innerV);
              Vector2 uvD = new Vector2(distance, innerV);
              Vector3 pA = displacement.O + new Vector3(previous.Position.x, previous.Position.y, 0f);
              Vector3 pB = displacement.O + new Vector3(current.Position.x, current.Position.y, 0f);
              Vector3 pC = displacement.O + new Vector3(inner.x, inner.y, 0f);
              Vector3 pD = displacement.O + new Vector3(previousInner.x, previousInner.y, 0f);
              // Corners closer than 0.01 (squared distance 0.0001) count as the same point, and
              // any triangle that would collapse on them is dropped.
              bool sameAB = Vector2.SqrMagnitude((Vector2)(pA - pB)) < 0.0001f;
              bool sameAC = Vector2.SqrMagnitude((Vector2)(pA - pC)) < 0.0001f;
              bool sameBC = Vector2.SqrMagnitude((Vector2)(pB - pC)) < 0.0001f;
              bool sameAD = Vector2.SqrMagnitude((Vector2)(pA - pD)) < 0.0001f;
              bool sameCD = Vector2.SqrMagnitude((Vector2)(pC - pD)) < 0.0001f;
              if (!sameAB && !sameAC && !sameBC) {
                positions.Add(new Vector3[] { pA, pB, pC });
                weights.Add(new float[] { 1f, 1f, 1f });
                uvs.Add(displacement.FlowTexture ? new Vector2[] { uvA, uvB, uvC } : new Vector2[] { (Vector2)pA - texOffset, (Vector2)pB - texOffset, (Vector2)pC - texOffset });
              }
              if (!sameAC && !sameAD && !sameCD) {
                positions.Add(new Vector3[] { pA, pC, pD });
                weights.Add(new float[] { 1f, 1f, 1f });
                uvs.Add(displacement.FlowTexture ? new Vector2[] { uvA, uvC, uvD } : new Vector2[] { (Vector2)pA - texOffset, (Vector2)pC - texOffset, (Vector2)pD - texOffset });
              }
            }
            // Second band, from the inner line to the outer one, skipped when S and E match;
            // weights are 1 on inner corners and 0 on outer ones.
            if (Mathf.Abs(displacement.E - displacement.S) > float.Epsilon) {
              Vector2 uvA = new Vector2(distance, innerV);
              Vector2 uvB = new Vector2(nextDistance, innerV);
              Vector2 uvC = new Vector2(nextDistance, outerV);
              Vector2 uvD = new Vector2(distance, outerV);
              Vector3 pA = displacement.O + new Vector3(previousInner.x, previousInner.y, 0f);
              Vector3 pB = displacement.O + new Vector3(inner.x, inner.y, 0f);
              Vector3 pC = displacement.O + new Vector3(outer.x, outer.y, 0f);
              Vector3 pD = displacement.O + new Vector3(previousOuter.x, previousOuter.y, 0f);
              bool sameAB = Vector2.SqrMagnitude((Vector2)(pA - pB)) < 0.0001f;
              bool sameAC = Vector2.SqrMagnitude((Vector2)(pA - pC)) < 0.0001f;
              bool sameBC = Vector2.SqrMagnitude((Vector2)(pB - pC)) < 0.0001f;
              bool sameAD = Vector2.SqrMagnitude((Vector2)(pA - pD)) < 0.0001f;
              bool sameCD = Vector2.SqrMagnitude((Vector2)(pC - pD)) < 0.0001f;
              if (!sameAB && !sameAC && !sameBC) {
                positions.Add(new Vector3[] { pA, pB, pC });
                weights.Add(new float[] { 1f, 1f, 0f });
                uvs.Add(displacement.FlowTexture ? new Vector2[] { uvA, uvB, uvC } : new Vector2[] { (Vector2)pA - texOffset, (Vector2)pB - texOffset, (Vector2)pC - texOffset });
              }
              if (!sameAC && !sameAD && !sameCD) {
                positions.Add(new Vector3[] { pA, pC, pD });
                weights.Add(new float[] { 1f, 0f, 0f });
                uvs.Add(displacement.FlowTexture ? new Vector2[] { uvA, uvC, uvD } : new Vector2[] { (Vector2)pA - texOffset, (Vector2)pC - texOffset, (Vector2)pD - texOffset });
              }
            }
            distance = nextDistance;
          }
          // Each surface's triangles go into slot k+1, slot 0 being the interior.
          factory.AddTriangles(k + 1, positions, transform, weights, uvs);
        }
      }
      Mesh mesh = factory.ProduceMesh(gameObject.name);
      // Every rebuild creates a new Mesh, so the previous one is destroyed to avoid leaking it;
      // DestroyImmediate also works in edit mode.
      if (_filter.sharedMesh != null) {
        DestroyImmediate(_filter.sharedMesh);
      }
      _filter.sharedMesh = mesh;
      didShowWarning = false;
    } catch (System.ApplicationException ex) {
      if (!didShowWarning) {
        Debug.LogWarningFormat("The triangulator failed to generate a mesh: {0}", ex.Message);
        didShowWarning = true;
      }
    }
  }

  /// <summary>
  /// signs[i] tells whether edge i (vertex i to i+1) runs along (cos, -sin), the direction turned
  /// 90 degrees clockwise. At angle 0 this is true for edges with positive x travel; a dot of
  /// exactly zero counts as false.
  /// </summary>
  private bool[] CalculateSigns(float s, float c) {
    List<PolygonVertex> vertices = Polygon.Vertices;
    bool[] signs = new bool[vertices.Count];
    for (int i = 0; i < vertices.Count; i++) {
      Vector2 edge = WrapGet(vertices, i + 1).Position - WrapGet(vertices, i).Position;
      float dot = edge.x * c - edge.y * s;
      signs[i] = dot > 0f;
    }
    return signs;
  }

  /// <summary>
  /// Groups facing edges into runs. Each surface lists the non-facing edge before a run, then the
  /// run's edges; for example, signs F,T,T,F give the single surface [0, 1, 2]. The first loop only
  /// checks that a run start exists, and when none does an error is logged and the list comes back
  /// empty. visited caps the walk at one lap.
  /// </summary>
  private List<List<int>> CalculateSurfaces(bool[] signs) {
    List<List<int>> surfaces = new List<List<int>>();
    int index = 0;
    while ((WrapGet(signs, index) || !WrapGet(signs, index + 1)) && index < signs.Length) {
      index++;
    }
    if (index >= signs.Length) {
      Debug.LogError("The path is invalid?!");
    }
    int visited = 0;
    do {
      while ((WrapGet(signs, index) || !WrapGet(signs, index + 1)) && visited < signs.Length) {
        index = (index + 1) % signs.Length;
        visited++;
      }
      if (visited >= signs.Length) {
        break;
      }
      List<int> surface = new List<int>();
      surfaces.Add(surface);
      surface.Add(index);
      do {
        index = (index + 1) % signs.Length;
        visited++;
        surface.Add(index);
      } while (WrapGet(signs, index + 1) && visited < signs.Length);
    } while (visited < signs.Length);
    return surfaces;
  }

  /// <summary>
  /// Wraps by Count, so any index from -Count upward works; for example, with Count 4, index 5
  /// gives 1 and index -1 gives 3.
  /// </summary>
  private static T WrapGet<T>(IList<T> array, int index) {
    return array[(index + array.Count) % array.Count];
  }

  /// <summary>
  /// Draws the closed outline in blue in world space while selected, then restores the previous
  /// gizmo colour.
  /// </summary>
  private void OnDrawGizmosSelected() {
    Color oldColor = Gizmos.color;
    Gizmos.color = Color.blue;
    for (int i = 0; i < Polygon.VertexCount; i++) {
      Vector3 from = transform.TransformPoint(Polygon.Vertices[i].Position);
      Vector3 to = transform.TransformPoint(Polygon.Vertices[(i + 1) % Polygon.VertexCount].Position);
      Gizmos.DrawLine(from, to);
    }
    Gizmos.color = oldColor;
  }

  /// <summary>
  /// A strip layer. S and E are the inner and outer distances from the edge along the direction set
  /// by Angle in degrees, each scaled by the vertex's offset. O shifts the strip's vertices, and
  /// the constructor puts z into it. FlowTexture picks UVs that run along the edge instead of
  /// planar ones, and ScaleWidth normalises V.
  /// </summary>
  [System.Serializable]
  public struct Displacement {
    [SerializeField]
    public bool FlowTexture;
    [SerializeField]
    public bool ScaleWidth;
    [SerializeField]
    [Range(-180f, 180f)]
    public float Angle;
    [SerializeField]
    public float S;
    [SerializeField]
    public float E;
    [SerializeField]
    public Vector3 O;

    public Displacement(float s, float e, float z, bool flow = true, bool scale = false, float angle = 0) {
      FlowTexture = flow;
      ScaleWidth = scale;
      Angle = angle;
      S = s;
      E = e;
      O = new Vector3(0f, 0f, z);
    }

    public bool Compare(Displacement other) {
      return FlowTexture == other.FlowTexture && ScaleWidth == other.ScaleWidth && S.Equals(other.S) && E.Equals(other.E) && O.Equals(other.O);
    }

    internal Displacement Clone() {
      return new Displacement(S, E, O.z, FlowTexture, ScaleWidth, Angle);
    }
  }

  /// <summary>
  /// One outline point. DisplacementOffsets holds one multiplier per displacement, starting at 1,
  /// that scales S and E at this vertex.
  /// </summary>
  [System.Serializable]
  public class PolygonVertex {
    [SerializeField]
    public Vector2 Position;
    [SerializeField]
    public float[] DisplacementOffsets;

    public PolygonVertex(Vector2 position, int displacementCount) {
      Position = position;
      DisplacementOffsets = new float[displacementCount];
      for (int i = 0; i < displacementCount; i++) {
        DisplacementOffsets[i] = 1f;
      }
    }

    /// <summary>
    /// Deep copy: the offsets array is duplicated, not shared.
    /// </summary>
    public PolygonVertex Clone() {
      PolygonVertex copy = new PolygonVertex(Position, DisplacementOffsets.Length);
      for (int i = 0; i < DisplacementOffsets.Length; i++) {
        copy.DisplacementOffsets[i] = DisplacementOffsets[i];
      }
      return copy;
    }
  }

  /// <summary>
  /// Vertex list plus a Modified flag that PolygonTerrain.Update reads to decide on a rebuild; each
  /// editing method except ChangeDisplacementCount sets it to true. DisplacementCount sizes the
  /// offset arrays of new vertices, and Modified is not serialized, so it is false after loading.
  /// </summary>
  [System.Serializable]
  public class EditablePolygon {
    [SerializeField]
    public int DisplacementCount;
    [System.NonSerialized]
    public bool Modified;
    [SerializeField]
    public List<PolygonVertex> Vertices = new List<PolygonVertex>();

    public int VertexCount {
      get {
        return Vertices.Count;
      }
    }

    public void AppendVertex(Vector2 position) {
      PolygonVertex vertex = new PolygonVertex(position, DisplacementCount);
      Vertices.Add(vertex);
      Modified = true;
    }

    public void InsertVertex(int insertAt, Vector2 position) {
      PolygonVertex vertex = new PolygonVertex(position, DisplacementCount);
      Vertices.Insert(insertAt, vertex);
      Modified = true;
    }

    public void RemoveVertex(int index) {
      Vertices.RemoveAt(index);
      Modified = true;
    }

    public void SetVertexPosition(int index, Vector2 position) {
      Vertices[index].Position = position;
      Modified = true;
    }

    /// <summary>
    /// Resizes every vertex's offsets to length, keeping existing values and filling new slots with
    /// 1; for example, [0.5] grown to 3 becomes [0.5, 1, 1]. Modified is set to whether any array
    /// changed.
    /// </summary>
    public void ChangeDisplacementCount(int length) {
      bool changed = false;
      foreach (PolygonVertex vertex in Vertices) {
        if (vertex.DisplacementOffsets.Length != length) {
          changed = true;
          float[] offsets = new float[length];
          System.Array.Copy(vertex.DisplacementOffsets, offsets, System.Math.Min(vertex.DisplacementOffsets.Length, length));
          if (vertex.DisplacementOffsets.Length < length) {
            for (int i = vertex.DisplacementOffsets.Length; i < length; i++) {
              offsets[i] = 1f;
            }
          }
          vertex.DisplacementOffsets = offsets;
        }
      }
      DisplacementCount = length;
      Modified = changed;
    }

    /// <summary>
    /// Shifts the outline so the mean of its vertex positions is the origin; for example, (0,1),
    /// (1,-1), (-1,-1) have mean (0, -1/3) and move to (0, 4/3), (1, -2/3), (-1, -2/3).
    /// </summary>
    public void MoveToCentroid() {
      Vector2 centroid = Vertices.Aggregate(Vector2.zero, (current, v) => current + v.Position);
      centroid /= VertexCount;
      foreach (PolygonVertex vertex in Vertices) {
        vertex.Position -= centroid;
      }
      Modified = true;
    }

    /// <summary>
    /// Resizes to numDisplacements, then sets every offset back to 1.
    /// </summary>
    public void ResetOffsets(int numDisplacements) {
      ChangeDisplacementCount(numDisplacements);
      foreach (PolygonVertex vertex in Vertices) {
        for (int i = 0; i < numDisplacements; i++) {
          vertex.DisplacementOffsets[i] = 1f;
        }
      }
      Modified = true;
    }

    /// <summary>
    /// Reads only path 0, which must hold at least one point. A last point equal to the first is
    /// dropped, since the outline is closed implicitly.
    /// </summary>
    public void ImportFromCollider(PolygonCollider2D collider) {
      Vector2[] path = collider.GetPath(0);
      int count = path.Length;
      Vertices.Clear();
      if (Mathf.Approximately(path[path.Length - 1].x, path[0].x) && Mathf.Approximately(path[path.Length - 1].y, path[0].y)) {
        count--;
      }
      float angleSum = 0f;
      for (int i = 0; i < path.Length; i++) {
        Vector2 toNext = WrapGet(path, i + 1) - WrapGet(path, i);
        Vector2 toAfterNext = WrapGet(path, i + 2) - WrapGet(path, i);
        // Signed, so a counterclockwise path sums negative and is reversed: strips expect the
        // clockwise winding, whose upper edges run to the right.
        angleSum += Vector2.SignedAngle(toAfterNext, toNext);
      }
      // Inserting each point at index 0 stores the path backwards; for example, a, b, c becomes c,
      // b, a.
      if (angleSum < 0f) {
        for (int i = 0; i < count; i++) {
          InsertVertex(0, path[i]);
        }
      } else {
        for (int i = 0; i < count; i++) {
          AppendVertex(path[i]);
        }
      }
      Modified = true;
    }

    /// <summary>
    /// Vertices are cloned, not shared; Modified is set even when copyPolygon is false.
    /// </summary>
    public void CopyFrom(EditablePolygon copyFrom, bool copyPolygon) {
      if (copyPolygon) {
        DisplacementCount = copyFrom.DisplacementCount;
        Vertices.Clear();
        foreach (PolygonVertex vertex in copyFrom.Vertices) {
          Vertices.Add(vertex.Clone());
        }
      }
      Modified = true;
    }

    /// <summary>
    /// Replaces every collider path with a single path of the vertex positions.
    /// </summary>
    public void ExportToCollider(PolygonCollider2D collider) {
      Vector2[] path = new Vector2[Vertices.Count];
      for (int i = 0; i < path.Length; i++) {
        path[i] = Vertices[i].Position;
      }
      collider.pathCount = 1;
      collider.SetPath(0, path);
    }
  }
}
