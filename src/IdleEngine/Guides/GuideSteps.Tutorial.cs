/*
 * The tutorial's steps, each a GuideStep whose Run coroutine changes game state (hiding the HUD,
 * bringing out a boss, rigging a pack, hiring teammates) and then waits on a dialog tap or a game
 * condition. Intro holds the counts and helpers the steps share. Most waiting steps reset a field,
 * subscribe to a CombatManager, OpponentManager or LootTableManager event that sets it, wait on it
 * with Until, then unsubscribe once the wait ends. KnockoutsStep carries the knockout counting for
 * the steps that differ only in count and hint.
 */
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.Tutorial
{
    /// <summary>
    /// The intro (GuideManager): an unwinnable opener with John Cena stepping in, the first
    /// stage, a free pack whose teammate (Enzo Amore) is hired, the main event, the signature
    /// move and levelling the team.
    /// </summary>
    internal static class Intro
    {
        /// <summary>
        /// TapToAttack waits for FirstTaps player attacks, WaitSomeStages for MatchesToWait
        /// knockouts with no hint, KeepTapping for KnockoutsBeforeMainEvent knockouts with the
        /// hint, and Stage1 and MainEvent hold their announcement for AnnounceSeconds.
        /// </summary>
        internal const int FirstTaps = 5;
        internal const int MatchesToWait = 3;
        internal const int KnockoutsBeforeMainEvent = 2;
        internal const float AnnounceSeconds = 2f;

        // The HUD parts the opener hides until the first stage begins.
        internal static void SetTutorialUIVisible(bool visible)
        {
            List<CanvasGroup> groups = GameController.instance.hideableTutorialUIElements;
            // A null list makes the loop do nothing. Alpha alone only hides a group; turning off
            // interactable and blocksRaycasts also keeps the hidden parts from taking taps.
            for (int i = 0; groups != null && i < groups.Count; i++)
            {
                groups[i].alpha = visible ? 1f : 0f;
                groups[i].interactable = visible;
                groups[i].blocksRaycasts = visible;
            }
        }

        /// <summary>
        /// A locked teammate is first unlocked with Unlock(1); one that is already unlocked is
        /// hired as it is. Both callers pass slot 0, so the second hire lands in the slot the first
        /// one took.
        /// </summary>
        internal static void HireFree(string identifier, int slot)
        {
            Teammate teammate = TeammateManager.instance.TeammateForIdentifier(identifier);
            if (teammate.Grade == Teammate.Grades.Locked)
            {
                teammate.Unlock(1);
            }
            CombatManager.instance.HireTeammate(teammate, slot, true);
        }
    }

    public class TryAndBeat : GuideStep
    {
        public override IEnumerator Run()
        {
            // Hidden before the dialog so the opener plays without that HUD; Stage1 shows it
            // again.
            Intro.SetTutorialUIVisible(false);
            yield return Say();
        }
    }

    // The stage's boss comes out for the opener; only bosses attack.
    public class FightTripleH : GuideStep
    {
        public override IEnumerator Run()
        {
            // The opener can't be beaten: the boss has the tutorial HP boost until it leaves.
            OpponentManager.instance.ChallengeBoss(ConfigManager.instance.OpponentTutorialHPBoost);
            yield return Say();
        }
    }

    public class TapToAttack : GuideStep
    {
        int _taps;

        void OnAttack(double damage, bool crit)
        {
            _taps++;
        }

        public override IEnumerator Run()
        {
            // Reset before subscribing so a rerun counts from zero; every player attack counts as
            // one tap, whatever its damage or crit. The fingers go over the default
            // "OpponentAnimation" target.
            _taps = 0;
            CombatManager.instance.OnPlayerAttack += OnAttack;
            yield return TapHint(() => _taps >= Intro.FirstTaps);
            CombatManager.instance.OnPlayerAttack -= OnAttack;
        }
    }

    public class DontHaveAChance : TalkStep { }

    public class TripleHAttacks : GuideStep
    {
        bool _attacked;

        void OnAttack(List<IAlliedCombatant> targets, List<double> damages)
        {
            _attacked = true;
        }

        public override IEnumerator Run()
        {
            // Any opponent attack ends the wait, whatever its targets or damage.
            _attacked = false;
            CombatManager.instance.OnOpponentAttack += OnAttack;
            yield return Until(() => _attacked);
            CombatManager.instance.OnOpponentAttack -= OnAttack;
        }
    }

    public class CenaArrives : GuideStep
    {
        public override IEnumerator Run()
        {
            // Hired before the dialog, so the teammate is already in the fight while its line
            // shows.
            Intro.HireFree("john_cena", 0);
            yield return Say();
        }
    }

    public class CenaAddresses : TalkStep { }

    public class CenaAttacks : GuideStep
    {
        bool _attacked;

        void OnAttack(Teammate teammate, double damage, bool crit)
        {
            _attacked = true;
        }

        public override IEnumerator Run()
        {
            _attacked = false;
            CombatManager.instance.OnTeammateAttack += OnAttack;
            yield return Until(() => _attacked);
            CombatManager.instance.OnTeammateAttack -= OnAttack;
        }
    }

    // The opener's boss leaves (unless already beaten); the stage goes on with its jobbers.
    public class TripleHLeaves : GuideStep
    {
        public override IEnumerator Run()
        {
            Opponent boss = OpponentManager.instance.CurrentOpponent;
            // If the current opponent is not a boss, no victory is called and only the dialog
            // plays.
            if (boss != null && boss.IsBoss)
            {
                OpponentManager.instance.OpponentVictory();
            }
            yield return Say();
        }
    }

    public class CenaAdvice : TalkStep { }

    public class Stage1 : GuideStep
    {
        public override IEnumerator Run()
        {
            Intro.SetTutorialUIVisible(true);
            yield return Announce(Intro.AnnounceSeconds);
        }
    }

    // Waits for a number of knockouts, with the tap hint up if asked.
    public abstract class KnockoutsStep : GuideStep
    {
        readonly int _count;
        readonly bool _hint;
        int _knockouts;

        protected KnockoutsStep(int count, bool hint)
        {
            _count = count;
            _hint = hint;
        }

        void OnKnockout(Opponent opponent, double reward)
        {
            _knockouts++;
        }

        public override IEnumerator Run()
        {
            _knockouts = 0;
            OpponentManager.instance.OnOpponentKnockedOut += OnKnockout;
            // Either wait ends on the same count; only the hinted one shows fingers and clears
            // them after. E.g. TapToBeat (1, true) ends on the first knockout with fingers up;
            // WaitSomeStages (3, false) ends on the third with nothing shown.
            yield return _hint ? TapHint(() => _knockouts >= _count) : Until(() => _knockouts >= _count);
            OpponentManager.instance.OnOpponentKnockedOut -= OnKnockout;
        }
    }

    public class TapToBeat : KnockoutsStep { public TapToBeat() : base(1, true) { } }

    // Waits until the player can pay for a level, explains it, then waits for the level.
    public class LevelPlayer : GuideStep
    {
        public override IEnumerator Run()
        {
            Player player = PlayerManager.instance.Player;
            int startLevel = player.Level;
            // Ends on whichever comes first. E.g. at level 1 with a 50-coin cost, reaching 50
            // coins shows the dialog and then waits for level 2. If the player levels up before
            // the dialog, the step ends without it.
            yield return Until(() => player.Level > startLevel || InventoryManager.instance.CurrentCoins() >= player.LevelUpgradeCost());
            if (player.Level == startLevel)
            {
                yield return Say();
                yield return Until(() => player.Level > startLevel);
            }
        }
    }

    public class WaitSomeStages : KnockoutsStep { public WaitSomeStages() : base(Intro.MatchesToWait, false) { } }

    // The free pack is rigged to hold the teammate AutoHire hires.
    public class FreePack : GuideStep
    {
        public override IEnumerator Run()
        {
            // Rigged before the dialog, so the pack opened in OpenFreePack holds the "enzo_amore"
            // teammate that AutoHire then hires.
            LootTableManager.instance.RigOneLoot(new Loot(LootType.Teammate, "enzo_amore", 1, 0f));
            yield return Say();
        }
    }

    public class OpenFreePack : GuideStep
    {
        public override IEnumerator Run()
        {
            // Waits for the loot roll first and then for the reveal dialog to close. If
            // revealCardDialog is null, CardsRevealed ends at once.
            yield return PackOpened("FreeCardPanel");
            yield return CardsRevealed();
        }
    }

    // Enzo replaces John Cena, who only stood in for the opener.
    public class AutoHire : GuideStep
    {
        public override IEnumerator Run()
        {
            Intro.HireFree("enzo_amore", 0);
            yield break;
        }
    }

    public class ExplainTeammate : TalkStep { }

    public class KeepTapping : KnockoutsStep { public KeepTapping() : base(Intro.KnockoutsBeforeMainEvent, true) { } }

    public class YoureReady : TalkStep { }

    // The stage's boss comes out early for the tutorial.
    public class MainEvent : GuideStep
    {
        public override IEnumerator Run()
        {
            OpponentManager.instance.ChallengeBoss();
            yield return Announce(Intro.AnnounceSeconds);
        }
    }

    public class WaitSignature : GuideStep
    {
        public override IEnumerator Run()
        {
            // Zero or less means the special is off cooldown.
            yield return Until(() => PlayerManager.instance.Player.SpecialCooldownRemaining() <= 0);
        }
    }

    public class DoSignature : GuideStep
    {
        bool _used;

        void OnSpecial(double damage)
        {
            _used = true;
        }

        public override IEnumerator Run()
        {
            _used = false;
            // Subscribed before the dialog, so any use from here on counts; the wait after the
            // dialog then ends on the first use.
            CombatManager.instance.OnPlayerUsedSpecial += OnSpecial;
            yield return Say();
            yield return Until(() => _used);
            CombatManager.instance.OnPlayerUsedSpecial -= OnSpecial;
        }
    }

    public class WaitLevelTeammates : GuideStep
    {
        public override IEnumerator Run()
        {
            // Ends once the coins cover any one teammate's level cost. With no teammates, Exists
            // stays false and the wait goes on.
            yield return Until(() => CombatManager.instance.GetTeammates().Exists(t => InventoryManager.instance.CurrentCoins() >= t.LevelUpgradeCost()));
        }
    }

    public class LevelTeammates : GuideStep
    {
        public override IEnumerator Run()
        {
            List<Teammate> team = CombatManager.instance.GetTeammates();
            // Levels are captured before the dialog; the wait ends when any teammate rises above
            // its own captured level. E.g. captured [3, 1]: the second teammate reaching 2 ends
            // it, while the first staying at 3 does not.
            int[] levels = team.ConvertAll(t => t.Level).ToArray();
            yield return Say();
            yield return Until(() =>
            {
                for (int i = 0; i < team.Count; i++)
                {
                    if (team[i].Level > levels[i])
                    {
                        return true;
                    }
                }
                return false;
            });
        }
    }

    public class ExplainIdle : TalkStep { }

    // Asks for notification permission unless it is already given.
    public class PromptNotifs : GuideStep
    {
        public override IEnumerator Run()
        {
            // Already allowed, so the step ends with nothing shown.
            if (NotificationManager.instance.NotificationsEnabled())
            {
                yield break;
            }
            AsyncDialog prompt = GameController.instance.notifPromptDialog;
            prompt.LoadAndShow();
            // Ends once the prompt stops showing, whatever the player chose.
            yield return Until(() => !prompt.isShowing);
        }
    }
}
