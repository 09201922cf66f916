// The step sets of the guides, one namespace per guide (GuideSteps.Hire, …); a step's text term
// is "Guides/{set}/{step}". The hire guides share the steps below, each set for its own teammate
// (the one its guide hires directly when a player left it half way).
using System.Collections;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

namespace GuideSteps
{
    /// <summary>
    /// Run only shows the step's text, so the empty subclasses below differ only by class and
    /// namespace, which is also what GuidedGameplay logs for each step.
    /// </summary>
    public abstract class TalkStep : GuideStep
    {
        public override IEnumerator Run()
        {
            yield return Say();
        }
    }

    // Explains the pack to open; the pack is rigged to hold the teammate to hire.
    public abstract class PackIntroStep : GuideStep
    {
        /// <summary>
        /// Teammate identifier used both for the rigged loot and for the Hired check of the later
        /// steps.
        /// </summary>
        readonly string _teammate;

        protected PackIntroStep(string teammate)
        {
            _teammate = teammate;
        }

        public override IEnumerator Run()
        {
            // The loot is rigged before the text is shown, so it is already in place when the
            // player opens the pack in the following steps.
            LootTableManager.instance.RigOneLoot(new Loot(LootType.Teammate, _teammate, 1, 0f));
            yield return Say();
        }
    }

    /// <summary>
    /// Same as BuyPremiumPackStep except for the panel name passed to PackOpened.
    /// </summary>
    public abstract class TapFreePackStep : GuideStep
    {
        public override IEnumerator Run()
        {
            yield return PackOpened("FreeCardPanel");
        }
    }

    public abstract class TapPremiumPackStep : GuideStep
    {
        public override IEnumerator Run()
        {
            // The dialog is read once when the step starts, so the condition keeps checking that
            // same object.
            PurchasePackDialog purchase = GameController.instance.purchasePackDialog;
            // Points at the premium pack button until the purchase dialog is active in the
            // hierarchy.
            yield return Point("CardPackButton-premium_pack", () => purchase != null && purchase.gameObject.activeInHierarchy);
        }
    }

    public abstract class BuyPremiumPackStep : GuideStep
    {
        public override IEnumerator Run()
        {
            yield return PackOpened("PurchasePackOptionsPanel");
        }
    }

    public abstract class RevealStep : GuideStep
    {
        public override IEnumerator Run()
        {
            yield return CardsRevealed();
        }
    }

    // The empty slot opens the teammates tab to pick who to hire.
    public abstract class TapSlotStep : GuideStep
    {
        /// <summary>
        /// Teammate whose hire lets this step end early.
        /// </summary>
        readonly string _teammate;

        protected TapSlotStep(string teammate)
        {
            _teammate = teammate;
        }

        public override IEnumerator Run()
        {
            // The Hired check lets the step end at once when the teammate is already hired, so a
            // player who hired them another way is not held on this step.
            yield return Until(() => Hired(_teammate) || BottomMenu.instance.ActiveTab() == BottomMenu.Tab.Teammates);
        }
    }

    // The teammate's card opens their details, where the hire button is.
    public abstract class TapTeammateStep : GuideStep
    {
        readonly string _teammate;

        protected TapTeammateStep(string teammate)
        {
            _teammate = teammate;
        }

        public override IEnumerator Run()
        {
            // Read once at step start; the condition below keeps checking this same dialog.
            AsyncDialog details = GameController.instance.superstarDetailDialog;
            // && binds tighter than ||, so this reads Hired(_teammate) || (details != null &&
            // details.isShowing).
            yield return Until(() => Hired(_teammate) || details != null && details.isShowing);
        }
    }

    public abstract class TapHireStep : GuideStep
    {
        readonly string _teammate;

        protected TapHireStep(string teammate)
        {
            _teammate = teammate;
        }

        public override IEnumerator Run()
        {
            // Only the hire itself ends this step; no other screen state counts.
            yield return Until(() => Hired(_teammate));
        }
    }
}

namespace GuideSteps.Hire
{
    /// <summary>
    /// Each set's namespace has its own Hiring class, so the unqualified Hiring.Teammate in every
    /// set resolves to the constant of its own namespace.
    /// </summary>
    internal static class Hiring
    {
        /// <summary>
        /// Passed to every step of this set that takes a teammate.
        /// </summary>
        internal const string Teammate = "big_cass";
    }

