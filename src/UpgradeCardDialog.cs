using UnityEngine;

/// <summary>
/// The card upgrade dialog that the main scene holds (GameController.upgradeCardDialog).
/// </summary>
public class UpgradeCardDialog : MonoBehaviour
{
}
