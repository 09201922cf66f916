using UnityEngine;

/// <summary>
/// The card upgrade dialog; GameController keeps it to reach the dialog.
/// </summary>
public class UpgradeCardDialog : MonoBehaviour
{
}