    public class HireAnother : TalkStep { }
    /// <summary>
    /// The parameterless constructor binds this set's teammate, so the step can be created with no
    /// arguments.
    /// </summary>
    public class AnotherFreePack : PackIntroStep { public AnotherFreePack() : base(Hiring.Teammate) { } }
    public class TapFreePack : TapFreePackStep { }
    public class OpenFreePack : RevealStep { }
    public class LetsHire : TalkStep { }
    public class TapSlot : TapSlotStep { public TapSlot() : base(Hiring.Teammate) { } }
    public class TapTeammate : TapTeammateStep { public TapTeammate() : base(Hiring.Teammate) { } }
    public class TapHire : TapHireStep { public TapHire() : base(Hiring.Teammate) { } }
}

namespace GuideSteps.HireAgain
{
    /// <summary>
    /// Same layout as GuideSteps.Hire, for the first premium-pack hire.
    /// </summary>
    internal static class Hiring
    {
        internal const string Teammate = "bayley";
    }

    public class HireAnother : TalkStep { }
    public class TryPremiumPack : PackIntroStep { public TryPremiumPack() : base(Hiring.Teammate) { } }
    /// <summary>
    /// The premium path goes through the purchase dialog, where the free path opens its panel
    /// directly.
    /// </summary>
    public class TapPremiumPack : TapPremiumPackStep { }
    public class BuyPremiumPack : BuyPremiumPackStep { }
    public class OpenPremiumPack : RevealStep { }
    public class Awesome : TalkStep { }
    public class TapSlot : TapSlotStep { public TapSlot() : base(Hiring.Teammate) { } }
    public class TapTeammate : TapTeammateStep { public TapTeammate() : base(Hiring.Teammate) { } }
    public class TapHire : TapHireStep { public TapHire() : base(Hiring.Teammate) { } }
}

namespace GuideSteps.HireFinal
{
    /// <summary>
    /// Same layout again, with a second premium pack.
    /// </summary>
    internal static class Hiring
    {
        internal const string Teammate = "kofi_kingston";
    }

    public class HireAnother : TalkStep { }
    public class AnotherPremiumPack : PackIntroStep { public AnotherPremiumPack() : base(Hiring.Teammate) { } }
    public class TapPremiumPack : TapPremiumPackStep { }
    public class BuyPremiumPack : BuyPremiumPackStep { }
    public class OpenPremiumPack : RevealStep { }
    public class MuchStronger : TalkStep { }
    public class TapSlot : TapSlotStep { public TapSlot() : base(Hiring.Teammate) { } }
    public class TapTeammate : TapTeammateStep { public TapTeammate() : base(Hiring.Teammate) { } }
    public class TapHire : TapHireStep { public TapHire() : base(Hiring.Teammate) { } }
}

namespace GuideSteps.Perks
{
    // Collecting the perk points the guide fills up, then spending them on a teammate's perk.
    public class ExplainCollect : GuideStep
    {
        public override IEnumerator Run()
        {
            // Runs before the text is shown, so the points are ready when the player is told to
            // collect them.
            PerkManager.instance.PrepForPerkGuide();
            yield return Say();
        }
    }

    public class CollectPerkPoints : GuideStep
    {
        public override IEnumerator Run()
        {
            // Ends only when the cached points are exactly 0; any points left over keep the step
            // waiting.
            yield return Until(() => PerkManager.instance.GetCachedPerkPoints() == 0);
        }
    }

    public class ExplainSpendingPoints : TalkStep { }

    public class SelectTeammate : GuideStep
    {
        public override IEnumerator Run()
        {
            // Unlike TapSlotStep, there is no hire check here: only the teammates tab being active
            // ends the step.
            yield return Until(() => BottomMenu.instance.ActiveTab() == BottomMenu.Tab.Teammates);
        }
    }

    public class TeammateDetails : GuideStep
    {
        public override IEnumerator Run()
        {
            AsyncDialog details = GameController.instance.superstarDetailDialog;
            // Like TapTeammateStep, but with no hire shortcut; only the details dialog showing
            // ends the step.
            yield return Until(() => details != null && details.isShowing);
        }
    }

