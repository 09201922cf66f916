/*
 * Fills a card's info panel from a CardPanel: it shows a type icon only for teammate models,
 * passes the card to the name and subtitle labels, and sets the star row from the card grade,
 * hiding the stars for currency grants.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardInfoPanel : MonoBehaviour
{
    private void Awake()
    {
        // Passing true also finds these children while they are inactive, so the panel works even
        // if parts start hidden.
        this.cardName = base.GetComponentInChildren<CardName>(true);
        this.cardSubtitle = base.GetComponentInChildren<CardSubtitle>(true);
        this.starContainer = base.GetComponentInChildren<StarContainer>(true);
    }

    public void SetCard(CardPanel card)
    {
        if (card == null)
        {
            return;
        }
        IdleEngine.Models.Teammate teammate = card.Model() as IdleEngine.Models.Teammate;
        CurrencyGrant currencyGrant = card.Model() as CurrencyGrant;
        if (teammate != null)
        {
            this.typeIcon.sprite = Singleton<SpriteManager>.instance.GetSprite(string.Format("icon-type-{0}", teammate.CombatantTypeId));
            this.typeIcon.gameObject.SetActive(true);
        }
        else
        {
            this.typeIcon.gameObject.SetActive(false);
        }
        this.cardName.SetCard(card);
        this.cardSubtitle.SetCard(card);
        // Stars are set even for a currency grant; the next line then hides them in that case.
        this.starContainer.SetStarCount(card.CardGrade());
        this.starContainer.gameObject.SetActive(currencyGrant == null);
    }

    private CardName cardName;

    private CardSubtitle cardSubtitle;

    [SerializeField]
    private Image typeIcon;

    private StarContainer starContainer;
}
