/*
 * Shows the back of a card: a teammate card gets a large type icon looked up by its combatant type
 * id, and any other card model, or a null card, leaves the icon as it was or hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardBack : MonoBehaviour
{
    private void Awake()
    {
        this.rectTransform = base.GetComponent<RectTransform>();
    }

    private void Start()
    {
    }

    public void SetCard(CardPanel card)
    {
        if (card == null)
        {
            return;
        }
        IdleEngine.Models.Teammate teammate = card.Model() as IdleEngine.Models.Teammate;
        if (teammate != null)
        {
            // Sprite name example: combatant type id 3 gives "icon-type-3-large".
            this.cardTypeIcon.sprite = Singleton<SpriteManager>.instance.GetSprite(string.Format("icon-type-{0}-large", teammate.CombatantTypeId));
            this.cardTypeIcon.gameObject.SetActive(true);
        }
        else
        {
            this.cardTypeIcon.gameObject.SetActive(false);
        }
    }

    [SerializeField]
    private Image cardTypeIcon;

    public RectTransform rectTransform;
}
