using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

using IdleEngine.Models;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Responsible for everything related to the players state.
    /// </summary>
    public class PlayerManager : Singleton<PlayerManager>
    {
        private const string PrestigeDropTable = "prestige_pack";

        private const string kPlayerName = "player.name";
        private const string kPlayerCombatantType = "player.combatant_type";
        private const string kPlayerSignatureMoveName = "player.signature_move_name";
        private const string kPlayerLevel = "player.level";
        private const string kPlayerTimeSinceSpecialUsed = "player.time_since_special";
        private const string kPlayerDamage = "player.damage";
        /// <summary>
        /// Sentinel saved when the special has never been used; on load it means "show the special
        /// immediately".
        /// </summary>
        private const double HASNT_USED_SPECIAL = -1;

        private const string kDefaultPlayerName = "Tap Maniac";
        private const string kDefaultPlayerType = "brawler";
        private const string kDefaultSignatureMoveName = "Sonic Boom";

        /// <summary>
        /// Whenever the player leveles up.
        /// </summary>
        public event System.Action<IAlliedCombatant> OnPlayerLeveledUp;

        /// <summary>
        /// Called when the player changes combatant type (happens on prestige reset)
        /// </summary>
        public event System.Action<IAlliedCombatant> OnPlayerCombatantTypeChanged;

        /// <summary>
        /// Called when the player changes the name of their character
        /// </summary>
        public event System.Action<string> OnPlayerNameChanged;

        /// <summary>
        /// Called when the player changes the name of their special move
        /// </summary>
        public event System.Action<string> OnPlayerSignatureMoveChanged;

        /// <summary>
        /// Called after the player prestiges, with whether the game was reset.
        /// </summary>
        public event System.Action<bool> OnPrestige;

        /// <summary>
        /// The player that is playing the game.
        /// </summary>
        public Player Player { get; protected set; }

        /// <summary>
        /// Attaches itself to the save managers load and save methods.
        /// </summary>
        public void AttachSaveListeners()
        {
            // SaveManager fires these in the order load started, late load, load finished, so
            // LoadingFinished sees every manager's loaded data.
            SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
            SaveManager.instance.OnSaveStateLoadFinished += LoadingFinished;
        }

        /// <summary>
        /// Load the player from the given save state.
        /// </summary>
        /// <param name="saveState">The save state to load from.</param>
        public void LoadFromSaveState(ISaveState saveState)
        {
            // A fresh Player on every load, so nothing from a previous load or prestige carries
            // over.
            Player = new Player();

            // A missing name gets a random one; the coin flip gives each argument value about half
            // the time.
            Player.Name = saveState.ValueOrDefault<string>(kPlayerName, RandomNameGenerator.instance.GetRandomName(UnityEngine.Random.value > 0.5f), "general");

            // Must run after Name is set, since the term is filled with Player.Name and keyed by
            // Player.Identifier.
            UpdateNameTranslation();

            Player.CombatantTypeId = saveState.ValueOrDefault<string>(kPlayerCombatantType, kDefaultPlayerType, "general");
            Player.SignatureMoveName = saveState.ValueOrDefault<string>(kPlayerSignatureMoveName, RandomNameGenerator.instance.GetRandomSigMoveName(), "general");
            // Level is stored as a double and the cast truncates it; a save without the key starts
            // at level 1.
            Player.SetLevel((int)saveState.ValueOrDefault<double>(kPlayerLevel, 1, "general"));
            Player.SustainedDamage = saveState.ValueOrDefault<double>(kPlayerDamage, 0.0, "general");

            var timeSinceSpecialUsed = saveState.ValueOrDefault<double>(kPlayerTimeSinceSpecialUsed, HASNT_USED_SPECIAL, "general");
            // Exact comparison works because SaveToSaveState writes the sentinel verbatim.
            if(timeSinceSpecialUsed == HASNT_USED_SPECIAL)
            {
                // Let the player see their special move right off the bat.
                Player.SetTimeSinceSpecialUsed(0, false);
            } 
            else 
            {
                // A real value is restored with the flag set, so the special keeps its cooldown
                // progress across loads.
                Player.SetTimeSinceSpecialUsed(timeSinceSpecialUsed, true);
            }
        }

        /// <summary>
        /// Saves the player to a save state object.
        /// </summary>
        /// <param name="saveState">The save state object to save to.</param>
        public void SaveToSaveState(ISaveState saveState)
        {
            saveState.SetValue(kPlayerName, Player.Name, "general");
            saveState.SetValue(kPlayerCombatantType, Player.CombatantTypeId, "general");
            saveState.SetValue(kPlayerSignatureMoveName, Player.SignatureMoveName, "general");
            saveState.SetValue(kPlayerLevel, Player.Level, "general");
            // Writing the sentinel instead of a time keeps the "never used" state across a reload.
            saveState.SetValue(kPlayerTimeSinceSpecialUsed, Player.HasUsedSpecial ? Player.TimeSinceUsedSpecial : HASNT_USED_SPECIAL, "general");
            saveState.SetValue(kPlayerDamage, Player.SustainedDamage, "general");
        }

        /// <summary>
        /// Fired when the loading save game sequence has finished. Here you have access to all owned teammates, items, unlocked abilities, etc...
        /// </summary>
        public void LoadingFinished(ISaveState saveState)
        {
            // The prestige boost is rebuilt from the saved prestige currency on every load, once
            // all inventories are loaded.
            if(HasPrestiged())
            {
                BoostManager.instance.RunBoost(CreatePrestigeBoost());
            }
        }

        /// <summary>
        /// Level up the player.
        /// </summary>
        public void LevelUpPlayer()
        {
            // The cost is read before the level changes, so the player pays the price of the level
            // they are leaving.
            InventoryManager.instance.ChangeCoins(-Player.LevelUpgradeCost(), false);

            Player.SetLevel(Player.Level+1);

            if (OnPlayerLeveledUp != null)
            {
                OnPlayerLeveledUp(Player);
            }
        }

        /// <summary>
        /// Set the name of the player
        /// </summary>
        /// <param name="name">The name to set.</param>
        public void SetPlayerName(string name)
        {
            Player.Name = name;
            UpdateNameTranslation();

            if (OnPlayerNameChanged != null)
            {
                OnPlayerNameChanged(name);
            }
        }

        private void UpdateNameTranslation()
        {
            // One term per player identifier; every language gets the raw name, so the player's
            // name is never translated.
            string termKey = "Config/Teammates/Name/" + Player.Identifier;
            TermData termData = LocalizationManager.GetTermData(termKey);

            if(termData == null)
            {
                // Term doesn't already exist, add it.
                termData = LocalizationManager.Sources[0].AddTerm(termKey);
            }
            for (int i = 0; i < termData.Languages.Length; i++)
            {
                termData.Languages[i] = Player.Name;
            }

            // Refreshes on-screen texts so the new name shows at once.
            LocalizationManager.LocalizeAll();
        }

        /// <summary>
        /// Set the name of the player's special move
        /// </summary>
        /// <param name="name">The name to set.</param>
        public void SetSignatureMoveName(string name)
        {
            Player.SignatureMoveName = name;
            if (OnPlayerSignatureMoveChanged != null)
            {
                OnPlayerSignatureMoveChanged(name);
            }
        }

        /// <summary>
        /// Change the player combatant type
        /// </summary>
        /// <param name="combatantType">The new combatant type ID</param>
        public void SetCombatantType(string combatantType)
        {
            Player.CombatantTypeId = combatantType;
            if (OnPlayerCombatantTypeChanged != null)
            {
                OnPlayerCombatantTypeChanged(Player);
            }
        }

        /// <summary>
        /// Prestige and reset the current game
        /// </summary>
        public void Prestige(bool reset)
        {
            // Must be computed before any reset, because the reset clears stage progress and
            // teammates that stages and stars come from.
            double prestigeGain = PrestigeCurrencyForStages(GetStagesCompleted());
            InventoryManager.instance.ChangeInventory("prestige", prestigeGain);
            InventoryManager.instance.ChangeInventory("perk_point", PerkManager.instance.PerkPointsForPrestige(GetStagesCompleted()));
            AnalyticsManager.instance.TagEvent("prestige", new Dictionary<string, object> { { "Bonus Earned", prestigeGain } });

            // Use the prestige currency to boost the player passive damage for the new life.
            Boost prestigeBoost = CreatePrestigeBoost();

            if (reset)
            {
                // Clear player data.
                Player.Reset();

                // Teammates
                CombatManager.instance.Reset();
                TeammateManager.instance.Reset(false); // true to keep bosses etc
                PassiveSkillManager.instance.Reset(false);

                // Opponents
                OpponentManager.instance.ResetProgress();
                // These items survive the reset; everything else in the inventory is cleared.
                InventoryManager.instance.ResetInventory(new List<string> { "gold", "event_point", "prestige", "perk_point" });

            } else
            {
                // Prestiging without a reset costs gold instead.
                InventoryManager.instance.ChangeInventory("gold", -ConfigManager.instance.PrestigeWithoutResettingCost);
            }

            // Bumps the record that HasPrestiged reads, so later loads rerun the prestige boost.
            AchievementManager.instance.UpdateRecord("num_prestiges", 1);
            BoostManager.instance.RunBoost(prestigeBoost);

            if (OnPrestige != null)
            {
                OnPrestige(reset);
            }

            // Prestige packs, rolled once the reset is done: one roll of the prestige table for
            // each whole pack the prestige currency now held buys.
            int prestigePacks = GameManager.instance.PrestigePacksAvailable();
            if (prestigePacks > 0)
            {
                LootTableManager.instance.RollLoot(PrestigeDropTable, prestigePacks);
            }
        }

        public Boost CreatePrestigeBoost()
        {
            double prestigePoints = InventoryManager.instance.InventoryOfItem("prestige");

            // The boost magnitude equals the prestige currency held.
            return new Boost(prestigePoints, "global_damage") { Category = "prestige", Identifier = "prestige" };
        }

        public double PrestigeCurrencyForStages(double stagesWon)
        {
            // Working at: https://www.desmos.com/calculator/hctxrukc3b

            double baseBonus = BasePrestigeBonus(stagesWon);
            double starBonus = StarPrestigeBonus(baseBonus, GetTotalStars());
            double tokens = baseBonus + starBonus;

            return tokens;
        }

        public double BasePrestigeBonus(double stagesWon)
        {
            // Quadratic in stages. Example with multiplier 1, divider 2, base 100 and 10 stages:
            // 10*9/2 = 45, plus 100 = 145, floored then divided by 100 gives 1.45. Zero or one
            // stage gives only base tokens / 100.
            double tokens = ConfigManager.instance.PrestigeStageMultiplier * ((stagesWon * (stagesWon - 1) / ConfigManager.instance.PrestigeStageDivider)) + ConfigManager.instance.PrestigeBaseTokens;
            return (System.Math.Floor(tokens) / 100);
        }

        public int GetStagesCompleted()
        {
            // Stage is first index 1, we want "Stages Completed" not "current stage" so we reduce by 1
            return (OpponentManager.instance.Stage - 1) + (int)InventoryManager.instance.InventoryOfItem("fake_stages");
        }

        public int GetTotalStars()
        {
            int stars = 0;
            List<Teammate> teammates = TeammateManager.instance.GetAllTeammates();
            for(int i = 0; i < teammates.Count; i++)
            {
                // Locked teammates add no stars.
                if(teammates[i].IsUnlocked())
                {
                    stars += teammates[i].Grade;
                }
            }

            return stars;
        }
        
        public double StarPrestigeBonus(double baseBonus, int totalStars)
        {
            double mult = (totalStars * ConfigManager.instance.PrestigeStarMultiplier);
            // Floors to hundredths. Example: base 1.45, 3 stars, star multiplier 0.1: 1.45 * 0.3 *
            // 100 = 43.5, floored to 43, so 0.43.
            return (System.Math.Floor(baseBonus * mult * 100) / 100);
        }

        /// <summary>
        /// If the player can prestige or not
        /// </summary>
        /// <returns>True if player can prestige.</returns>
        public bool PrestigeUnlocked()
        {
            // Uses the same count as the reward, so fake stages also unlock prestige.
            return (GetStagesCompleted() >= ConfigManager.instance.PrestigeUnlockStage);
        }

        public bool HasPrestiged()
        {
            return NumPrestiges() > 0;
        }

        public int NumPrestiges()
        {
            // The record is stored as a double and truncated to int.
            return (int)AchievementManager.instance.GetRecord("num_prestiges");
        }
    }
}