    public class UpgradePerk : GuideStep
    {
        /// <summary>
        /// Set by either perk event; the wait checks it.
        /// </summary>
        bool _upgraded;

        void OnPerk(Perk perk)
        {
            _upgraded = true;
        }

        public override IEnumerator Run()
        {
            // Cleared at the start of each run, so a flag left from an earlier run cannot end the
            // step at once.
            _upgraded = false;
            // Both handlers are added before waiting, so an unlock or a level-up that happens
            // during the wait is caught.
            PerkManager.instance.OnPerkUnlocked += OnPerk;
            PerkManager.instance.OnPerkLeveledUp += OnPerk;
            yield return Until(() => _upgraded);
            // The handlers are removed once the wait ends, so later perk changes no longer touch
            // this step.
            PerkManager.instance.OnPerkUnlocked -= OnPerk;
            PerkManager.instance.OnPerkLeveledUp -= OnPerk;
        }
    }

    public class WrapUp : TalkStep { }
}

namespace GuideSteps.Prestige
{
    public class PrestigeUnlocked : TalkStep { }

    // Through the tab holding the prestige button, then the button, which opens the dialog.
    public class PrestigeNow : GuideStep
    {
        public override IEnumerator Run()
        {
            AsyncDialog dialog = GameController.instance.prestigeDialog;
            // Shared by both points: a past prestige or an open prestige dialog ends either one.
            System.Func<bool> done = () => PlayerManager.instance.HasPrestiged() || dialog != null && dialog.isShowing;
            // If the prestige button is already visible (for example, the tab is open), this point
            // ends at once and the guide moves straight to the button.
            yield return Point("PrestigeTabButton", () => done() || IsShown("PrestigeButton"));
            yield return Point("PrestigeButton", done);
        }
    }
}

namespace GuideSteps.PostPrestige
{
    public class PostPrestige : TalkStep { }
}

namespace GuideSteps.PassiveSkills
{
    public class LevelUpPlayer : GuideStep
    {
        public override IEnumerator Run()
        {
            // The level is read once, before the text is shown, from the first skill's
            // LevelRequired.
            int level = PassiveSkillsGuide.instance.FirstSkill().LevelRequired;
            yield return Say();
            // Uses >= so a player already at or past the level moves on without levelling again;
            // with LevelRequired 5, a player at level 7 passes at once.
            yield return Until(() => PlayerManager.instance.Player.Level >= level);
        }
    }

    public class BuySkill : GuideStep
    {
        public override IEnumerator Run()
        {
            // Captured once, so Owned is checked on this same skill object.
            PassiveSkill skill = PassiveSkillsGuide.instance.FirstSkill();
            yield return Until(() => skill.Owned);
        }
    }

    public class PostBuySkill : TalkStep { }
}

namespace GuideSteps.LiveEvents
{
    // Opening the event from its icon and joining it, which goes through a prestige.
    public class LiveEventsUnlocked : TalkStep { }

    public class JoinLiveEvent : GuideStep
    {
        public override IEnumerator Run()
        {
            LiveEventDialog dialog = GameController.instance.liveEventsDialog;
            // Ends once the live events dialog is active in the hierarchy.
            yield return Point("TimedCanvasIcon", () => dialog != null && dialog.gameObject.activeInHierarchy);
        }
    }

    public class PrestigeToJoin : GuideStep
    {
        public override IEnumerator Run()
        {
            LiveEventDialog dialog = GameController.instance.liveEventsDialog;
            AsyncDialog prestige = GameController.instance.prestigeDialog;
            yield return Say();
            // Ends when an event has been joined (record above 0), when the prestige dialog is
            // showing, or when the event dialog is gone or closed, so closing it also ends the
            // step.
            yield return Point("JoinLiveEventButton", () => AchievementManager.instance.GetRecord("events_joined") > 0
                || prestige != null && prestige.isShowing || dialog == null || !dialog.gameObject.activeInHierarchy);
        }
    }
}

namespace GuideSteps.Objectives
{
    public class ExplainObjectives : TalkStep { }
}
