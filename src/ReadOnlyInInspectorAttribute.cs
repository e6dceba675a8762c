/*
 * Empty PropertyAttribute used as a marker on serialized fields, such as PolygonTerrain.Polygon.
 */
using UnityEngine;

public class ReadOnlyInInspectorAttribute : PropertyAttribute
{

}
