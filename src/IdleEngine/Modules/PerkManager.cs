/*
 * Holds the perk catalogue loaded from the "perks" CSV, keyed by identifier, along with the
 * perk-point currency that pays for perk levels. Levels are saved under "perksV2". A save still in
 * the old "perks" format is converted by adding up a refund in LoadFromSaveState and paying it
 * into inventory in LoadFinished, so those two save events must fire in that order. Perk points
 * collect in a capped cache that Update refills on random timed spawns checked against backend
 * time, and CollectPerkPoints moves the cache into inventory. Unlocked perk boosts are started
 * through BoostManager on prestige, after loading, and when a teammate is upgraded or unlocked. A
 * 24-hour counter prices the perk-point purchase item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Models;
using PlayFab.Json;
using UnityEngine;
using System.Globalization;

namespace IdleEngine.Modules
{
	public class PerkManager : Singleton<PerkManager>, ICSVLoadingManager
	{
		public event Action<Perk> OnPerkUnlocked;
		public event Action<Perk> OnPerkLeveledUp;
		public event Action<int> OnPerkPointSpawn;
		public event Action<Perk> OnPerkUpgraded;
		public event Action<Perk, int> OnPerkAddedFragments;

		/// <summary>
		/// Equals 86,400 seconds. Once this much time has passed since the first purchase in a
		/// window, the purchase count resets.
		/// </summary>
		public const double PerkPointRefreshSeconds = 24 * 60 * 60;

		private const string PerksSaveKey = "perks";
		private const string PerksSaveKeyV2 = "perksV2";

		public const string PerkPointCurrency = "perk_point";

		/// <summary>
		/// Filled by LoadPerks. Rows with an empty category are skipped, and a repeated identifier
		/// overwrites the earlier row.
		/// </summary>
		private Dictionary<string, Perk> perks;
		/// <summary>
		/// The backend-time moment of the next spawn roll. While it is null, the next check
		/// schedules a roll from now without spawning anything.
		/// </summary>
		private DateTime? nextSpawn;
		/// <summary>
		/// Points waiting in the cache but not yet in inventory, capped at PerkPointCachedMax by
		/// UpdateSpawnTime.
		/// </summary>
		private int cachedPerkPoints;
		/// <summary>
		/// Seconds accumulated since the last spawn check.
		/// </summary>
		private float elapsed;
		private double legacyPoints;	// Payout when switching to the perk point system
		/// <summary>
		/// The start of the current 24-hour purchase window, or null when no window is open.
		/// </summary>
		private DateTime? perkPointPurchaseDate;
		private int numPerkPointPurchases;

		protected override void Awake()
		{
			base.Awake();

			//Component dependencies
			Singleton<PlayerManager>.instance.OnPrestige += OnPrestige;
			// Both the upgrade and the unlock event go to OnTeammateUpgraded, so a newly unlocked
			// teammate's perks are enabled too.
			Singleton<TeammateManager>.instance.OnTeammateUpgrade += OnTeammateUpgraded;
			Singleton<TeammateManager>.instance.OnTeammateUnlocked += OnTeammateUpgraded;
		}

		public System.Collections.IEnumerator LoadData()
		{
			// Cached data
			yield return LoadPerks();
		}

		private IEnumerator LoadPerks()
		{
			perks = new Dictionary<string, Perk>();
			// PerksSaveKey also serves as the CSV file name, and the callback runs once per row.
			yield return CSVLoader.ReadCSVFromFileRoutine(PerksSaveKey, lineDict =>
			{
				if (string.IsNullOrEmpty(lineDict["category"]))
				{
					return;
				}

				// Enum.Parse throws if the category text is not a PerkCategory name, and an empty
				// unlock_threshold or max_level becomes 0.
				var perk = new Perk(
				    /* Identifier */ lineDict["identifier"],
				    /* Category */ (Perk.PerkCategory)Enum.Parse(typeof(Perk.PerkCategory), lineDict["category"]),
				    /* CategoryId */ lineDict["category_id"],
				    /* UnlockThreshold */ string.IsNullOrEmpty(lineDict["unlock_threshold"]) ? 0 : Convert.ToInt32(lineDict["unlock_threshold"]),
				    /* Slot */ Convert.ToInt32(lineDict["slot"]),
				    /* MaxLevel */ string.IsNullOrEmpty(lineDict["max_level"]) ? 0 : Convert.ToInt32(lineDict["max_level"]),
				    /* CostBase */ Convert.ToDouble(lineDict["cost_base"], CultureInfo.InvariantCulture),
				    /* CostExp */ Convert.ToDouble(lineDict["cost_exp"], CultureInfo.InvariantCulture),
				    /* Sprite */ lineDict["sprite"],
                    /* Boost */ Boost.FromCSVDict(lineDict, "boost."));

				perks[perk.Identifier] = perk;
			});
		}

		public void AttachSaveListeners()
		{
			Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
			Singleton<SaveManager>.instance.OnSaveStateLoadFinished += LoadFinished;
			Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
		}

		public void LoadFromSaveState(ISaveState saveState)
		{
			// Load legacy perks and store value for LoadFinished
			LoadLegacyPerks(saveState);

			// Maps identifier to level. Identifiers with no catalogue entry are logged and
			// skipped.
			var loadedPerks = saveState.ValueOrDefault<Dictionary<string, int>>(PerksSaveKeyV2, null, "teammate_data");
			if (loadedPerks != null)
			{
				var ids = new List<string>(loadedPerks.Keys);
				for (var i = 0; i < ids.Count; i++)
				{
					var identifier = ids[i];
					var perk = PerkForIdentifier(identifier);
					if (perk == null)
					{
						TLDebug.Log("WARN: Perk " + identifier + " not found");
						continue;
					}

					perk.Level = loadedPerks[identifier];
				}
			}

			// Replenish Purse
			var nextSpawnSave = saveState.ValueOrDefault<string>("next_perk_spawn", null, "general");
			if (!string.IsNullOrEmpty(nextSpawnSave))
			{
				// Parses the "O" round-trip text written by SaveToSaveState and converts it to
				// UTC.
				nextSpawn = DateTime.Parse(nextSpawnSave).ToUniversalTime();
			}

			cachedPerkPoints = saveState.ValueOrDefault<int>("cached_perk_points", 0, "general");

			// Perk Point Boost Item
			var perkPointPurchaseDateSave = saveState.ValueOrDefault<string>("perk_point_purchase_date", null, "general");
			if (!string.IsNullOrEmpty(perkPointPurchaseDateSave))
			{
				perkPointPurchaseDate = DateTime.Parse(perkPointPurchaseDateSave).ToUniversalTime();
				// The purchase count is only restored when a purchase date exists.
				numPerkPointPurchases = saveState.ValueOrDefault<int>("num_perk_point_purchases", 0, "general");
			}
		}

		private void LoadLegacyPerks(ISaveState saveState)
		{
			// Each legacy entry whose "g" value is above 0 adds GetFragmentCostForGrade of that
			// value plus its "f" value. For example, "g" 2 with a cost of 50 and "f" 7 adds 57.
			var loadedPerks = saveState.ValueOrDefault<List<object>>(PerksSaveKey, null, "teammate_data");
			if (loadedPerks == null)
			{
				return;
			}
			// When converting perks to the new perk point system we will need to refund the total amount
			// from the legacy perk

			double points = 0;
			for (var i = 0; i < loadedPerks.Count; i++)
			{
				var lineDict = loadedPerks[i] as JsonObject;
				var grade = (int)Singleton<ConfigManager>.instance.EntryOrDefault<double>(lineDict, "g", 0d);
				if (grade <= 0)
				{
					continue;
				}
				var fragments = (int)Singleton<ConfigManager>.instance.EntryOrDefault<double>(lineDict, "f", 0d);
				points += Singleton<ConfigManager>.instance.GetFragmentCostForGrade(grade) + fragments;
				UnityEngine.Debug.Log("*****ADDING " + Singleton<ConfigManager>.instance.GetFragmentCostForGrade(grade) + " for grade " + grade + " perk " + Singleton<ConfigManager>.instance.EntryOrDefault<string>(lineDict, "i", null) + " with frags " + fragments + " for a total of " + points);
			}

			// Assigned rather than added to, and only when the old key is present. LoadFinished
			// pays it out.
			legacyPoints = points;
		}

		public void LoadFinished(ISaveState saveState)
		{
			// The old key is set to null in the save and legacyPoints is zeroed, so the refund is
			// paid only once.
			if (legacyPoints > 0)
			{
				Singleton<InventoryManager>.instance.ChangeInventory(PerkPointCurrency, legacyPoints, false);
				saveState.SetValue(PerksSaveKey, null, "teammate_data");
				legacyPoints = 0;

				// Write clientside message
				if (string.IsNullOrEmpty(Singleton<SaveManager>.instance.AdminMessage))
				{
					// Set only when no other admin message is already waiting.
					Singleton<SaveManager>.instance.AdminMessage = I2.Loc.LocalizationManager.GetTermTranslation("Message/PerkTransition");
				}
			}

			// A perk being unlocked based on prestiges is logically equivalent to resetting perks
			// so run it as a sanity check at the end of the load.
			OnPrestige(false);
		}

		public void SaveToSaveState(ISaveState saveState)
		{
			var perksToSave = new Dictionary<string, int>();
			var ids = new List<string>(perks.Keys);
			for (var i = 0; i < ids.Count; i++)
			{
				var identifier = ids[i];
				var perk = PerkForIdentifier(identifier);
				// Perks at level 1 or below are not written, and on load, perks absent from the
				// save keep whatever Level they already have.
				if (perk.Level > 1)
				{
					perksToSave[perk.Identifier] = perk.Level;
				}
			}
			// When no perk is above level 1, the key is not written at all.
			if (perksToSave.Count > 0)
			{
				saveState.SetValue(PerksSaveKeyV2, perksToSave, "teammate_data");
			}

			// Perk Nub
			if (nextSpawn.HasValue)
			{
				saveState.SetValue("next_perk_spawn", nextSpawn.Value.ToString("O"), "general");
			}

			// Perk Purse
			saveState.SetValue("cached_perk_points", cachedPerkPoints, "general");

			// Perk Point Boost Item
			if (GetPerkPointPurchaseDate().HasValue)
			{
				// The GetPerkPointPurchaseDate check first drops an expired window, so an expired
				// date is not saved and the count is written as 0.
				saveState.SetValue("perk_point_purchase_date", perkPointPurchaseDate.Value.ToString("O"), "general");
			}
			saveState.SetValue("num_perk_point_purchases", numPerkPointPurchases, "general");
		}

		public Perk PerkForIdentifier(string identifier)
		{
			// Returns null for an unknown identifier.
			perks.TryGetValue(identifier, out Perk perk);
			return perk;
		}

		public List<Perk> GetAllPerks()
		{
			return new List<Perk>(perks.Values);
		}

		public List<Perk> GetPerksByCategory(Perk.PerkCategory category, string categoryId = null)
		{
			var allPerks = new List<Perk>(perks.Values);
			var categoryPerks = new List<Perk>();

			for (var i = 0; i < allPerks.Count; i++)
			{
				if (allPerks[i].Category != category)
				{
					continue;
				}

				if (categoryId != null && allPerks[i].CategoryId != categoryId)
				{
					continue;
				}

				categoryPerks.Add(allPerks[i]);
			}

			// Sorted by Slot in ascending order. OnTeammateUpgraded indexes this list by
			// slot-unlock position.
			categoryPerks.Sort((x, y) => x.Slot.CompareTo(y.Slot));
			return categoryPerks;
		}

		/// <summary>
		/// Locked perks are skipped, and a null categoryId matches every CategoryId in the
		/// category.
		/// </summary>
		public void SetEnabled(bool enabled, Perk.PerkCategory category, string categoryId = null)
		{
			var filteredPerks = GetPerksByCategory(category, categoryId);
			for (var i = 0; i < filteredPerks.Count; i++)
			{
				if (!filteredPerks[i].IsUnlocked())
				{
					continue;
				}

				if (enabled)
				{
					Singleton<BoostManager>.instance.RunBoost(filteredPerks[i].GetCurrentBoost());
				}
				else
				{
					Singleton<BoostManager>.instance.CancelBoost(filteredPerks[i].GetCurrentBoost());
				}
			}
		}

		public void LevelUpPerk(Perk perk)
		{
			// Returns silently when the balance is below the cost, leaving the level unchanged.
			if (Singleton<InventoryManager>.instance.InventoryOfItem(PerkPointCurrency, true) < perk.LevelUpgradeCost())
			{
				return;
			}

			Singleton<InventoryManager>.instance.ChangeInventory(PerkPointCurrency, -perk.LevelUpgradeCost(), false);
			perk.Level++;

			//Run new perk boost if it is currently enabled
			var currentBoost = perk.GetCurrentBoost();
			// The new level's boost runs only if a boost with the same category, identifier and
			// constant is already running, so a perk whose category is currently disabled stays
			// off.
			if (Singleton<BoostManager>.instance.GetRunningBoost(currentBoost.Category, currentBoost.Identifier, currentBoost.Constant) != null)
			{
				Singleton<BoostManager>.instance.RunBoost(currentBoost);
			}
			if (OnPerkLeveledUp != null)
			{
				OnPerkLeveledUp.Invoke(perk);
			}
		}

		// Spends a card's fragments on its next grade; refused while locked, at the top grade or
		// short of fragments.
		public void UpgradePerk(Perk perk)
		{
			if (perk == null || !perk.IsUnlocked() || perk.Grade >= Singleton<ConfigManager>.instance.MaxGrade()
			    || perk.Fragments < perk.FragmentsForNextGrade())
			{
				return;
			}

			perk.Upgrade();
			if (OnPerkUpgraded != null)
			{
				OnPerkUpgraded(perk);
			}
		}

		/// <summary>
		/// Sums Level over every catalogue perk.
		/// </summary>
		public int GetTotalPerkLevels()
		{
			int totalPerkLevels = 0;
			foreach (Perk perk in perks.Values)
			{
				totalPerkLevels += perk.Level;
			}

			return totalPerkLevels;
		}

		/// <summary>
		/// Raises OnPerkUnlocked only for perks whose UnlockThreshold equals the current prestige
		/// count exactly; a threshold of 3 fires at 3 prestiges but not at 4. LoadFinished also
		/// calls this method, so loading at that count raises the event again. Teammate-category
		/// perks are not enabled here.
		/// </summary>
		public void OnPrestige(bool b)
		{
			//Raise unlock events
			if (OnPerkUnlocked != null)
			{
				var allPerks = new List<Perk>(perks.Values);
				for (var i = 0; i < allPerks.Count; i++)
				{
					if (allPerks[i].UnlockThreshold > 0 && Singleton<PlayerManager>.instance.NumPrestiges() == allPerks[i].UnlockThreshold)
					{
						OnPerkUnlocked(allPerks[i]);
					}
				}
			}

			//Turn on the player perks
			SetEnabled(true, Perk.PerkCategory.Player);
			SetEnabled(true, Perk.PerkCategory.AllTeammates);
			SetEnabled(true, Perk.PerkCategory.CombatantType);
		}

		public void OnTeammateUpgraded(IAlliedCombatant combatant)
		{
			//Turn on the teammate base forward perks
			if (Singleton<CombatManager>.instance.GetTeammates().Contains(combatant as Teammate))
			{
				SetEnabled(true, Perk.PerkCategory.Teammate, combatant.Identifier);
			}

			//Raise unlock events
			if (OnPerkUnlocked != null)
			{
				// Finds the first index whose value equals the combatant's grade and announces the
				// perk at that index in the Slot-sorted list. With values [1, 3, 5] and grade 3,
				// the second perk is announced.
				for (var i = 0; i < Singleton<ConfigManager>.instance.PerkSlotUnlocksByGrade.Count; i++)
				{
					if (Singleton<ConfigManager>.instance.PerkSlotUnlocksByGrade[i] == combatant.Grade)
					{
						var teammatePerks = GetPerksByCategory(Perk.PerkCategory.Teammate, combatant.Identifier);
						if (teammatePerks.Count > i)
						{
							OnPerkUnlocked(teammatePerks[i]);
						}
						break;
					}
				}
			}
		}

		public int GetCachedPerkPoints()
		{
			return cachedPerkPoints;
		}

		/// <summary>
		/// With a minimum of 100, a divider of 10 and an exponent of 1.5, 140 stages gives (40 /
		/// 10)^1.5 = 8, and the floor keeps 8.
		/// </summary>
		public double PerkPointsForPrestige(int stagesCompleted)
		{
			if (stagesCompleted < Singleton<ConfigManager>.instance.PerkPrestigeStageMin)
			{
				return 0;
			}

			return Math.Floor(Math.Pow((stagesCompleted - Singleton<ConfigManager>.instance.PerkPrestigeStageMin) / Singleton<ConfigManager>.instance.PerkPrestigeStageDivider, Singleton<ConfigManager>.instance.PerkPrestigeStageExp));
		}

		public void CollectPerkPoints()
		{
			// While the cache is full, UpdateSpawnTime does not advance nextSpawn, so it can fall
			// far behind. Clearing it makes the next check schedule from now instead of catching
			// up on every interval missed while full.
			if (IsPerkPointsFull())
			{
				nextSpawn = null;
			}
			Singleton<InventoryManager>.instance.ChangeInventory(PerkPointCurrency, cachedPerkPoints, true);
			cachedPerkPoints = 0;
		}

		public bool IsPerkPointsFull()
		{
			return cachedPerkPoints >= Singleton<ConfigManager>.instance.PerkPointCachedMax;
		}

		private void Update()
		{
			// Runs the spawn check about once a second instead of every frame.
			if (elapsed > 1)
			{
				UpdateSpawnTime();
				elapsed = 0f;
			}
			else
			{
				elapsed += Time.deltaTime;
			}
		}

		private void UpdateSpawnTime()
		{
			var now = Singleton<BackendManager>.instance.GetTime(true, true);
			var spawn = nextSpawn.GetValueOrDefault(now);

			// Checking for future spawn and no purse to give
			int numSpawned = 0;
			// Catch-up loop. Each pass advances nextSpawn by a random interval, and passes
			// strictly before now add a random amount clamped to the room left in the cache. With
			// a cap of 10, a cache of 8 and a roll of 5, it adds 2 and stops because the cache is
			// full. With integer bounds, UnityEngine.Random.Range excludes the maximum.
			while (!IsPerkPointsFull() && spawn <= now)
			{
				if (spawn < now)
				{
					var amount = UnityEngine.Random.Range(Singleton<ConfigManager>.instance.PerkPointSpawnAmountMin, Singleton<ConfigManager>.instance.PerkPointSpawnAmountMax);
					amount = Math.Min(amount, Math.Max(0, Singleton<ConfigManager>.instance.PerkPointCachedMax - cachedPerkPoints));
					cachedPerkPoints += amount;
					numSpawned += amount;
				}

				//Spin rolls into future
				nextSpawn = spawn.AddSeconds(UnityEngine.Random.Range(Singleton<ConfigManager>.instance.PerkPointSpawnTimeMin, Singleton<ConfigManager>.instance.PerkPointSpawnTimeMax));
				spawn = nextSpawn.Value;
			}

			// Raises one event with the total spawned during this check.
			if (numSpawned > 0)
			{
				if (OnPerkPointSpawn != null)
				{
					OnPerkPointSpawn(numSpawned);
				}
			}
		}

		/// <summary>
		/// While the perk guide is in progress, fills the cache to the maximum and moves the next
		/// spawn one random interval later.
		/// </summary>
		public void PrepForPerkGuide()
		{
			if (Singleton<PerkGuide>.instance.HasGuideStarted() && !Singleton<PerkGuide>.instance.HasGuideFinished())
			{
				cachedPerkPoints = Singleton<ConfigManager>.instance.PerkPointCachedMax;
				var now = Singleton<BackendManager>.instance.GetTime(true, true);
				var spawn = nextSpawn.GetValueOrDefault(now);
				nextSpawn = spawn.AddSeconds(UnityEngine.Random.Range(Singleton<ConfigManager>.instance.PerkPointSpawnTimeMin, Singleton<ConfigManager>.instance.PerkPointSpawnTimeMax));
			}
		}

		/// <summary>
		/// Returns 0 when no spawn is scheduled or the spawn is already due.
		/// </summary>
		public double SecondsUntilNextSpawn()
		{
			if (!nextSpawn.HasValue)
			{
				return 0;
			}

			var diff = nextSpawn.Value.Subtract(Singleton<BackendManager>.instance.GetTime(true, true)).TotalSeconds;
			return Math.Max(0, diff);
		}

		/// <summary>
		/// This getter has a side effect: after 86,400 seconds it clears both the date and the
		/// count. It uses the device clock, DateTime.UtcNow, rather than the backend time used for
		/// spawns.
		/// </summary>
		public DateTime? GetPerkPointPurchaseDate()
		{
			if(perkPointPurchaseDate.HasValue) {
				var diff = DateTime.UtcNow.Subtract(perkPointPurchaseDate.Value).TotalSeconds;
				if(diff > PerkPointRefreshSeconds) {
					perkPointPurchaseDate = null;
					numPerkPointPurchases = 0;
				}
			}
			return perkPointPurchaseDate;
		}

		/// <summary>
		/// The first purchase opens a window, and each call adds one, so three purchases within a
		/// day give a count of 3.
		/// </summary>
		public void UpdatePerkPointPurchaseDate()
		{
			if (GetPerkPointPurchaseDate() == null)
			{
				perkPointPurchaseDate = DateTime.UtcNow;
				numPerkPointPurchases = 0;
			}
			numPerkPointPurchases++;
		}

		public int GetNumPerkPointPurchases()
		{
			GetPerkPointPurchaseDate();
			return numPerkPointPurchases;
		}

		/// <summary>
		/// With a base of 10, an increase of 0.5 and 2 purchases, 10 × 1.5² = 22.5, and
		/// Math.Round's default to-even rounding returns 22.
		/// </summary>
		public double PerkPointCost()
		{
			return Math.Round(Singleton<ConfigManager>.instance.BoostItemPerkPointsCost * Math.Pow(
			               (1 + Singleton<ConfigManager>.instance.BoostItemPerkPointsCostIncrease), GetNumPerkPointPurchases()));
		}

		public double PerkPointAmount()
		{
			// The stage is raised to at least 100, so a highest stage of 40 is treated as 100.
			var stage = Math.Max(100, Singleton<OpponentManager>.instance.GetHighestStageReached());
			return Math.Floor(Math.Pow((stage - Singleton<ConfigManager>.instance.BoostItemPerkPointsStageMin) / Singleton<ConfigManager>.instance.BoostItemPerkPointsStageDivider,
			                  Singleton<ConfigManager>.instance.BoostItemPerkPointsStageExp));
		}
	}
}
