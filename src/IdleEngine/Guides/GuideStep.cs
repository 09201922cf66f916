using System;
using System.Collections;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;

namespace IdleEngine.Guides
{
    /// <summary>
    /// One step of a guide: Run shows what the step shows and ends when the player has done what
    /// it waits for. The helpers put up GuideManager's shared overlay pieces and take them down.
    /// </summary>
    public abstract class GuideStep
    {
        private static readonly Vector3 ArrowNudge = new Vector3(0f, 120f, 0f);
        private static readonly Vector3 FingerNudge = new Vector3(60f, -40f, 0f);

        [Flags]
        private enum Shown
        {
            None = 0, Blocker = 1, Dialog = 2, Spotlight = 4, Arrow = 8, Fingers = 16, BigText = 32
        }

        private Shown _shown;
        private bool _paused;
        private bool _lootRolled;

        public abstract IEnumerator Run();

        /// <summary>
        /// The step's text term: "Guides/{step set}/{step}", e.g. "Guides/Hire/LetsHire" for
        /// GuideSteps.Hire.LetsHire.
        /// </summary>
        protected string Term
        {
            get { return "Guides/" + GetType().Namespace.Substring(GetType().Namespace.LastIndexOf('.') + 1) + "/" + GetType().Name; }
        }

        protected static GuideManager Guides
        {
            get { return GuideManager.instance; }
        }

        protected static GameObject OverlayParent
        {
            get { return GameController.instance.dialogCanvas.gameObject; }
        }

        /// <summary>
        /// Takes down what the step still shows (only that: an encounter's dialog may be up too)
        /// and lets combat run again.
        /// </summary>
        public void Clear()
        {
            if ((_shown & Shown.Dialog) != 0)
            {
                Guides.RemoveCharacterDialog();
            }
            if ((_shown & Shown.Blocker) != 0)
            {
                Guides.RemoveBlocker();
            }
            if ((_shown & Shown.Spotlight) != 0)
            {
                Guides.RemoveSpotlight();
            }
            if ((_shown & Shown.Arrow) != 0)
            {
                Guides.RemoveTapArrow();
            }
            if ((_shown & Shown.Fingers) != 0)
            {
                Guides.RemoveFingers();
            }
            if ((_shown & Shown.BigText) != 0)
            {
                Guides.RemoveBigText();
            }
            _shown = Shown.None;
            if (_paused)
            {
                CombatManager.instance.TeammatesPaused = false;
                CombatManager.instance.OpponentPaused = false;
                _paused = false;
            }
        }

        protected static string Translate(string term)
        {
            return LocalizationManager.GetTermTranslation(term) ?? term;
        }

        protected static IEnumerator Until(Func<bool> done)
        {
            while (!done())
            {
                yield return null;
            }
        }

        /// <summary>
        /// A character dialog over a tap blocker, combat paused, until the player taps. The
        /// dialog and blocker are shared, so an encounter's dialog that is up goes first.
        /// </summary>
        protected IEnumerator Say(string term = null)
        {
            yield return Until(() => Guides.GetActiveCharacterDialog() == null);
            _shown |= Shown.Blocker;
            TapBlocker blocker = Guides.AddBlocker(OverlayParent);
            _shown |= Shown.Dialog;
            CharacterDialog dialog = Guides.AddCharacterDialog(true, OverlayParent, Vector3.zero);
            dialog.TypewriterMessageText(Translate(term ?? Term));
            CombatManager.instance.TeammatesPaused = true;
            CombatManager.instance.OpponentPaused = true;
            _paused = true;
            yield return Until(() => blocker.HasBeenClicked);
            AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
            Clear();
        }

        /// <summary>
        /// Big text across the screen for a while.
        /// </summary>
        protected IEnumerator Announce(float seconds, string term = null)
        {
            _shown |= Shown.BigText;
            Guides.AddBigText(Translate(term ?? Term), null, EpicElement.EndAnimation.FadeOutAndSlideUp);
            yield return new WaitForSeconds(seconds);
            Clear();
        }

        /// <summary>
        /// Spotlights the object registered under key with an arrow at it (when it is on screen)
        /// until done; the player acts through the cutout.
        /// </summary>
        protected IEnumerator Point(string key, Func<bool> done)
        {
            if (IsShown(key))
            {
                GameObject target = Target(key);
                _shown |= Shown.Spotlight | Shown.Arrow;
                Guides.AddSpotlight(OverlayParent, target);
                Guides.AddTapArrow(OverlayParent, target, ArrowNudge);
            }
            yield return Until(done);
            Clear();
        }

        /// <summary>
        /// Tapping fingers over the object registered under key (the ring by default) until done;
        /// taps go through to the fight.
        /// </summary>
        protected IEnumerator TapHint(Func<bool> done, string key = "OpponentAnimation")
        {
            GameObject target = Target(key);
            if (target != null)
            {
                _shown |= Shown.Fingers;
                TapFinger[] fingers = Guides.AddFingers(GameController.instance.hudCanvas.gameObject);
                for (int i = 0; i < fingers.Length; i++)
                {
                    fingers[i].transform.position = target.transform.position;
                    fingers[i].transform.localPosition += new Vector3(FingerNudge.x * (i * 2 - 1), FingerNudge.y, 0f);
                }
            }
            yield return Until(done);
            Clear();
        }

        void OnLootRolled(Loot[] loot, string tableListIdentifier)
        {
            _lootRolled = true;
        }

        /// <summary>
        /// Points at the pack registered under key until a pack is opened (its loot rolled).
        /// </summary>
        protected IEnumerator PackOpened(string key)
        {
            _lootRolled = false;
            LootTableManager.instance.OnLootRolled += OnLootRolled;
            yield return Point(key, () => _lootRolled);
            LootTableManager.instance.OnLootRolled -= OnLootRolled;
        }

        /// <summary>
        /// Waits for the player to go through the opened pack's cards.
        /// </summary>
        protected static IEnumerator CardsRevealed()
        {
            RevealCardDialog reveal = GameController.instance.revealCardDialog;
            yield return Until(() => reveal == null || !reveal.gameObject.activeInHierarchy);
        }

        protected static bool Hired(string identifier)
        {
            return CombatManager.instance.GetTeammates().Exists(t => t.Identifier == identifier);
        }

        protected static bool IsShown(string key)
        {
            GameObject target = Target(key);
            return target != null && target.activeInHierarchy;
        }

        protected static GameObject Target(string key)
        {
            object found = Guides.ComponentForKey(key);
            Component component = found as Component;
            if (component != null)
            {
                return component.gameObject;
            }
            GameObject gameObject = found as GameObject;
            return gameObject != null ? gameObject : null;
        }
    }
}
