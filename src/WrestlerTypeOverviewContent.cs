using UnityEngine;

/// <summary>
/// The content of the wrestler type overview screen; GameController keeps it to reach the screen.
/// </summary>
public class WrestlerTypeOverviewContent : MonoBehaviour
{
}
