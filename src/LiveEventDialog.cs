/*
 * Drives the dialog for one live event: title, description, image, reward tier panels, a
 * once-per-second countdown, the leaderboard, and the join and collect flows. SetLiveEvent
 * supplies the event and shows the dialog. SetupUI builds the tier panels when the event changes
 * or an asset bundle loads, and RefreshLiveEvent switches between the join, info and collect
 * panels and syncs the leaderboard rows. Joining goes through the prestige dialog:
 * JoinButtonPressed, then PlayerPrestiged with the user's answer, then PlayerPrestigeFinished from
 * GameController, which asks LiveEventsManager to join. Collecting grants the current tier's
 * rewards, clears the event and hides the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventDialog : MonoBehaviour
{
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Text timeDescText;
    [SerializeField]
    private Text timeText;
    [SerializeField]
    private Image eventImage;
    [SerializeField]
    private Text instructionsText;
    
    [SerializeField]
    private GameObject leaderboardCellContainer;
    
    /// <summary>
    /// Pinned cell above the prize list that shows the local player's own entry.
    /// </summary>
    [SerializeField]
    private LeaderboardCell leaderboardCell;
    [SerializeField]
    private WrestlerTabButton prizeButton;
    [SerializeField]
    private WrestlerTabButton leaderboardButton;
    [SerializeField]
    private ScrollRect prizeScroll;
    [SerializeField]
    private ScrollRect leaderScroll;
    
    [SerializeField]
    private GameObject joinContainer;
    [SerializeField]
    private Button joinButton;

    [SerializeField]
    private GameObject infoPanel;
    
    [SerializeField]
    private GameObject collectPanel;

    [SerializeField]
    private PrizePanel collectPrizePanel;
    
    [SerializeField]
    private Text collectRankText;
    [SerializeField]
    private Button collectButton;

    [SerializeField]
    private PrizePanel prizePanelPrefab;
    [SerializeField]
    private LeaderboardCell leaderboardCellPrefab;

    /// <summary>
    /// Sprite laid over the prize panel of the tier the player currently falls in.
    /// </summary>
    [SerializeField]
    private Sprite youBg;

    private IdleEngine.Models.LiveEvent liveEvent;

    /// <summary>
    /// Prize panel highlighted as the player's current tier; the prize tab scrolls to it.
    /// </summary>
    private PrizePanel currentPrizePanel;
    /// <summary>
    /// Leaderboard row holding the local player's entry; the leaderboard tab scrolls to it.
    /// </summary>
    private LeaderboardCell currentLeaderboardCell;

    /// <summary>
    /// Whole seconds of unscaled time for the previous and current frame; Update redraws the
    /// countdown only when they differ.
    /// </summary>
    private int lastTime;
    private int newTime;
    /// <summary>
    /// Set by PlayerPrestiged when the user accepts the prestige, then read and cleared by
    /// PlayerPrestigeFinished.
    /// </summary>
    private bool waitingToJoinEvent = false;

    /// <summary>
    /// Reused buffer of non-loot reward grants built while collecting.
    /// </summary>
    List<CurrencyGrant> pendingGrants = new List<CurrencyGrant>();

    private void LiveEventsUpdated(bool b)
    {
        // An inactive dialog skips this update; OnEnable refreshes it when it is shown again.
        if (gameObject.activeInHierarchy)
        {
            RefreshLiveEvent();
        }
    }

    private void Start()
    {
        // Both subscriptions are removed again in OnDestroy.
        LiveEventsManager.instance.OnLiveEventsUpdated += LiveEventsUpdated;
        BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleDownloaded;

        collectButton.onClick.AddListener(CollectButtonClicked);
        joinButton.onClick.AddListener(JoinButtonPressed);

        prizeButton.OnTabClicked += () =>
        {
            // On the prize tab, the pinned player cell appears only once the event has been
            // joined.
            leaderboardCellContainer.SetActive(liveEvent != null && liveEvent.HasJoined());
            if (currentPrizePanel != null)
            {
                StartCoroutine(ScrollTo(prizeScroll, currentPrizePanel.transform as RectTransform));
            }
        };

        leaderboardButton.OnTabClicked += () =>
        {
            // The leaderboard list already contains the player's row, so the pinned cell is hidden
            // on this tab.
            leaderboardCellContainer.SetActive(false);
            if (currentLeaderboardCell != null)
            {
                StartCoroutine(ScrollTo(leaderScroll, currentLeaderboardCell.transform as RectTransform));
            }
        };

        // Opens on the prize tab.
        prizeButton.OnClick();
        
        GuideManager.instance.SetComponentForKey("JoinLiveEventButton", joinButton, true);

        if (LiveEventsGuide.instance.CanGuideStart())
        {
            LiveEventsGuide.instance.GuideStart();
        }
    }

    private void OnEnable()
    {
        // liveEvent is still null on an enable before SetLiveEvent has run, so there is nothing to
        // refresh yet.
        if (liveEvent != null)
        {
            RefreshLiveEvent();
        }
        
        if (prizeButton.gameObject.activeInHierarchy)
        {
            prizeButton.OnClick();
        }
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
        LiveEventsManager.instance.OnLiveEventsUpdated -= LiveEventsUpdated;
        BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleDownloaded;
    }

    private void Update()
    {
        // Truncating to whole seconds makes the body run about once per second; 12.1 and 12.9 both
        // give 12.
        newTime = (int)Time.unscaledTime;
        if (newTime != lastTime)
        {
            if (liveEvent == null)
                return;

            if (liveEvent.HasJoined())
            {
                if (liveEvent.TimeLeft() <= 0)
                {
                    // Once the collect panel is up, the refresh is not repeated every second.
                    if (!collectPanel.activeInHierarchy)
                    {
                        RefreshLiveEvent();
                    }

                    timeDescText.GetComponent<Localize>().SetTerm("Dialogs/LiveEvent/EventEnded");
                    timeText.gameObject.SetActive(false);
                }
                else
                {
                    timeDescText.GetComponent<Localize>().SetTerm("Dialogs/LiveEvent/TimeRemaining");
                    timeText.gameObject.SetActive(true);
                    timeText.text = StringFormatter.TimeStringForSeconds((int)liveEvent.TimeLeft(), true);
                }
            }
            else
            {
                // Before joining, the countdown runs to the event's end, measured against
                // BackendManager's time.
                TimeSpan left = liveEvent.end.Subtract(BackendManager.instance.GetTime());
                if (left.TotalSeconds > 0)
                {
                    timeDescText.GetComponent<Localize>().SetTerm("Dialogs/LiveEvent/TimeLeftToJoin");
                    timeText.gameObject.SetActive(true);
                    timeText.text = StringFormatter.TimeStringForSeconds((int) left.TotalSeconds, true);
                }
                else
                {
                    timeDescText.GetComponent<Localize>().SetTerm("Dialogs/LiveEvent/EventEnded");
                    timeText.gameObject.SetActive(false);
                    // Joining is disabled once the end has passed.
                    joinButton.interactable = false;
                }
            }

            lastTime = newTime;
        }
    }

    public void SetLiveEvent(IdleEngine.Models.LiveEvent liveEvent)
    {
        // Shows the dialog even when the same event is passed in again.
        gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
        
        // The tier panels are rebuilt only for a different event, while the state below is
        // refreshed on every call.
        if (this.liveEvent != liveEvent)
        {
            this.liveEvent = liveEvent;
            
            SetupUI();
        }

        RefreshLiveEvent();
    }

    private void SetupUI()
    {
        GenericDialog dialog = GetComponentInParent<GenericDialog>();
        if (dialog != null)
        {
            // The title goes on the enclosing GenericDialog, if one exists.
            dialog.SetTitleText(LocalizationManager.GetTermTranslation(liveEvent.config.GetNameTerm()));
        }
        descriptionText.GetComponent<Localize>().SetTerm(liveEvent.config.GetLongDescriptionTerm());

        eventImage.sprite = SpriteManager.instance.GetSprite(liveEvent.config.icon);

        PrizePanel[] prizePanels = prizeScroll.content.GetComponentsInChildren<PrizePanel>();

        // Loops to the larger of the tier count and the existing panel count, reusing panels by
        // position. With 3 tiers and 5 panels, panels 0 to 2 are updated and panels 3 and 4 are
        // destroyed. With 5 tiers and 3 panels, two new panels are created.
        for (int i = 0; i < liveEvent.config.rewardTiers.Count || i < prizePanels.Length; i++)
        {
            if (i >= liveEvent.config.rewardTiers.Count)
            {
                Destroy(prizePanels[i].gameObject);
            }
            else if (i >= prizePanels.Length)
            {
                PrizePanel panel = Instantiate(prizePanelPrefab);
                // Passing false keeps the prefab's local layout values under the scroll content.
                panel.transform.SetParent(prizeScroll.content.transform, false);
                // Tier numbers passed to the panel are 1-based.
                panel.SetRewardTier(liveEvent.config.rewardTiers[i], i + 1);
            }
            else
            {
                PrizePanel panel = prizePanels[i];
                panel.SetRewardTier(liveEvent.config.rewardTiers[i], i + 1);
            }
        }
    }

    public void OnAssetBundleDownloaded(string bundle)
    {
        if (liveEvent == null)
        {
            return;
        }
        // Re-runs the sprite and term lookups after any bundle loads, then refreshes the state.
        SetupUI();
        RefreshLiveEvent();
    }

    public void RefreshLiveEvent()
    {
        if (liveEvent == null)
        {
            return;
        }
        
        bool joined = liveEvent.HasJoined();

        joinContainer.SetActive(!joined);

        // The pinned cell shows only while the prize tab is visible, matching the tab handlers in
        // Start.
        leaderboardCellContainer.SetActive(joined && prizeScroll.gameObject.activeInHierarchy);

        if (joined)
        {
            leaderboardButton.SetInteractable(true);
            // playerRank is the displayed rank and also chooses the pinned cell's background.
            leaderboardCell.SetEntryData(liveEvent.playerEntry, liveEvent.playerRank);

            LiveEventRewardTier rewardTier = liveEvent.GetCurrentRewardTier();

            // A joined event whose time has run out switches to the collect panel.
            if (liveEvent.TimeLeft() <= 0)
            {
                collectPanel.SetActive(true);
                infoPanel.SetActive(false);
                collectButton.interactable = true;

                collectRankText.GetComponent<LocalizationParamsManager>().SetParameterValue("RANK",
                    liveEvent.playerRank.ToString(InventoryManager.instance.GetCultureInfo(false)), true);

                if (rewardTier != null)
                {
                    collectPrizePanel.gameObject.SetActive(true);
                    // Index 0 is passed as the tier number for the collect view.
                    collectPrizePanel.SetRewardTier(rewardTier, 0);
                }
                else
                {
                    collectPrizePanel.gameObject.SetActive(false);
                }
            }
            else
            {
                collectPanel.SetActive(false);
                infoPanel.SetActive(true);

                if (rewardTier != null)
                {
                    // Relies on the prize panels being in the same order as rewardTiers, which is
                    // how SetupUI builds them.
                    int tierIndex = liveEvent.config.rewardTiers.IndexOf(rewardTier);
                    PrizePanel panel = prizeScroll.content.GetComponentsInChildren<PrizePanel>()[tierIndex];
                    // overrideSprite leaves the panel's own sprite untouched, so clearing the
                    // override restores it.
                    panel.backgroundImage.overrideSprite = youBg;
                    if (currentPrizePanel != null && panel != currentPrizePanel)
                    {
                        // Removes the highlight from the previous tier when the player moves into
                        // another one.
                        currentPrizePanel.backgroundImage.overrideSprite = null;
                    }

                    currentPrizePanel = panel;
                }

                LeaderboardCell[] cells = leaderScroll.content.GetComponentsInChildren<LeaderboardCell>();
                // Uses the same grow, reuse and trim pattern as the prize panels. Each rank is the
                // list position plus one, so index 0 shows rank 1.
                for (int i = 0; i < liveEvent.leaderboard.Count || i < cells.Length; i++)
                {
                    LeaderboardCell cell = null;
                    if (i >= liveEvent.leaderboard.Count)
                    {
                        Destroy(cells[i].gameObject);
                    }
                    else if (i >= cells.Length)
                    {
                        cell = Instantiate(leaderboardCellPrefab);
                        cell.transform.SetParent(leaderScroll.content.transform, false);
                        cell.SetEntryData(liveEvent.leaderboard[i], i + 1);
                    }
                    else
                    {
                        cell = cells[i];
                        cell.SetEntryData(liveEvent.leaderboard[i], i + 1);
                    }

                    // cell stays null for rows being destroyed, so they are skipped here.
                    if (cell != null && cell.entryData.playerId == BackendManager.instance.playfabID)
                    {
                        currentLeaderboardCell = cell;
                    }
                }
            }
        }
        else
        {
            leaderboardButton.SetInteractable(false);
            
            collectPanel.SetActive(false);
            infoPanel.SetActive(true);
            TimeSpan left = liveEvent.end.Subtract(BackendManager.instance.GetTime());
            // The join button is enabled only before the event's end.
            if (left.TotalSeconds <= 0)
                joinButton.interactable = false;
            else
            {
                joinButton.interactable = true;
                joinButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/LiveEvent/JoinEvent");
            }
        }
    }

    private IEnumerator ScrollTo(ScrollRect scrollRect, RectTransform trans)
    {
        if (scrollRect == null)
        {
            yield break;
        }

        //Wait a frame to ensure the scroll rect has been laid out propertly
        yield return null;
        
        float totalSize = scrollRect.content.rect.height;

        // Example: with content 1000 high and an item at y -300 that is 100 high, pos is -350 and
        // the normalized position is 1 - 0.35 = 0.65, where 1 is the top.
        float pos = trans.localPosition.y - trans.rect.height / 2;
        scrollRect.verticalNormalizedPosition =  1 + pos / totalSize;
    }

    /// <summary>
    /// Open Prestige Dialog for user consent before Live Event is initiated.
    /// </summary>
    public void JoinButtonPressed()
    {
        // Only an active event that has not been joined starts the prestige flow, and this dialog
        // hides while the prestige dialog is shown.
        if (liveEvent.IsActive() && !liveEvent.HasJoined())
        {
            gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);

            // The load handler subscribes PlayerPrestiged to the loaded dialog's answer before
            // presenting it.
            GameController.instance.prestigeDialog
                .OnLoadComplete += delegate(GameObject go)
                                   {
                                       PrestigeDialog d = go.GetComponent<PrestigeDialog>();
                                       d.OnUserResponse += PlayerPrestiged;
                                       d.Present(true);
                                   };
            
            GameController.instance.prestigeDialog.LoadAndShow("Dialogs/Prestige/TitleEvents");
        }
    }
    
    /// <summary>
    /// Callback if the Player chooses to accept or cancel the prestige.
    /// </summary>
    /// <param name="prestiged">If set to <c>true</c> prestiged.</param>
    public void PlayerPrestiged(bool prestiged)
    {
        PrestigeDialog d = null;
        // The prestige dialog's object may be missing, so the unsubscribe is guarded.
        if (GameController.instance.prestigeDialog.gameObject != null)
            d = GameController.instance.prestigeDialog.gameObject.GetComponent<PrestigeDialog>();

        if (d != null)
            d.OnUserResponse -= PlayerPrestiged;

        // Accepting sets the flag that PlayerPrestigeFinished checks before it resumes joining.
        waitingToJoinEvent = prestiged;

        //Save original num prestiges and update them once we get back in the Prestige
        if (waitingToJoinEvent == true && PlayerPrefs.HasKey("num_prestiges_pending"))
        {
            // When a saved count exists, it is written back as the num_prestiges record.
            Singleton<AchievementManager>.instance.SetRecord("num_prestiges",  PlayerPrefs.GetInt("num_prestiges_pending"));
        }
        else
        {
            // Otherwise the current num_prestiges record is stored under the pending key and
            // flushed to disk.
            PlayerPrefs.SetInt("num_prestiges_pending", (int)Singleton<AchievementManager>.instance.GetRecord("num_prestiges"));
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// This is fired from the GameController after the the prestige has finished. It is called from the
    /// GameController.Prestiged.
    /// </summary>
    public void PlayerPrestigeFinished()
    {
        //if this dialog is open, I need to jump back to it
        if (!waitingToJoinEvent)
            return;

        // Plays the voice-over keyed by the event's config identifier.
        AudioManager.instance.PlayVoiceOver("live_event", liveEvent.config.identifier);
        waitingToJoinEvent = false;

        gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);

        if (liveEvent.IsActive() && !liveEvent.HasJoined())
        {            
            // The button is disabled and relabelled while the join request runs.
            joinButton.interactable = false;
            joinButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/LiveEvent/JoiningEvent");            

            //Start Join Live Event to Backend
            Singleton<LiveEventsManager>.instance.JoinLiveEvent(liveEvent, GetSkillPrefix(), 
            (bool result) =>
            {
                //Failed joining? try again...
                if (!result)
                {
                    // On failure a popup reports the error, and its callback re-enables the join
                    // button so the player can retry.
                    GameController.instance.GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation("Dialogs/LiveEvent/JoinError"), false,
                        (bool resp) => 
                        { 
                        joinButton.interactable = true;
                        joinButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/LiveEvent/JoinEvent");                        
                        });
                }
                else
                {
                   
                    //delete the num_prestiges_pending because we are only storing them 
                    //in case of temporary Live Event prestige experience.
                    PlayerPrefs.DeleteKey("num_prestiges_pending");
                                             
                    // After a successful join, the refresh switches the dialog to the joined view.
                    RefreshLiveEvent();
                }
            });
        }
    }

    private string GetSkillPrefix()
    {
        // With no bucket type configured, no skill prefix is sent.
        if (string.IsNullOrEmpty(ConfigManager.instance.LiveEventBucketType))
        {
            return null;
        }

        double val = 0;
        
        // The bucket type names its source: "currency-X" reads the lifetime inventory of X, and
        // "record-X" reads achievement record X. Any other prefix yields null.
        if (ConfigManager.instance.LiveEventBucketType.StartsWith("currency-"))
        {
            string type = ConfigManager.instance.LiveEventBucketType.Substring("currency-".Length);
            val = InventoryManager.instance.LifetimeInventoryOfItem(type);
        }
        else if (ConfigManager.instance.LiveEventBucketType.StartsWith("record-"))
        {
            string type = ConfigManager.instance.LiveEventBucketType.Substring("record-".Length);
            val = AchievementManager.instance.GetRecord(type);
        }
        else
        {
            return null;
        }

        // ConfigManager maps the measured value to a bucket.
        return ConfigManager.instance.GetLiveEventBucketForValue(val);
    }

    public void CollectButtonClicked()
    {
        // Disabled first so a second click cannot collect again.
        collectButton.interactable = false;

        // The tier is read before CollectLiveEvent is called.
        LiveEventRewardTier rewardTier = liveEvent.GetCurrentRewardTier();
        LiveEventsManager.instance.CollectLiveEvent(liveEvent);

        pendingGrants.Clear();

        if (rewardTier != null)
        {
            List<string> items = new List<string>(rewardTier.rewards.Keys);
            List<CurrencyGrant> lootGrants = new List<CurrencyGrant>();
            for (int i = 0; i < items.Count; ++i)
            {
                string item = items[i];
                double count = rewardTier.rewards[item];

                // Any item whose ID contains "loot_drop" is added straight to inventory. Every
                // other item runs a Boost of its amount and is queued as an extra grant.
                if (item.Contains("loot_drop"))
                {
                    lootGrants.Add(new CurrencyGrant(item, count));
                }
                else
                {
                    CurrencyGrant grant = new CurrencyGrant(item, count);
                    pendingGrants.Add(grant);
                    Boost prestigeBoost = new Boost(count, item, 0);
                    BoostManager.instance.RunBoost(prestigeBoost);                    
                }
            }
            
            // ToArray copies the queued grants, so clearing pendingGrants afterwards leaves this
            // array intact.
            GameManager.instance.AdditionalGrantsForNextLootRoll = pendingGrants.ToArray();
            for (int i = 0; i < lootGrants.Count; ++i)
            {
                InventoryManager.instance.ChangeInventory(lootGrants[i].Currency, lootGrants[i].Amount, false);
            }
        }

        pendingGrants.Clear();
        // With liveEvent null, Update, RefreshLiveEvent and OnAssetBundleDownloaded return early
        // until SetLiveEvent is called again.
        liveEvent = null; 
        gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
    }
}
