using UnityEngine;

/// <summary>
/// Marker attribute with no data. It tags OnlyInSomePlatforms.AllowInPlatforms as a set of flags.
/// </summary>
public class EnumFlagAttribute : PropertyAttribute
{

}
