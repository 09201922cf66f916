/*
 * Builds the display-only card panels for loot and currency rewards, and orders them. It also
 * holds VoiceOverClip, which scores a clip against a table of scope scores. CardForCurrency turns
 * a currency key and amount into a Loot, and CardForLoot turns that into an instantiated panel.
 * CompareCards gives a sort order over those panels: currency cards first, then teammate cards,
 * then the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;

/// <summary>
/// A voice-over clip's settings and play state; CalculateScore stores its latest result in
/// cachedScore as well as returning it.
/// </summary>
public class VoiceOverClip
{
    public string file;
    public string speakerId;
    public string eventId;
    public List<string[]> scopes;
    public string priority;
    public double probability;
    public double rateLimit;
    public bool canvasOnly;
    public DateTime lastPlayed = DateTime.MinValue;

    // Computed value
    public double cachedScore = -1.0;

    public VoiceOverClip(string file, string speakerId, string eventId,
        List<string[]> scopes, string priority, double probabilty,
        double rateLimit, bool canvasOnly)
    {
        this.file = file;
        this.speakerId = speakerId;
        this.eventId = eventId;
        this.scopes = scopes;
        this.priority = priority;
        this.probability = probabilty;
        this.rateLimit = rateLimit;
        this.canvasOnly = canvasOnly;
    }

    /// <summary>
    /// Each entry of scopes is a set of ids, and a set matches only when every id in it has a
    /// score. The result is the largest sum over matching sets. Example: scopes [["a","b"],["c"]]
    /// with scores {a:2, b:1} gives 3, because the second set is rejected for the missing "c". The
    /// comparison starts from -1.
    /// </summary>
    public double CalculateScore(Dictionary<string, double> scopeScores)
    {
        // A clip with no scope sets scores 0 whatever scores are given, so it never reports the
        // no-match value.
        if (scopes.Count == 0)
        {
            cachedScore = 0.0;
            return 0.0;
        }

        // Resets the cache first, so the early return below leaves -1 rather than an old score.
        cachedScore = -1.0;

        if (scopeScores == null || scopeScores.Count == 0)
        {
            return -1.0;
        }

        double bestScore = -1.0;

        for (var i = 0; i < scopes.Count; i++)
        {
            var scopeSet = scopes[i];
            double matchScore = 0.0;
            var validMatch = true;
            // An empty set never enters this loop, stays valid and scores 0.
            for (var j = 0; j < scopeSet.Length; j++)
            {
                double thisScore;
                if (scopeScores.TryGetValue(scopeSet[j], out thisScore))
                {
                    matchScore += thisScore;
                }
                else
                {
                    validMatch = false;
                    break;
                }
            }

            if (validMatch)
            {
                bestScore = Math.Max(matchScore, bestScore);
            }
        }

        cachedScore = bestScore;

        return bestScore;
    }
}

public class CardManager : Singleton<CardManager>
{
    [SerializeField]
    private PerkPanel perkPanelPrefab;

    [SerializeField]
    private TeammatePanel wrestlerPanelPrefab;

    [SerializeField]
    private SoftCurrencyPanel softCurrencyPrefab;

    [SerializeField]
    private HardCurrencyPanel hardCurrencyPrefab;

    [SerializeField]
    private PerkPointPanel perkPointPrefab;

    [SerializeField]
    private AttirePanel attirePanelPrefab;

    [SerializeField]
    private CurrencyPanel otherCurrencyPrefab;

    static readonly string[] CurrencyPriority = { "event_point", "perk_point", "coin", "gold" };

    private const int PickA = -1;
    private const int PickB = 1;

    public CardManager()
    {
    }

    /// <summary>
    /// Maps a currency key to a Loot and delegates to CardForLoot. The amount is cast to int, so
    /// 2.9 becomes 2. Prefix keys carry an id after the dash, so "attire-x" yields an Attire loot
    /// named "x". Any "perk_point..." key becomes a perk point card. Keys matching no rule fall
    /// through to OtherCurrency, named by the full key.
    /// </summary>
    public CardPanel CardForCurrency(string currency, double amount)
    {
        if (currency.StartsWith("teammate_shard-"))
        {
            string tm = currency.Substring("teammate_shard-".Length);
            return CardForLoot(new Loot(LootType.Shard, tm, (int)amount, 0f));
        }

        if (currency.StartsWith("teammate-"))
        {
            string tm = currency.Substring("teammate-".Length);
            return CardForLoot(new Loot(LootType.Wrestler, tm, (int)amount, 0f));
        }

        if (currency.StartsWith("perk_point"))
        {
            return CardForLoot(new Loot(LootType.Perk, "perk_point", (int)amount, 0f));
        }

        if (currency.StartsWith("attire-"))
        {
            string attire = currency.Substring("attire-".Length);
            return CardForLoot(new Loot(LootType.Attire, attire, (int)amount, 0f));
        }

        if (currency == "gold")
        {
            return CardForLoot(new Loot(LootType.HardCurrency, "gold", (int)amount, 0f));
        }
        if (currency == "coin")
        {
            return CardForLoot(new Loot(LootType.SoftCurrency, "coin", (int)amount, 0f));
        }

        return CardForLoot(new Loot(LootType.OtherCurrency, currency, (int)amount, 0f));
    }

    /// <summary>
    /// Instantiates the prefab matching the loot type and fills it from the loot. It returns null
    /// for an unknown type or a wrestler whose teammate id is not found. Each returned card is
    /// centred in its parent and made non-interactive.
    /// </summary>
    public CardPanel CardForLoot(Loot loot)
    {
        CardPanel cardPanel = null;
        switch (loot.type)
        {
            case LootType.Wrestler:
            {
                TeammatePanel tmp = GameObject.Instantiate<TeammatePanel>(this.wrestlerPanelPrefab);
                string teammateId = loot.name;
                Teammate teammate = TeammateManager.instance.TeammateForIdentifier(teammateId);
                // A missing teammate is logged and yields no card.
                if (teammate == null)
                {
                    Debug.Log("COULDNT FIND TEAMMATE");
                    GameObject.Destroy(tmp.gameObject);
                    break;
                }
                tmp.SetTeammate(
                    teammate,
                    new AlliedCombatantPanel.AlliedCombatantState(teammate.MinimumGrade, 0, 0, 0.0, -1)
                );
                tmp.location = AlliedCombatantPanel.Location.PackagePreview;
                tmp.gameObject.SetActive(true);
                cardPanel = tmp;
                break;
            }
            case LootType.Shard:
            {
                TeammatePanel tmp = GameObject.Instantiate<TeammatePanel>(this.wrestlerPanelPrefab);
                Teammate teammate = TeammateManager.instance.TeammateForIdentifier(loot.name);

                tmp.SetTeammate(
                    teammate,
                    new AlliedCombatantPanel.AlliedCombatantState(0, 0, loot.quantity, 0.0, -1)
                );
                tmp.location = AlliedCombatantPanel.Location.PackagePreview;
                tmp.gameObject.SetActive(true);
                cardPanel = tmp;
                break;
            }
            case LootType.Perk:
            {
                PerkPointPanel tmp = UnityEngine.Object.Instantiate<PerkPointPanel>(this.perkPointPrefab);
                // The card shows the Boost's EffectiveAmount for the quantity, not the raw
                // quantity; the same holds for the other currency cases below.
                Boost extraMoney = new Boost(loot.quantity, "perk_point", 0);
                tmp.SetAmount(extraMoney.EffectiveAmount());
                cardPanel = tmp;
                break;
            }

            case LootType.HardCurrency:
            {
                HardCurrencyPanel tmp = UnityEngine.Object.Instantiate<HardCurrencyPanel>(this.hardCurrencyPrefab);
                Boost extraMoney = new Boost(loot.quantity, "gold", 0);
                tmp.SetAmount(extraMoney.EffectiveAmount());
                cardPanel = tmp;
                break;
            }

            case LootType.SoftCurrency:
            {
                SoftCurrencyPanel tmp = UnityEngine.Object.Instantiate<SoftCurrencyPanel>(this.softCurrencyPrefab);
                Boost extraMoney = new Boost(loot.quantity, "coin", 0);
                tmp.SetAmount(extraMoney.EffectiveAmount());
                cardPanel = tmp;
                break;
            }
            case LootType.OtherCurrency:
            {
                CurrencyPanel tmp = UnityEngine.Object.Instantiate<CurrencyPanel>(this.otherCurrencyPrefab);
                Boost extraMoney = new Boost(loot.quantity, loot.name, 0);
                tmp.CurrencyGrant = new CurrencyGrant(loot.name, extraMoney.EffectiveAmount());

                // Only event points get dedicated card art; other currencies keep the prefab's
                // image.
                if (loot.name.Equals("event_point"))
                {
                    tmp.cardImage.sprite = SpriteManager.instance.GetSprite("card_art-event_token");
                    tmp.cardImage.preserveAspect = true;
                }

                cardPanel = tmp;
                break;
            }
            case LootType.Attire:
            {
                AttirePanel tmp = UnityEngine.Object.Instantiate<AttirePanel>(this.attirePanelPrefab);
                Attire attire = Singleton<AttireManager>.instance.GetAttireByIdentifier(loot.name);
                tmp.SetAttireForPresentation(attire);
                cardPanel = tmp;
                break;
            }
            default:
            {
                break;
            }
        }

        if (cardPanel != null)
        {
            // Anchoring both corners to the centre with a zero position places the card at the
            // middle of whatever it is parented to.
            RectTransform cardTransform = cardPanel.transform as RectTransform;
            cardTransform.anchorMin = new Vector2(0.5f, 0.5f);
            cardTransform.anchorMax = new Vector2(0.5f, 0.5f);
            cardTransform.anchoredPosition = Vector2.zero;

            CanvasGroup cardCanvasGroup = cardPanel.GetComponent<CanvasGroup>();
            // The group is added when the prefab has none, so every returned card ends up
            // non-interactive and lets clicks pass through to what lies behind it.
            if (cardCanvasGroup == null)
            {
                cardCanvasGroup = cardPanel.gameObject.AddComponent<CanvasGroup>();
            }

            cardCanvasGroup.interactable = false;
            cardCanvasGroup.blocksRaycasts = false;
        }

        return cardPanel;
    }

    /// <summary>
    /// Comparison for sorting cards: a negative result puts a before b. Cards whose Model() is a
    /// CurrencyGrant come before all others. Among the remaining cards, teammate panels come before
    /// any other kind. Two cards of neither kind compare equal.
    /// </summary>
    public int CompareCards(CardPanel a, CardPanel b)
    {
        TeammatePanel wrestlerA = a as TeammatePanel;
        TeammatePanel wrestlerB = b as TeammatePanel;
        CurrencyGrant currencyA = a.Model() as CurrencyGrant;
        CurrencyGrant currencyB = b.Model() as CurrencyGrant;
        // Currencies order by their index in CurrencyPriority, then by amount ascending. Example:
        // coin (index 2) against gold (index 3) gives -1, so coin sorts first. A currency not in
        // the list gets index -1 and sorts before event_point.
        if (currencyA != null && currencyB != null)
        {
            int priorityA = Array.IndexOf(CurrencyPriority, currencyA.Currency);
            int priorityB = Array.IndexOf(CurrencyPriority, currencyB.Currency);
            int comparison = priorityA.CompareTo(priorityB);

            if (comparison == 0)
            {
                comparison = currencyA.Amount.CompareTo(currencyB.Amount);
            }

            return comparison;
        }
        else if (currencyA != null)
        {
            return -1;
        }
        else if (currencyB != null)
        {
            return 1;
        }
        else
        {
            if (wrestlerA != null && wrestlerB != null)
            {
                Teammate wrestlerModelA = wrestlerA.teammate as Teammate;
                Teammate wrestlerModelB = wrestlerB.teammate as Teammate;
                // Without state on either side, only the teammates' minimum grades are compared.
                if (wrestlerA.teammateState == null || wrestlerB.teammateState == null)
                {
                    return wrestlerModelA.MinimumGrade.CompareTo(wrestlerModelB.MinimumGrade);
                }
                // A graded teammate (grade above 0) sorts after an ungraded one. Two graded
                // teammates order by grade; two ungraded ones order by fragment count, then by
                // minimum grade.
                if (wrestlerA.teammateState.Grade > 0 && wrestlerB.teammateState.Grade == 0)
                {
                    return 1;
                }
                else if (wrestlerB.teammateState.Grade > 0 && wrestlerA.teammateState.Grade == 0)
                {
                    return -1;
                }
                if (wrestlerA.teammateState.Grade > 0 && wrestlerB.teammateState.Grade > 0)
                {
                    return wrestlerA.teammateState.Grade.CompareTo(wrestlerB.teammateState.Grade);
                }

                if (wrestlerA.teammateState.Fragments - wrestlerB.teammateState.Fragments != 0)
                {
                    return wrestlerA.teammateState.Fragments.CompareTo(wrestlerB.teammateState.Fragments);
                }
                return wrestlerModelA.MinimumGrade.CompareTo(wrestlerModelB.MinimumGrade);
            }
            else if (wrestlerB != null)
            {
                return 1;
            }
            else if (wrestlerA != null)
            {
                return -1;
            }
        }

        return 0;
    }
}
