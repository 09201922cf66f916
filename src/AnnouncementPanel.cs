/*
 * Holds the Text that the launch carousel fills with an announcement string.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnnouncementPanel : MonoBehaviour
{
    [SerializeField]
    public Text announcement;
}
