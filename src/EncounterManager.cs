/*
 * Shows narrative character dialogs in reaction to opponent events: a boss intro, a loss, a
 * knockout with its shard reward, a stage callout and prestige. Awake subscribes the handlers to
 * OpponentManager, so that instance must exist by then. ShowCharacterDialog pauses combat and puts
 * up a blocker, and WaitForTap undoes both once the blocker is clicked. While another dialog is
 * showing, requests are queued and replayed in order by QueueShowCharacterDialog.
 * lostToBossAtStage and prevFurthestStage carry state between the event handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using IdleEngine.Models;
using IdleEngine.Modules;
using System;

public class EncounterManager : Singleton<EncounterManager>
{
    /// <summary>
    /// Highest stage reached, as recorded at the last opponent change; a later knockout past it
    /// triggers a callout.
    /// </summary>
    int prevFurthestStage = 0;
    /// <summary>
    /// Stage of the most recent boss loss. It keeps a repeated loss at that stage from replaying
    /// the loss dialog, and suppresses the boss intro there.
    /// </summary>
    int lostToBossAtStage = 0;

    List<QueuedEncounter> queue = new List<QueuedEncounter>();

    public EncounterManager()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        OpponentManager.instance.OnOpponentChanged += this.OnOpponentChanged;
        OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
        OpponentManager.instance.OnOpponentVictory += OnOpponentVictory;

    }

    /// <summary>
    /// If any dialog is up, the request is queued instead. Only the first queued request starts the
    /// draining coroutine, so a single drain loop runs at a time. Otherwise the dialog is shown at
    /// once with both sides' combat paused. The teammate for identifier is looked up and its sprite
    /// and name term are used directly.
    /// </summary>
    public void ShowCharacterDialog(string identifier, string text, System.Action callback = null)
    {
        if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowing(true))
        {
            queue.Add(new QueuedEncounter(identifier, text, callback));
            if (queue.Count == 1)
            {
                StartCoroutine(QueueShowCharacterDialog());
            }
            return;
        }

        Teammate teammate = TeammateManager.instance.TeammateForIdentifier(identifier);

        GuideManager.instance.AddBlocker(GameController.instance.dialogCanvas.gameObject);

        CharacterDialog dialog = GuideManager.instance.AddCharacterDialog(true, GameController.instance.dialogCanvas.gameObject, Vector3.zero);
        dialog.SetSmallCharacterImage(SpriteManager.instance.GetSprite(teammate.SpriteName));

        dialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm(teammate.GetNameTerm());
        dialog.TypewriterMessageText(text);

        CombatManager.instance.TeammatesPaused = true;
        CombatManager.instance.OpponentPaused = true;

        StartCoroutine(WaitForTap(callback));
    }

    IEnumerator WaitForTap(System.Action callback = null)
    {
        // Polls once per frame until the blocker is clicked; combat stays paused until then.
        while (!GuideManager.instance.Blocker.HasBeenClicked)
        {
            yield return null;
        }

        CombatManager.instance.TeammatesPaused = false;
        CombatManager.instance.OpponentPaused = false;

        GuideManager.instance.RemoveBlocker();
        GuideManager.instance.RemoveCharacterDialog();

        // The callback runs last, after combat resumes and the dialog is removed.
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);

        if (callback != null)
        {
            callback();
        }
    }

    IEnumerator DelayedShowCharacterDialog(float delay, string identifier, string text, System.Action callback = null)
    {
        yield return new WaitForSeconds(delay);
        ShowCharacterDialog(identifier, text, callback);
    }

    /// <summary>
    /// Drains the queue oldest first, waiting in 0.5 second steps while any dialog is showing
    /// before each entry is shown.
    /// </summary>
    IEnumerator QueueShowCharacterDialog()
    {
        while (HasQueuedDialogs())
        {
            while (SceneSingleton<DialogManager>.instance.IsAnyDialogShowing(true))
            {
                yield return new WaitForSeconds(0.5f);
            }

            var enc = queue.Pop(0);
            ShowCharacterDialog(enc.identifier, enc.text, enc.callback);
        }
    }

    public bool HasQueuedDialogs()
    {
        return queue.Count > 0;
    }

    /// <summary>
    /// Fires when a boss beats the player. Recording the stage means a second loss at the same
    /// stage shows no dialog. Example: a loss at stage 10 sets the field to 10, so later stage-10
    /// losses and intros are silent.
    /// </summary>
    public void OnOpponentVictory(Opponent opp)
    {
        if (opp.OppType == Opponent.OpponentType.Boss)
        {
            var encounter = OpponentManager.instance.GetCurrentEncounter();
            if (encounter != null)
            {
                if (encounter.EncounterStage != lostToBossAtStage)
                {
                    lostToBossAtStage = encounter.EncounterStage;
                    ShowCharacterDialog(encounter.OpponentId, encounter.GetText(Encounter.NarrativeType.Loss));
                    AudioManager.instance.PlaySound(AudioManager.instance.challengerLoss);
                }
            }
        }
    }

    /// <summary>
    /// For a boss knockout, plays the win sound and shows the win dialog. After the tap, an
    /// encounter that is not a repeat grants shards through the reveal-card dialog.
    /// </summary>
    public void OnOpponentKnockedOut(Opponent opp, double dmg)
    {
        if (opp.OppType == Opponent.OpponentType.Boss)
        {
            var enc = OpponentManager.instance.GetCurrentEncounter();
            if (enc != null)
            {
                AudioManager.instance.PlaySound(AudioManager.instance.challengerWin);

                ShowCharacterDialog(enc.OpponentId, enc.GetText(Encounter.NarrativeType.Win), delegate()
                {
                    if (!enc.IsRepeat)
                    {
                        if (OpponentManager.instance == null)
                        {
                            throw new System.NullReferenceException("OpponentManager.instance");
                        }
                        int numShards = OpponentManager.instance.ShardsForKnockout(opp, false);
                        Loot[] rewards = new Loot[] {
                            new Loot(LootType.Shard, enc.OpponentId, numShards, 0)
                        };

                        var dialog = GameController.instance.revealCardDialog;

                        if (dialog == null)
                        {
                            throw new System.NullReferenceException("GameController.instance.revealCardDialog");
                        }

                        dialog.challengerDefeatedDrop = true;

                        if (dialog.GetComponent<GenericDialog>() == null)
                        {
                            throw new System.NullReferenceException("dialog.GetComponent<GenericDialog>()");
                        }
                        dialog.GetComponent<GenericDialog>().SetDialogVisible(true);

                        dialog.PresentLoot(rewards, "standard_pack");
                    }
                });
            }
        }

        // Checked for any knocked-out opponent, not only bosses. On the first match of a stage
        // beyond the last recorded one, the callout is shown after one second. It needs a known
        // opponent whose skeleton asset is downloaded.
        if (OpponentManager.instance.Match == 1 && prevFurthestStage < OpponentManager.instance.Stage)
        {
            var encounter = OpponentManager.instance.GetCalloutForCurrentStage();

            Opponent opponent;
            if (encounter != null && OpponentManager.instance.OpponentsById.TryGetValue(encounter.OpponentId, out opponent) && BackendManager.instance.IsAssetDownloaded(opponent.SkeletonName, true))
            {
                StartCoroutine(DelayedShowCharacterDialog(1.0f, encounter.OpponentId, encounter.GetText(Encounter.NarrativeType.Callout)));
            }
        }
    }

    /// <summary>
    /// Shows the boss intro unless the player already lost at this encounter's stage. Then records
    /// the highest stage reached, which the next knockout compares against.
    /// </summary>
    public void OnOpponentChanged(Opponent opp)
    {
        if (opp.OppType == Opponent.OpponentType.Boss)
        {
            var encounter = OpponentManager.instance.GetCurrentEncounter();
            if (encounter != null)
            {
                if (encounter.EncounterStage != lostToBossAtStage)
                {
                    ShowCharacterDialog(encounter.OpponentId, encounter.GetText(Encounter.NarrativeType.Encounter));
                    AudioManager.instance.PlaySound(AudioManager.instance.challengerIntro);
                }
            }
        }

        prevFurthestStage = OpponentManager.instance.GetHighestStageReached();
    }

    /// <summary>
    /// Shows the current prestige narrative after a one second delay, under the same known-opponent
    /// and downloaded-asset conditions as the callout.
    /// </summary>
    public void OnPrestige()
    {
        var encounter = OpponentManager.instance.GetCurrentPrestigeNarrative();

        Opponent opponent;
        if (encounter != null && OpponentManager.instance.OpponentsById.TryGetValue(encounter.OpponentId, out opponent) && BackendManager.instance.IsAssetDownloaded(opponent.SkeletonName, true))
        {
            StartCoroutine(DelayedShowCharacterDialog(1.0f, encounter.OpponentId, encounter.GetText(Encounter.NarrativeType.Prestige)));
        }
    }

    /// <summary>
    /// Holds the arguments of a deferred ShowCharacterDialog call until the queue replays it.
    /// </summary>
    private class QueuedEncounter
    {
        public string identifier;
        public string text;
        public System.Action callback;

        public QueuedEncounter(string identifier, string text, System.Action callback)
        {
            this.identifier = identifier;
            this.text = text;
            this.callback = callback;
        }
    }
}
