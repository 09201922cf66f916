/*
 * Registers the prestige tab button with the guide system under the "PrestigeTabButton" key at
 * start.
 */
using UnityEngine;
using IdleEngine.Models;
using IdleEngine.Modules;

public class WrestlerTab : MonoBehaviour
{
    [SerializeField] WrestlerTabButton perkTab;
    [SerializeField] WrestlerTabButton prestigeTab;

    void Start()
    {
        GuideManager.instance.SetComponentForKey("PrestigeTabButton", prestigeTab);
    }
}
