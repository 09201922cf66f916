using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The ring's tap area: each press is a player attack. Dialogs and the prestige sequence set
/// disable to keep taps from reaching the fight.
/// </summary>
public class ClickReceiver : SceneSingleton<ClickReceiver>, IPointerDownHandler
{
    public bool disable;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (disable || !isActiveAndEnabled)
        {
            return;
        }
        CombatManager.instance.PlayerAttack();
    }
}
