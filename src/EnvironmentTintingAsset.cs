using UnityEngine;

/// <summary>
/// An asset holding an environment's tinting information (EnvironmentTint keeps a reference to it
/// and reads its colours from its own list).
/// </summary>
[CreateAssetMenu]
public class EnvironmentTintingAsset : ScriptableObject
{
}
