/*
 * Runs a card-pack opening dialog. PresentLoot queues PresentLootRoutine, which waits for any
 * earlier pack to finish, turns loot and extra currency grants into card panels, and lays them
 * face down as card backs. Each screen tap or back press then pops the next card into PresentCard:
 * the first card plays the Spine pack animation, later ones slide the old card away, and each
 * flips with a flash before PresentGain grants the item and animates fragments, a new unlock or
 * currency. Once the stack is empty, a summary slides in when more than one item was granted;
 * otherwise the dialog hides. The animating and pauseForAdButton flags gate taps, _presentingCards
 * and _pendingCards chain back-to-back packs, and skip grants everything left at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Spine.Unity;
using Spine;
using IdleEngine.Modules;
using IdleEngine.Models;

public class RevealCardDialog : MonoBehaviour
{
	[SerializeField]
	private SkeletonGraphic cardRevealAnim = null;
	[SerializeField]
	private Button invisibutton = null;
	[SerializeField]
	private Button adForCardButton = null;
	[SerializeField]
	private Button collectButton = null;
	[SerializeField]
	private RectTransform cardRevealArea = null;
	[SerializeField]
	private RectTransform summaryArea = null;
	[SerializeField]
	private RectTransform summaryCardContainer = null;
	[SerializeField]
	private Text summaryOverviewLabel = null;
	[SerializeField]
	private CardBack cardBackPrefab = null;
	[SerializeField]
	private GameObject revealCardFlashPrefab = null;
	[SerializeField]
	private FragmentBar fragmentBar = null;
	[SerializeField]
	Text shardProgressText = null;
	[SerializeField]
	private Text upgradeAvailableText = null;
	[SerializeField]
	private Text newCardText = null;
	[SerializeField]
	private TextWithIcons starBonusText = null;
	[SerializeField]
	private Button skipButton = null;
	[SerializeField]
	private Text cardsRemainingLabel = null;

	[SerializeField]
	private RectTransform gainedFragmentsContainer = null;
	[SerializeField]
	private Text gainedFragmentsLabel = null;

	[SerializeField]
	private Text challengerDefeatedLabel = null;

	/// <summary>
	/// Loot array as passed to PresentLoot; its length, together with currencyGrants, decides
	/// whether a summary is shown at the end.
	/// </summary>
	private Loot[] presentedLoot = null;
	private CurrencyGrant[] currencyGrants = null;
	/// <summary>
	/// Face-down cards still to reveal; ScreenTapped pops one per tap and skip empties it.
	/// </summary>
	private List<CardPanel> presentedCards = null;
	private List<CardPanel> summaryCards = null;
	/// <summary>
	/// Card backs still in the reveal area; a back is removed and destroyed as its card flips, and
	/// skip destroys any left over.
	/// </summary>
	private List<CardBack> cardBacks = null;
	/// <summary>
	/// Card currently face up, or null before the first reveal. PresentCard treats null as the
	/// start of a fresh pack.
	/// </summary>
	private CardPanel activeCard = null;

	private RectTransform rectTransform = null;
	private CardInfoPanel cardInfoPanel = null;

	private const string revealAnimName = "pack opening";

	private GameObject _cashContainer;
	private GameObject _goldContainer;
	private GameObject _tokenContainer;
	private GameObject _perkPointContainer;
	private Vector2 _containerOriginalPosition;

	private bool showFreeCardWhenDone = false;
	private CardPackNameContainer packNameContainer = null;
	private Coroutine presentCardRoutine;
	/// <summary>
	/// Only cards built from loot get an entry; cards made from extraGrants have none, which later
	/// code relies on to tell the two apart.
	/// </summary>
	private Dictionary<CardPanel, Loot> cardToLootMap;

	private Vector2 cardSize;
	private Vector2 centerCardPosition;
	private Quaternion offCenterCardRotation;
	private Vector2 offCenterCardPosition;

	private bool animating;

	private bool pauseForAdButton;
	private bool adButtonClicked;

	private bool _presentingCards;
	private bool _pendingCards;

	[HideInInspector]
	public bool challengerDefeatedDrop = false;

	/// <summary>
	/// Wires tap, skip and ad buttons and caches the four currency containers. Each
	/// GetComponentInChildren must find its child, because the lookups are dereferenced at once.
	/// </summary>
	void Awake()
	{
		rectTransform = transform as RectTransform;
		invisibutton.onClick.AddListener(ScreenTapped);
		skipButton.onClick.AddListener(SkipButtonPressed);

		adForCardButton.GetComponent<RequestAdViewButton>().AdViewComplete += AdCompleted;
		adForCardButton.onClick.AddListener(delegate { adButtonClicked = true; });

		this.cardInfoPanel = this.GetComponentInChildren<CardInfoPanel>();

		this.packNameContainer = this.GetComponentInChildren<CardPackNameContainer>();
		if (this.packNameContainer != null)
		{
			this.packNameContainer.gameObject.SetActive(false);
		}

		this._cashContainer = this.GetComponentInChildren<CashContainer>().gameObject;
		this._goldContainer = this.GetComponentInChildren<HardCurrencyText>().transform.parent.gameObject;
		this._tokenContainer = this.GetComponentInChildren<EventTokenText>().transform.parent.gameObject;
		this._perkPointContainer = this.GetComponentInChildren<PerkPointText>().transform.parent.gameObject;

		// Cards after the first sit 15 degrees clockwise, shifted by (54, -2), behind the centred
		// one.
		this.offCenterCardRotation = Quaternion.Euler(new Vector3(0, 0, -15));
		this.offCenterCardPosition = new Vector2(54, -2);
		this.centerCardPosition = new Vector2(0, 0);
	}

	/// <summary>
	/// AdCompleted clears showFreeCardWhenDone when an ad is watched, so a flag still set on close
	/// means the offer went unused and is logged as not watched.
	/// </summary>
	void OnDisable()
	{
		if (showFreeCardWhenDone)
		{
			AnalyticsManager.instance.TagEvent("Free Pack", new Dictionary<string, object>() { { "Watched Ad", false } });
		}

		// Combat was paused in OnEnable for as long as the dialog is shown; this resumes it.
		CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = false;
		AudioManager.instance.PlayBackgroundClip();
		AudioManager.instance.ChangeBackgroundMusic(null);
	}

	void OnEnable()
	{
		CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;
		AudioManager.instance.PlayBackgroundClip();
		AudioManager.instance.ChangeBackgroundMusic(AudioManager.instance.cardOpeningMusic);
	}

	/// <summary>
	/// Resets the dialog for a new pack. PresentLootRoutine calls it after the skeleton is loaded
	/// and before any card is built, because it replaces all the card lists.
	/// </summary>
	public void PrepareForNewCards()
	{
		this.adForCardButton.gameObject.SetActive(false);
		this.collectButton.gameObject.SetActive(false);

		cardInfoPanel.SetCard(null);

		// Card size is read once from the prefab and then kept for later packs.
		if (cardSize == Vector2.zero)
		{
			this.cardSize = ((RectTransform)cardBackPrefab.transform).rect.size;
		}

		this.cardRevealAnim.startingAnimation = revealAnimName;
		this.cardRevealAnim.Skeleton.SetAttachment("light-leak-01", null);
		this.cardRevealAnim.Skeleton.SetAttachment("light-leak-02", null);
		this.cardRevealAnim.Skeleton.SetAttachment("light-leak-03", null);

		this.cardRevealAnim.gameObject.SetActive(true);
		this.gainedFragmentsContainer.gameObject.SetActive(false);

		// Starts near zero so PresentCard can grow the info panel in on the first reveal.
		this.cardInfoPanel.transform.localScale = Vector3.one * 0.01f;
		this.cardInfoPanel.gameObject.SetActive(true);

		this._cashContainer.SetActive(false);
		this._goldContainer.SetActive(false);
		this._tokenContainer.SetActive(false);
		this._perkPointContainer.SetActive(false);

		this.presentedCards = new List<CardPanel>();
		this.summaryCards = new List<CardPanel>();
		this.cardBacks = new List<CardBack>();
		this.cardToLootMap = new Dictionary<CardPanel, Loot>();
	}

	/// <summary>
	/// Loads the pack-opening Spine skeleton that matches the loot table's sprite, or the override
	/// when one is given.
	/// </summary>
	public void PrepareCardPackAnimation(string tableID, string spriteNameOverride = null)
	{
		string spriteName;

		if (string.IsNullOrEmpty(spriteNameOverride))
		{
			spriteName = LootTableManager.instance.GetSpriteName(tableID);
		}
		else
		{
			spriteName = spriteNameOverride;
		}

		// Prefix removal means a sprite named "card_pack-x" looks in
		// "Animations/Cards/x/x-pack_opening_SkeletonData" first.
		spriteName = spriteName.Replace("card_pack-", string.Empty);

		var skelAnim = BackendManager.instance.LoadAsset<SkeletonDataAsset>(string.Format("Animations/Cards/{0}/{0}-pack_opening_SkeletonData", spriteName), false, false);
		// Falls back to a plain pack_opening asset in the same folder, then to the built-in
		// premium_pack skeleton from Resources.
		if (skelAnim == null)
		{
			string fallbackPath = string.Format("Animations/Cards/{0}/pack_opening_SkeletonData", spriteName);
			skelAnim = BackendManager.instance.LoadAsset<SkeletonDataAsset>(fallbackPath, false, false);
			if (skelAnim == null)
			{
				skelAnim = Resources.Load<SkeletonDataAsset>("Animations/Cards/premium_pack/pack_opening_SkeletonData");
			}
		}
		cardRevealAnim.skeletonDataAsset = skelAnim;
		cardRevealAnim.SetAllDirty();
		// Rebuilds the graphic so the new skeleton data and its starting animation take effect.
		cardRevealAnim.Initialize(true);
	}

	public void PresentLoot(Loot[] lootList, string tableID, string spriteNameOverride = null, CurrencyGrant[] extraGrants = null)
	{
		// A null loot list becomes empty only when extra grants are given, so a currency-only
		// reward can still be presented.
		if (lootList == null && extraGrants != null)
		{
			lootList = new Loot[0];
		}
		StartCoroutine(PresentLootRoutine(lootList, tableID, spriteNameOverride, extraGrants));
	}

	/// <summary>
	/// Main entry coroutine. It holds until any previous pack is done, then builds and lays out
	/// this pack's cards and reveals the first one.
	/// </summary>
	public IEnumerator PresentLootRoutine(Loot[] lootList, string tableID, string spriteNameOverride = null, CurrencyGrant[] extraGrants = null)
	{
		// Raised before waiting so a pack that is finishing does not hide the dialog, because
		// ScreenTapped and PresentCard only call HideScreen when no cards are pending.
		_pendingCards = true;
		while (_presentingCards)
		{
			yield return null;
		}
		_pendingCards = false;
		_presentingCards = true;

		PrepareCardPackAnimation(tableID, spriteNameOverride);
		PrepareForNewCards();

		//	presenting free_pack means that once the player is done opening this booster, we should show the ad button to grant a free pack
		this.adWatched = false;
		this.showFreeCardWhenDone = tableID != null && tableID.Equals("free_pack");
		// No free-pack offer while a guide is still running or not yet finished.
		if (!GuideManager.instance.HasGuideFinished() || GuideManager.instance.ActiveGuide != null)
		{
			this.showFreeCardWhenDone = false;
		}

		this.presentedLoot = lootList;
		this.currencyGrants = extraGrants;

		for (int i = 0; i < presentedLoot.Length; i++)
		{
			var foundCard = CardManager.instance.CardForLoot(presentedLoot[i]);
			// Loot with no card panel is granted right away and never shown.
			if (foundCard != null)
			{
				this.presentedCards.Add(foundCard);
				this.cardToLootMap[foundCard] = presentedLoot[i];
			}
			else
			{
				LootTableManager.instance.GrantLoot(presentedLoot[i]);
			}
		}

		if (extraGrants != null)
		{
			// Every grant becomes a card with no cardToLootMap entry; its currency is redeemed
			// later, in PresentGain's particle callback or by skip.
			for (int i = 0; i < extraGrants.Length; i++)
			{
				var grant = extraGrants[i];
				var foundCard = CardManager.instance.CardForCurrency(grant.Currency, grant.Amount);
				this.presentedCards.Add(foundCard);
			}
		}

		this.presentedCards.Sort(CardManager.instance.CompareCards);

		// With more than one card, back acts as skip and the remaining counter starts at the full
		// count; a single card only has the tap action. autoRemove is off, so the action stays
		// until HideScreen or SkipButtonPressed pops it.
		skipButton.transform.parent.gameObject.SetActive(presentedCards.Count > 1);
		if (presentedCards.Count > 1)
		{
			BackButtonManager.instance.PushAction(SkipButtonPressed);
			BackButtonManager.instance.autoRemove = false;

			this.SetCardsRemaining(presentedCards.Count);
		}
		else
		{
			BackButtonManager.instance.PushAction(ScreenTapped);
			BackButtonManager.instance.autoRemove = false;
		}

		var paramMgr = summaryOverviewLabel.GetComponent<LocalizationParamsManager>();
		if (paramMgr != null)
		{
			paramMgr.SetParameterValue("CARD_PACK", "Pack");
		}

		// Clears summary cards left over from the last pack; the summary stays hidden until
		// ShowSummaryRoutine.
		summaryCardContainer.DestroyAllChildren();
		summaryArea.gameObject.SetActive(false);
		summaryArea.GetComponent<CanvasGroup>().alpha = 0;

		SetupCardPositioning();

		// A simulated tap starts the first card, which also plays the pack-opening animation.
		ScreenTapped();

		AudioManager.instance.PlaySound(AudioManager.instance.packOpening);
	}

	/// <summary>
	/// Advances the reveal. It is ignored while a card or summary animates or while the ad button
	/// is on hold.
	/// </summary>
	public void ScreenTapped()
	{
		if (animating || pauseForAdButton)
		{
			return;
		}

		this.adForCardButton.gameObject.SetActive(false);

		// Three cases: cards remain, so reveal the next one; the summary is up, so this tap closes
		// the presentation; otherwise PresentCard(null) runs the out-of-cards path, which shows
		// the summary or hides.
		if (presentedCards.Count > 0)
		{
			this.presentCardRoutine = StartCoroutine(PresentCard(presentedCards.Pop()));
		}
		else if (summaryArea.gameObject.activeInHierarchy)
		{
			_presentingCards = false;
			// When another pack is waiting, the dialog stays open and PresentLootRoutine takes
			// over on its next frame.
			if (!_pendingCards)
           	{
               HideScreen();
           	}
		}
		else
		{
			this.presentCardRoutine = StartCoroutine(PresentCard(null));
		}
	}

	/// <summary>
	/// Summary cards are newly built panels, not the revealed ones, which PresentCard and skip
	/// destroy.
	/// </summary>
	private void AddSummaryCard(CardPanel card)
	{
		this.summaryCards.Add(card);
		card.transform.SetParent(this.summaryCardContainer, false);
	}

	/// <summary>
	/// Wraps each presented card in a hidden CardBack inside the reveal area. Walking from last to
	/// first adds index 0's back last, so it draws on top.
	/// </summary>
	public void SetupCardPositioning()
	{
		for (int i = presentedCards.Count - 1; i >= 0; i--)
		{
			var card = presentedCards[i];

			var cardBack = GameObject.Instantiate<CardBack>(cardBackPrefab);
			cardBack.SetCard(card);
			card.gameObject.SetActive(false);

			RectTransform cardRect = card.rectTransform;
			cardRect.anchorMax = cardRect.anchorMin = new Vector2(0.5f, 0.5f);

			cardRect.offsetMin = cardSize * -0.5f;
			cardRect.offsetMax = cardSize * 0.5f;

			//	only the first card in the list is in the middle
			if (i == 0)
			{
				cardRect.anchoredPosition = centerCardPosition;
			}
			else
			{
				cardBack.rectTransform.anchoredPosition = offCenterCardPosition;
				cardBack.rectTransform.localRotation = offCenterCardRotation;
				cardBack.transform.localScale = Vector3.one * 0.85f;
			}

			cardBack.transform.SetParent(cardRevealArea, false);
			card.transform.SetParent(cardBack.transform, false);

			// Grade stars and fragment counts stay hidden on revealed cards.
			var grades = card.GetComponentInChildren<TeammateGradeStars>();
			if (grades != null)
			{
				grades.gameObject.SetActive(false);
			}

			var fragments = card.GetComponentInChildren<TeammateFragments>();
			if (fragments != null)
			{
				fragments.gameObject.SetActive(false);
			}

			card.gameObject.SetActive(false);
			cardBacks.Add(cardBack);

			// Backs stay inactive until OpenPack switches them on after the pack animation.
			cardBack.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Plays the pack-opening sequence for the first card of a pack, then pops the stacked card
	/// backs in.
	/// </summary>
	public IEnumerator OpenPack()
	{
		bool openPackBegan = false;

		if (cardRevealAnim.gameObject.activeInHierarchy)
		{
			// Freezes the skeleton for 0.25 s so the pack can shake before it opens.
			cardRevealAnim.timeScale = 0f;

			yield return new WaitForSeconds(0.25f);

			cardRevealAnim.transform.parent.SetAsLastSibling();

			//	vibration
			Spine.Animation animInfo = this.cardRevealAnim.SkeletonData.FindAnimation(revealAnimName);

			// 16 ping-pong steps of 0.5/16 = 0.03125 s move the pack 8 units up and back, 0.5 s in
			// all. Completion resumes the Spine animation.
			var vibrate = new GoTweenConfig();
			var vibrateDuration = 0.5f;
			var iterations = 16;

			vibrate.anchoredPosition(cardRevealAnim.rectTransform.anchoredPosition + new Vector2(0, 8), false);
			vibrate.setIterations(iterations, GoLoopType.PingPong);
			vibrate.onComplete(x =>
			{
				this.cardRevealAnim.timeScale = 1f;
				openPackBegan = true;
			});

			Go.to(this.cardRevealAnim.rectTransform, vibrateDuration / iterations, vibrate);

			// Waits for the shake plus the full animation, then removes the pack graphic.
			yield return new WaitForSeconds(animInfo.Duration + vibrateDuration);

			this.cardRevealAnim.gameObject.SetActive(false);
		}

		// Guards the case where the shake's completion callback arrives after the timed wait.
		while(!openPackBegan)
		{
			yield return null;
		}

		var startScale = 0.6f * Vector3.one;
		this.cardRevealArea.localScale = startScale;

		for (int i = 0; i < this.cardBacks.Count; i++)
		{
			var cardBack = this.cardBacks[i];
			cardBack.gameObject.SetActive(true);
		}

		float elapsed = 0f;
		float duration = 0.15f;

		// Sine ease-out from 0.6 to full scale over 0.15 s; halfway through time, sin(pi/4) ≈
		// 0.707 gives a scale of about 0.88.
		while (elapsed < duration)
		{
			float t = elapsed / duration;
			t = Mathf.Sin(t * Mathf.PI * 0.5f);
			this.cardRevealArea.localScale = Vector3.Lerp(startScale, Vector3.one, t);

			elapsed += Time.deltaTime;
			yield return null;
		}

		this.cardRevealArea.localScale = Vector3.one;
		yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// Reveals one card, or with null ends the pack. oldCard is captured first because activeCard
	/// is overwritten further down.
	/// </summary>
	public IEnumerator PresentCard(CardPanel card)
	{
		var oldCard = this.activeCard;

		// Blocks ScreenTapped, and makes skip wait, until this routine clears it.
		this.animating = true;

		this.fragmentBar.gameObject.SetActive(false);
		this.shardProgressText.gameObject.SetActive(false);
		this.newCardText.gameObject.SetActive(false);
		this.starBonusText.gameObject.SetActive(false);
		this.challengerDefeatedLabel.gameObject.SetActive(false);
		this.gainedFragmentsContainer.gameObject.SetActive(false);
		this.upgradeAvailableText.gameObject.SetActive(false);

		float duration = 0f;
		float elapsed = 0f;
		float t = 0f;
		var tiny = Vector3.one * 0.001f;

		AudioManager.instance.PlayBackgroundClip();

		// Shrinks the previous card's info panel over 0.3 s before the new card replaces it.
		if (this.activeCard != null)
		{
			duration = 0.3f;
			while (elapsed < duration)
			{
				t = elapsed / duration;

				this.cardInfoPanel.transform.localScale = Vector3.Lerp(Vector3.one, tiny, t);

				elapsed += Time.deltaTime;
				yield return null;
			}

			this.cardInfoPanel.transform.localScale = tiny;
		}

		bool freshPack = (oldCard == null);
		bool outOfCards = (card == null);

		if (!outOfCards)
		{
			this.cardInfoPanel.SetCard(card);
		}

		if (freshPack)
		{
			yield return OpenPack();
		}
		else if (!outOfCards)
		{
			//	fresh packs start on the first card, so don't do anything
			SetCardsRemaining(presentedCards.Count + 1);
		}

		Vector2 cardStart = Vector2.zero,
				cardEnd = Vector2.zero;

		Vector3 cardScaleStart = Vector3.one;

		RectTransform cardTransform = null;

		Quaternion cardRotationStart = this.offCenterCardRotation;

		if (!outOfCards)
		{
			this.activeCard = card;
			// The card's parent is its CardBack, so the back is what moves, rotates and scales
			// into place.
			cardTransform = (RectTransform)card.transform.parent;
			cardStart = cardTransform.anchoredPosition;
			cardRotationStart = cardTransform.localRotation;
			cardScaleStart = cardTransform.localScale;
		}

		Vector2 oldCardStart = Vector2.zero,
				oldCardEnd = Vector2.zero;

		RectTransform oldCardTransform = null;

		//	the oldcard will only be null if this is the first card in the pack
		if(!freshPack)
		{
			oldCardStart = oldCard.rectTransform.anchoredPosition;
			oldCardEnd = new Vector2(-rectTransform.rect.size.x, oldCard.rectTransform.anchoredPosition.y);
			oldCardTransform = oldCard.rectTransform;

			this.DismissCurrencyContainer();
		}

		elapsed = 0f;
		duration = 0.3f;

		// The first card of a pack skips the 0.3 s slide and snaps to the centre straight after
		// OpenPack.
		if (freshPack)
		{
			duration = 0f;
		}

		if(oldCardTransform != null && duration > 0)
		{
			AudioManager.instance.PlaySound(AudioManager.instance.cardSliding);
		}

		while (elapsed < duration)
		{
			t = elapsed / duration;

			if (oldCardTransform != null)
			{
				oldCardTransform.anchoredPosition = Vector2.Lerp(oldCardStart, oldCardEnd, t);
			}

			if (cardTransform != null && !freshPack)
			{
				cardTransform.anchoredPosition = Vector2.Lerp(cardStart, cardEnd, t);
				cardTransform.localRotation = Quaternion.Lerp(cardRotationStart, Quaternion.identity, t);
				cardTransform.localScale  = Vector3.Lerp(cardScaleStart, Vector3.one, t);
			}

			elapsed += Time.deltaTime;

			yield return null;
		}

		if(oldCardTransform != null)
		{
			oldCardTransform.anchoredPosition = oldCardEnd;
			Destroy(oldCard.gameObject);
		}

		if (cardTransform != null)
		{
			cardTransform.anchoredPosition = cardEnd;
			cardTransform.localRotation = Quaternion.identity;

			// After a short beat, the card leaves its back for the reveal area, keeping its local
			// layout, so destroying the back later does not take the card with it.
			yield return new WaitForSeconds(0.1f);

			CardBack cardsBack = card.GetComponentInParent<CardBack>();
			card.transform.SetParent(cardsBack.transform.parent, false);

			GameObject revealFlash = Instantiate<GameObject>(revealCardFlashPrefab);
			revealFlash.transform.SetParent(cardsBack.transform.parent);
			// An index past the last child places the flash last, drawing it above the card.
			revealFlash.transform.SetSiblingIndex(1000);
			(revealFlash.transform as RectTransform).anchoredPosition = card.rectTransform.anchoredPosition;
			CanvasGroup flashGroup = revealFlash.GetComponent<CanvasGroup>();

			elapsed = 0f;
			duration = 0.2f;

			Vector3 startFlashScale = Vector3.one * 0.7f,
					endFlashScale = Vector3.one * 1.7f;
			revealFlash.transform.localScale = startFlashScale;
			AudioManager.instance.PlaySound(AudioManager.instance.cardFlip);
			// Over 0.2 s with sine ease, the flash grows from 0.7 to 1.7 and the info panel grows
			// back in.
			while (elapsed < duration)
			{
				yield return null;

				elapsed += Time.deltaTime;

				t = elapsed / duration;
				t = Mathf.Sin(t * Mathf.PI * 0.5f);

				this.cardInfoPanel.transform.localScale = Vector3.Lerp(tiny, Vector3.one, t);
				revealFlash.transform.localScale = Vector3.Lerp(startFlashScale, endFlashScale, t);

				// Past 0.6 the flash fades linearly; t = 0.8 gives (0.8 - 0.6) / 0.4 = 0.5, so
				// alpha 0.5.
				if (t > 0.6f)
				{
					float result = (t - 0.6f) / 0.4f;
					flashGroup.alpha = 1 - result;

					// The first frame past that point shows the card face and destroys its back,
					// which also takes it out of cardBacks.
					if (!card.gameObject.activeSelf)
					{
						card.gameObject.SetActive(true);

						var tmt = card.Model() as Teammate;
						if(tmt != null)
						{
                            var loot = cardToLootMap[card];
                            var img = card.GetComponentInChildren<AlliedCombatantImage>();
							// A shard drop for a locked teammate is greyed when the current
							// fragments plus the drop still fall short of the next grade.
							img.SetGreyScale((loot.type == LootType.Shard && !tmt.IsUnlocked() && tmt.Fragments + loot.quantity < tmt.FragmentsForNextGrade()));
						}
						
						cardBacks.Remove(cardsBack);
						Destroy(cardsBack.gameObject);
					}
				}
			}

			this.cardInfoPanel.transform.localScale = Vector3.one;

			Destroy(revealFlash);

			this.AddSheenToCard(card);
			// The loot is only granted inside PresentGain, after the flip.
			yield return this.PresentGain();

			// The defeated label plays once, after the card, and the flag is reset for later
			// packs.
			if (this.challengerDefeatedDrop)
			{
				yield return new WaitForSeconds(0.2f);
				yield return this.ChallengerDefeatedRoutine();
				this.challengerDefeatedDrop = false;
			}
		}

		if (outOfCards)
		{
            // Counts every item passed in, including loot granted without a card. More than one
            // shows the summary; otherwise the dialog closes unless another pack is waiting.
            if (this.presentedLoot.Length + (this.currencyGrants != null ? this.currencyGrants.Length : 0) > 1)
			{
				this.ShowSummary(true);
			}
			else
			{
				_presentingCards = false;
				if(!_pendingCards)
				{
					this.HideScreen();
				}
			}

			this.activeCard = null;
			this.animating = false;
			yield break;
		}
		else if (presentedCards.Count == 0 && this.showFreeCardWhenDone && AdManager.instance.canShowVideoAd())
		{
			this.adForCardButton.gameObject.SetActive(true);

			ImageSheen imageSheen = this.adForCardButton.GetComponent<ImageSheen>();
			if(imageSheen == null)
			{
				imageSheen = this.adForCardButton.gameObject.AddComponent<ImageSheen>();
				imageSheen.zRotation = -30f;
				imageSheen.speed = 450;
				imageSheen.autoSheen = false;
			}

			imageSheen.PerformSheen();

			StartCoroutine(this.PauseForAddButton());
		}

		this.animating = false;
	}

	private IEnumerator PauseForAddButton()
	{
		//	Pausing for the "free pack" ad button
		//	NOTE: This has to be handled in a weird way, because
		//	"PresentCard" will get called again when an ad
		//	is completed or part of it is skipped, which will
		//	lead to the player being given like 15 free packs

		adButtonClicked = false;
		// While set, ScreenTapped does nothing. If the button was clicked, it stays set after this
		// routine ends, and AdCompleted clears it whether or not the ad was watched.
		pauseForAdButton = true;

		float elapsed = 0f;

		//	wait for player to touch ad button/skip the cards
		while (!adButtonClicked && elapsed < 1.5f)
		{
			yield return null;
			elapsed += Time.deltaTime;
		}

		//	if the player hasnt clicked the ad button yet, then the player skipped the cards
		if(!adButtonClicked)
		{
			pauseForAdButton = false;
		} else
		{
			adButtonClicked = false;
		}
	}

	/// <summary>
	/// Adds a one-shot sheen to a revealed card and picks the masking sprite by card kind.
	/// </summary>
	private ImageSheen AddSheenToCard(CardPanel panel)
	{
		GameObject toSheen = panel.gameObject;

		AlliedCombatantImage combatant = panel.GetComponentInChildren<AlliedCombatantImage>();
		Image bareImage = panel.GetComponentInChildren<Image>();

		ImageSheen sheenComp = null;

		// Combatant cards get a new Image object beside their background, sized like it, so the
		// sheen is masked to the background's shape without drawing the mask.
		if (combatant != null)
		{
			//	create our image sheen object
			GameObject go = new GameObject();
			Image image = go.AddComponent<Image>();

			AlliedCombatantBackground cardBack = combatant.GetComponentInChildren<AlliedCombatantBackground>();
			go.transform.SetParent(cardBack.transform.parent, false);

			(go.transform as RectTransform).CloneRectTransform(cardBack.transform as RectTransform);

			toSheen = go;
			sheenComp = toSheen.AddComponent<ImageSheen>();
			sheenComp.OwnerImage.sprite = cardBack.GetComponent<Image>().sprite;
			sheenComp.OwnerMask.showMaskGraphic = false;
		}
		else if (panel is CurrencyPanel && bareImage != null)
		{
			sheenComp = toSheen.AddComponent<ImageSheen>();
			sheenComp.OwnerImage.sprite = SpriteManager.instance.GetSprite("card-gold-bucket_of_gold");
			sheenComp.OwnerMask.showMaskGraphic = false;
		}
		else if(bareImage != null)
		{
			sheenComp = toSheen.AddComponent<ImageSheen>();
			sheenComp.OwnerImage.sprite = bareImage.sprite;
			sheenComp.OwnerMask.showMaskGraphic = true;
		}
		//	panels without an image or an animated combatant still get a plain sheen
		else
		{
			sheenComp = toSheen.AddComponent<ImageSheen>();
		}

		// Every branch ends with the same setup: manual start, -30 degree tilt, speed 650, one
		// sweep.
		sheenComp.autoSheen = false;
		sheenComp.zRotation = -30f;

		sheenComp.speed = 650;
		sheenComp.PerformSheen();

		return sheenComp;
	}

	/// <summary>
	/// we either got some teammate fragments or a new unlocked teammate. let the player know they got it
	/// </summary>
	private IEnumerator PresentGain()
	{
		// Grants the active card's item and plays its feedback. Only teammate and currency-grant
		// models take a branch; any other model gets no animation.
		if (this.activeCard == null)
		{
			yield break;
		}

		bool newCard = false;
		int fragments = 0;
		int currentFragments = 0;
		int fragmentDenominator = 0;

		int trueFragments = 0;

		var tmt = activeCard.Model() as Teammate;
		var itemGrant = activeCard.Model() as CurrencyGrant;

		if (tmt != null)
		{
			var loot = cardToLootMap[activeCard];

			// Adds a new summary card built from the loot, since the revealed card is destroyed
			// when the next one slides in.
			AddSummaryCard(CardManager.instance.CardForLoot(loot));

			var wasUnlocked = tmt.IsUnlocked();
			// Unlock state and fragment count are read before the grant, so the bar can animate
			// from the old value.
			currentFragments = tmt.Fragments;

			LootTableManager.instance.GrantLoot(loot);

			if (!wasUnlocked && tmt.IsUnlocked())
			{
				newCard = true;
				//	new card voice over
				AudioManager.instance.PlayVoiceOver("teammate_appearance", tmt.Identifier);
			}
			else
			{
				// A shard drop adds its quantity. Any other drop on an already-owned teammate
				// turns into duplicate fragments. The target is the unlock cost of the minimum
				// grade while locked, otherwise the cost of the next grade.
				fragments = loot.type == LootType.Shard ? loot.quantity : LootTableManager.instance.FragmentsForDuplicate(tmt);
				fragmentDenominator = (int)ConfigManager.instance.GetFragmentCostForGrade(!tmt.IsUnlocked() ? tmt.MinimumGrade : tmt.Grade + 1);
				trueFragments = tmt.Fragments;
			}
		}
		else if (itemGrant != null)
		{
			Loot theLoot;
			// Only loot-based currency cards are granted here; cards from extraGrants just get a
			// summary entry, and their currency is redeemed in the particle callback below.
			if (this.cardToLootMap.TryGetValue(activeCard, out theLoot))
			{
				LootTableManager.instance.GrantLoot(theLoot);
				this.AddSummaryCard(CardManager.instance.CardForLoot(theLoot));
			}
			else
			{
				this.AddSummaryCard(CardManager.instance.CardForCurrency(itemGrant.Currency, itemGrant.Amount));
			}

			FloatingCurrency.FloatingCurrencyType particleType = FloatingCurrency.FloatingCurrencyType.Cash;

			CurrencyContainer currContainer = null;
			if (itemGrant.Currency == "coin")
			{
				currContainer = _cashContainer.GetComponent<CurrencyContainer>();
				particleType = FloatingCurrency.FloatingCurrencyType.Cash;
			}
			else if(itemGrant.Currency == "gold")
			{
				currContainer = _goldContainer.GetComponent<CurrencyContainer>();
				particleType = FloatingCurrency.FloatingCurrencyType.Gold;
			}
			else if (itemGrant.Currency == "event_point")
			{
				currContainer = _tokenContainer.GetComponent<CurrencyContainer>();
				particleType = FloatingCurrency.FloatingCurrencyType.EventToken;
			}
			else if (itemGrant.Currency == "perk_point")
			{
				currContainer = _perkPointContainer.GetComponent<CurrencyContainer>();
				particleType = FloatingCurrency.FloatingCurrencyType.PerkPoint;
			}

			// The container icon's centre, in world space, is where the floating currency
			// particles fly to.
			var destination = currContainer.CurrencyIcon.rectTransform.GetPivotedLocalPosition(new Vector2(0.5f, 0.5f));
			destination = currContainer.CurrencyIcon.transform.parent.TransformPoint(destination);

			this.ActivateCurrencyContainer(currContainer.gameObject);

			bool doneAnimating = false;
			var particlePosition = this.activeCard.transform.position;

			var config = new FloatingCurrencyConfig()
			{
				startPosition = particlePosition,
				destination = destination,
				type = particleType,
				callback = () =>
				{
					InventoryManager.instance.RedeemPendingCurrency(itemGrant.Currency, itemGrant.Amount, true, 8);
					doneAnimating = true;
				},
				desiredZ = -0.5f,
				relativeStrength = 2f,
				burstRadius = 3f
			};
			config.batchSize = config.EstimatedCount();

			GameController.instance.PresentCurrencyAnimation(config);

			// Waits for the particles to arrive, then returns early so the fragment and new-card
			// feedback below is skipped for currency.
			while(!doneAnimating)
			{
				yield return null;
			}
			yield break;
		}

		if (newCard)
		{
			this.PlayGradeUnlockSound(this.activeCard.CardGrade());
			this.gainedFragmentsContainer.gameObject.SetActive(false);
			this.newCardText.gameObject.SetActive(true);
			EpicElement epicness = newCardText.GetComponent<EpicElement>();
			epicness.performSlideIn = false;
			bool epicnessDone = false;

			// The handler clears the whole event after it fires, so repeated reveals do not stack
			// handlers.
			epicness.OnDoneBeingEpic += delegate{
				epicnessDone = true;
				epicness.OnDoneBeingEpic = null;
			};

			epicness.BeEpic();

			while (!epicnessDone)
			{
				yield return null;
			}

			//	if the card gained star(s), show a bonus burst for our stars
			if (tmt != null)
			{
				this.starBonusText.gameObject.SetActive(true);

				// The teammate's minimum grade is passed as the number of stars just gained.
				yield return this.AnimateStarBonus(tmt.MinimumGrade);
			}
		}
		else if (fragments > 0)
		{
			TLDebug.LogFormat("GRANTING {0} fragments: bar should go from {1} to {2} (true frags: {3})", fragments, currentFragments, currentFragments + fragments, trueFragments);

			int gainedFragments = fragments;

			this.gainedFragmentsLabel.text = string.Format("x{0}", fragments);
			this.gainedFragmentsContainer.gameObject.SetActive(true);

			this.fragmentBar.gameObject.SetActive(true);

			this.fragmentBar.SetUnlocked(tmt == null || tmt.IsUnlocked());

			StartCoroutine(this.gainedFragmentsContainer.gameObject.FadeAlphaRoutine(0, 1, 0, 0));

			// Progress text shows only while the teammate still has fewer fragments than its next
			// grade needs.
			if (tmt != null && tmt.Fragments < tmt.FragmentsForNextGrade())
			{
				shardProgressText.gameObject.SetActive(true);
				if (tmt.IsUnlocked())
				{
					shardProgressText.GetComponent<Localize>().SetTerm("Dialogs/RevealCard/UpgradeProgress");
				}
				else
				{
					shardProgressText.GetComponent<Localize>().SetTerm("Dialogs/RevealCard/CollectToUnlock");
				}
				shardProgressText.GetComponent<LocalizationParamsManager>().SetParameterValue("SHARDS", fragmentDenominator.ToString());
			}
			// Bar starts at the fragment count from before the grant and then counts up one
			// fragment per frame. For example, 3 fragments on 7 of 10 runs the bar 7 to 10 while
			// the label counts x3 down to x0.
			fragmentBar.SetValue(currentFragments, fragmentDenominator);

			var zoom = new GoTweenConfig();
			zoom.scale(1.1f);
			zoom.loopType = GoLoopType.PingPong;
			zoom.iterations = 2;
			zoom.easeType = GoEaseType.QuadInOut;

			Go.to(this.gainedFragmentsContainer.transform, 0.05f, zoom);

			yield return new WaitForSeconds(0.3f);

			bool doneAnimating = false;
			var shardIcons = new FloatingCurrencyConfig()
			{
				type = FloatingCurrency.FloatingCurrencyType.Shard,
				startPosition = this.gainedFragmentsContainer.GetComponentInChildren<Image>().transform.position + new Vector3(-0.25f, 0, 0)
			};

			var shardDestination = fragmentBar.icon.rectTransform.GetPivotedLocalPosition(new Vector2(0.5f, 0.5f));
			shardDestination = fragmentBar.icon.rectTransform.parent.TransformPoint(shardDestination);

			// Burst size scales with the drop: 50 fragments give strength 2 and a batch of 2; 10
			// give 0.4 and a batch of 1.
			shardIcons.relativeStrength = fragments / 25f;
			shardIcons.batchSize = (shardIcons.relativeStrength > 1f ? 2 : 1);
			shardIcons.destination = shardDestination;
			shardIcons.callback = () => { doneAnimating = true; };
			shardIcons.burstRadius = 0.5f;
			shardIcons.desiredZ = -0.5f;

			GameController.instance.PresentCurrencyAnimation(shardIcons);

			yield return new WaitForSeconds(0.2f);

			for (int i = 0; i < fragments; i++)
			{
				this.fragmentBar.ChangeValue(1);
				gainedFragments--;

				this.gainedFragmentsLabel.text = string.Format("x{0}", gainedFragments);

				yield return null;
			}


			StartCoroutine(this.gainedFragmentsContainer.gameObject.FadeAlphaRoutine(1, 0, 0.2f, 0));

			if (tmt != null && tmt.Fragments >= tmt.FragmentsForNextGrade())
			{
				//	if we can unlock or upgrade this teammate, tell the player naow!
				upgradeAvailableText.gameObject.SetActive(true);
				if(upgradeAvailableText.GetComponent<EpicElement>())
					upgradeAvailableText.GetComponent<EpicElement>().BeEpic();
			}

			//	animate a sheen across the bar
			yield return this.fragmentBar.AnimateSheen();

			// Holds the routine until the shard particles land, so the next tap cannot start
			// early.
			while (!doneAnimating)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Counts the displayed star bonus up from its value before the new stars to its current value,
	/// one percent per frame.
	/// </summary>
	private IEnumerator AnimateStarBonus(int newStars)
	{
		var totalStars = TeammateManager.instance.GetTotalStars();
		// Boosts are scaled to whole percents; for example a boost of 0.12 before and 0.15 after
		// gives previousBonus 12 and delta 3.
		var previousBonus = Mathf.RoundToInt((float)TeammateManager.instance.GetBoostForStars(totalStars - newStars) * 100f);
		var delta = Mathf.RoundToInt((float)TeammateManager.instance.GetBoostForStars() * 100f) - previousBonus;
		var paramsMgr = this.starBonusText.GetComponent<LocalizationParamsManager>();

		SpriteManager.instance.ReplaceTextWithIcons(this.starBonusText);
		this.starBonusText.imageOffset = new Vector2(0f, -10f);

		// Inclusive loop: with delta 3 it shows 12% (+3%), 13% (+2%), 14% (+1%), 15% (+0%),
		// holding 0.5 s on the first frame.
		for (int i = 0; i <= delta; i++)
		{
			paramsMgr.SetParameterValue("BONUS", string.Format(InventoryManager.instance.GetCultureInfo(false), "{0:#,0%}", (previousBonus + i) / 100d));
			paramsMgr.SetParameterValue("DELTA", string.Format(InventoryManager.instance.GetCultureInfo(false), "<color=#60ff00>({0:+#,0%})</color>", (delta - i) / 100d));
			yield return i == 0 ? new WaitForSeconds(0.5f) : null;
		}

		paramsMgr.SetParameterValue("DELTA", string.Empty);
	}

	/// <summary>
	/// Shows the challenger-defeated label and waits for its epic animation to finish, using the
	/// same self-clearing handler as the new-card text.
	/// </summary>
	private IEnumerator ChallengerDefeatedRoutine()
	{
		this.challengerDefeatedLabel.gameObject.SetActive(true);
		EpicElement epicness = this.challengerDefeatedLabel.GetComponent<EpicElement>();
		epicness.performSlideIn = false;

		bool epicnessDone = false;

		epicness.OnDoneBeingEpic += delegate {
			epicnessDone = true;
			epicness.OnDoneBeingEpic = null;
		};

		epicness.BeEpic();

		while(!epicnessDone)
		{
			yield return null;
		}
		Debug.Log("Done with challenger");
	}

	/// <summary>
	/// Slides one currency container in from 1.5 widths off its resting spot. The resting spot goes
	/// into a shared field that DismissCurrencyContainer and ShowSummaryRoutine use to restore it.
	/// </summary>
	private void ActivateCurrencyContainer(GameObject currencyContainer)
	{
		Vector2 originalPos;
		Vector2 offscreenPos;

		//	bleh rect transforms...bleh...
		RectTransform containerTransform = currencyContainer.transform as RectTransform;
		
		//	get the original position
		originalPos = containerTransform.anchoredPosition;

		//	remember the original position, so we can restore it later
		_containerOriginalPosition = originalPos;

		//	coin container comes from the left, gems come from the right
		if (currencyContainer == _cashContainer || currencyContainer == _tokenContainer)
		{
			// Cash and event-token containers start offset towards +x; gold and perk-point
			// containers start towards -x.
			offscreenPos = originalPos + new Vector2(containerTransform.rect.width * 1.5f, 0);
		}
		else
		{
			offscreenPos = originalPos - new Vector2(containerTransform.rect.width * 1.5f, 0);
		}

		//	time, yo
		float duration = 0.2f;

		//	make sure there are no other tweens
		Go.killAllTweensWithTarget(containerTransform);

		//	set its position to offscreen, then animate the slidin'!
		containerTransform.anchoredPosition = offscreenPos;
		currencyContainer.gameObject.SetActive(true);

		var containerTweenConfig = new GoTweenConfig();
		containerTweenConfig.anchoredPosition(originalPos, false);
		containerTweenConfig.easeType = GoEaseType.QuadOut;
		containerTweenConfig.onComplete(x =>
		{
			//	do nothing
		});

		Go.to(containerTransform, duration, containerTweenConfig);
	}

	/// <summary>
	/// Slides the first active currency container, checked in the order cash, gold, token, perk
	/// points, out to the side it came from. On completion it is deactivated and put back at the
	/// stored position.
	/// </summary>
	private void DismissCurrencyContainer()
	{
		GameObject activeContainer = null;
		RectTransform trans = null;
		Vector2 offscreenPos = Vector2.zero;

		//	check which container is active
		if (_cashContainer.activeSelf)
		{
			activeContainer = _cashContainer;
			trans = activeContainer.transform as RectTransform;

			//	coin comes from the left, gems come from the right
			offscreenPos = _containerOriginalPosition + new Vector2(trans.rect.width * 1.5f, 0);
		}
		else if (_goldContainer.activeSelf)
		{
			activeContainer = _goldContainer;
			trans = activeContainer.transform as RectTransform;

			//	coin comes from the left, gold come from the right
			offscreenPos = _containerOriginalPosition - new Vector2(trans.rect.width * 1.5f, 0);
		}
		else if (_tokenContainer.activeSelf)
		{
			activeContainer = _tokenContainer;
			trans = activeContainer.transform as RectTransform;

			//	coin comes from the left, gems come from the right
			offscreenPos = _containerOriginalPosition + new Vector2(trans.rect.width * 1.5f, 0);
		}
		else if (_perkPointContainer.activeSelf)
		{
			activeContainer = _perkPointContainer;
			trans = activeContainer.transform as RectTransform;

			//	coin comes from the left, gems come from the right
			offscreenPos = _containerOriginalPosition - new Vector2(trans.rect.width * 1.5f, 0);
		}

		if (activeContainer != null)
		{
			//	animate the container for the currency off-screen
			float duration = 0.2f;

			Go.killAllTweensWithTarget(trans);

			var containerTweenConfig = new GoTweenConfig();
			containerTweenConfig.anchoredPosition(offscreenPos, false);
			containerTweenConfig.easeType = GoEaseType.QuadOut;
			containerTweenConfig.onComplete(x =>
			{
				activeContainer.gameObject.SetActive(false);
				//	revert back to its original position for the next time its used
				trans.anchoredPosition = _containerOriginalPosition;
			});

			Go.to(trans, duration, containerTweenConfig);
		}
	}

	/// <summary>
	/// Only grades 3 and 4 have unlock clips; other grades play nothing here.
	/// </summary>
	private void PlayGradeUnlockSound(int grade)
	{
		if (grade == 3)
		{
			AudioManager.instance.PlayBackgroundClip(AudioManager.instance.cardUnlock3);
		}
		else if (grade == 4)
		{
			AudioManager.instance.PlayBackgroundClip(AudioManager.instance.cardUnlock4);
		}

	}

	private void ShowSummary(bool animated = false)
	{
		StartCoroutine(ShowSummaryRoutine(animated));
	}

	/// <summary>
	/// Shows the summary and collect button over the reveal area. animating stays set during the
	/// slide, so taps wait.
	/// </summary>
	private IEnumerator ShowSummaryRoutine(bool animated)
	{
		this.animating = true;

		this.skipButton.transform.parent.gameObject.SetActive(false);

		//	slide on a summary, which stays until the collect button is tapped
		this.summaryArea.gameObject.SetActive(true);
		this.summaryArea.GetComponent<CanvasGroup>().alpha = 1;

		this.summaryArea.GetComponentInChildren<ScrollRect>().content.anchoredPosition = new Vector2(0, 0);
		// Vertical scrolling is enabled only for more than 10 summary cards.
		this.summaryArea.GetComponentInChildren<ScrollRect>().vertical = (summaryCards.Count > 10);

		cardInfoPanel.gameObject.SetActive(false);

		fragmentBar.gameObject.SetActive(false);
		this.newCardText.gameObject.SetActive(false);
		this.starBonusText.gameObject.SetActive(false);
		this.challengerDefeatedLabel.gameObject.SetActive(false);
		this.gainedFragmentsContainer.gameObject.SetActive(false);
		shardProgressText.gameObject.SetActive(false);
		this.upgradeAvailableText.gameObject.SetActive(false);

		collectButton.gameObject.SetActive(true);

		if (!animated)
		{
			summaryArea.anchoredPosition = Vector2.zero;
		}
		else
		{

			Vector2 start, end;
			// Slides in from one dialog width to the right over 0.2 s, linear.
			start = new Vector2(this.rectTransform.rect.size.x * 1.0f, 0);
			end = Vector2.zero;

			summaryArea.anchoredPosition = start;

			float duration = 0.2f;
			float elapsed = 0f;

			while (elapsed < duration)
			{
				float t = elapsed / duration;
				summaryArea.anchoredPosition = Vector3.Lerp(start, end, t);

				elapsed += Time.deltaTime;
				yield return null;
			}

			summaryArea.anchoredPosition = end;
		}

		//	check to see if currency is still offscreen
		//	dismiss if so
		if (_cashContainer.activeSelf)
		{
			_cashContainer.SetActive(false);
			(_cashContainer.transform as RectTransform).anchoredPosition = _containerOriginalPosition;
		}
		else if (_goldContainer.activeSelf)
		{
			_goldContainer.SetActive(false);
			(_goldContainer.transform as RectTransform).anchoredPosition = _containerOriginalPosition;
		}
		else if (_tokenContainer.activeSelf)
		{
			_tokenContainer.SetActive(false);
			(_tokenContainer.transform as RectTransform).anchoredPosition = _containerOriginalPosition;
		}
		else if (_perkPointContainer.activeSelf)
		{
			_perkPointContainer.SetActive(false);
			(_perkPointContainer.transform as RectTransform).anchoredPosition = _containerOriginalPosition;
		}

		this.animating = false;
	}

	/// <summary>
	/// Ends presentation. Both back actions are popped because which one is pushed depends on card
	/// count and skip. autoRemove is restored for other dialogs.
	/// </summary>
	private void HideScreen()
	{
		BackButtonManager.instance.PopAction(ScreenTapped);
		BackButtonManager.instance.PopAction(SkipButtonPressed);
		BackButtonManager.instance.autoRemove = true;
		gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
		this.presentCardRoutine = null;
	}

	/// <summary>
	/// After a skip, back acts as a tap, which closes the summary that skip brings up.
	/// </summary>
	private void SkipButtonPressed()
	{
		BackButtonManager.instance.PopAction(SkipButtonPressed);
		BackButtonManager.instance.PushAction(ScreenTapped);
		StartCoroutine(this._SkipButtonPressed());
	}

	/// <summary>
	/// Set from the ad callback and reset for each pack.
	/// </summary>
	private bool adWatched = false;
	/// <summary>
	/// Ad result handler. A watched ad ends this presentation, discards the last card and adds one
	/// free-pack drop to the inventory.
	/// </summary>
	private void AdCompleted(bool watched)
	{
		this.adWatched = watched;

		this.pauseForAdButton = false;
		if (this.adWatched)
		{
			this._presentingCards = false;
			if (this.activeCard != null)
			{
				Destroy(this.activeCard.gameObject);
			}
			this.activeCard = null;

			InventoryManager.instance.ChangeInventory("loot_drop-free_pack", 1.0, false);

			this.adForCardButton.gameObject.SetActive(false);

			// Cleared so OnDisable does not log the offer as unused.
			this.showFreeCardWhenDone = false;

			AppsFlyerManager.instance.TrackEvent("af_content_view", new Dictionary<string, string>(){
				{ "af_content_type", "free-pack" }
			});

			AnalyticsManager.instance.TagEvent("Free Pack", new Dictionary<string, object>() { { "Watched Ad", true } });
		}
	}

	/// <summary>
	/// Grants everything still face down at once, then shows the summary. The list is copied and
	/// cleared first, so taps during the wait find no cards.
	/// </summary>
	private IEnumerator _SkipButtonPressed()
	{
		List<CardPanel> remainingCards = new List<CardPanel>(presentedCards);

		presentedCards.Clear();

		this.cardInfoPanel.gameObject.SetActive(false);

		// Lets the current reveal or gain finish before its coroutine is stopped, so a grant is
		// never cut off halfway.
		while (animating)
		{
			yield return null;
		}

		if (this.presentCardRoutine != null)
		{
			StopCoroutine(presentCardRoutine);
		}

		// With no card left and none face up, skip does nothing further.
		if (remainingCards.Count > 0 || activeCard != null)
		{
			for (int i = 0; i < remainingCards.Count; i++)
			{
				// Loot-based cards are granted and summarised from their loot; currency-grant
				// cards are redeemed directly.
				if(this.cardToLootMap.ContainsKey(remainingCards[i]))
				{
					var loot = this.cardToLootMap[remainingCards[i]];
					var realCard = CardManager.instance.CardForLoot(loot);

					AddSummaryCard(realCard);

					LootTableManager.instance.GrantLoot(loot);
				}
				
				var itemGrant = remainingCards[i].Model() as CurrencyGrant;
				if (itemGrant != null)
				{
					Debug.LogFormat("SKIP GRANT OF {0} {1}", itemGrant.Amount, itemGrant.Currency);
					InventoryManager.instance.RedeemPendingCurrency(itemGrant.Currency, itemGrant.Amount, false, 8);
					
					//	if we already have it in our list, dont add another
					if (!this.cardToLootMap.ContainsKey(remainingCards[i]))
					{
						AddSummaryCard(CardManager.instance.CardForCurrency(itemGrant.Currency, itemGrant.Amount));
					}
				}

				if (remainingCards[i] != null)
				{
					Destroy(remainingCards[i].gameObject);
				}
			}

			for (int i = 0; i < cardBacks.Count; i++)
			{
				Destroy(cardBacks[i].gameObject);
			}
			cardBacks.Clear();

			if (activeCard != null)
			{
				Destroy(activeCard.gameObject);
			}

			ShowSummary(true);
		}
	}

	/// <summary>
	/// Writes the formatted count into the AMOUNT parameter of the localized remaining-cards label.
	/// </summary>
	private void SetCardsRemaining(int number)
	{
		this.cardsRemainingLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", IdleEngine.Helpers.StringFormatter.FormatValueString(number));
	}

}
