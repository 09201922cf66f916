/*
 * Loads named lists of loot tables from two CSV files and rolls loot from them when a loot-drop
 * item enters the inventory. It grants that loot through boosts, teammate unlocks, fragments or
 * achievement records. Each list steps through its tables in order, one table per roll, and each
 * list's position is saved and restored with the save state. Rolled loot waits in a pending list,
 * which is saved as "type:name:quantity" strings and granted once a save finishes loading.
 * LoadData must run before any roll, since it creates the rigged-loot queue and subscribes to
 * inventory changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;

public class LootTableManager : Singleton<LootTableManager>, ICSVLoadingManager {
	/// <summary>
	/// Rotation of table identifiers for one list. The index points at the table the next roll
	/// uses, and RollOneLoot wraps it back to 0 after the last table.
	/// </summary>
	private class LootTableList {
		public int index;
		public string spriteName;
		public string[] tableIdentifiers;

		public int Count {
			get { return tableIdentifiers.Length; }
		}

        public LootTableList(string spriteName, string[] tableIdentifiers) {
            this.spriteName = spriteName;
            this.tableIdentifiers = tableIdentifiers;
        }

		public string GetCurrentTableIdentifier() {
			return tableIdentifiers[index];
		}
	}

	/// <summary>
	/// Raised by RollLoot only when grantImmediately is true and at least one item was rolled.
	/// </summary>
	public delegate void LootRolledDelegate(Loot[] loot, string tableListIdentifier);
    public LootRolledDelegate OnLootRolled;

    private const string LOOT_TABLES_FILENAME = "loot_tables";

    private const string LOOT_FILENAME = "loot";

    private const string SAVE_KEY = "loot";

    /// <summary>
    /// Keyed by the list identifier from the first column of loot_tables.
    /// </summary>
    private Dictionary<string, LootTableList> _lootTableLists = new Dictionary<string, LootTableList>();

	/// <summary>
	/// Holds one LootTable per distinct identifier named in any list, so a table shared by several
	/// lists exists once.
	/// </summary>
	private Dictionary<string, LootTable> _lootTables = new Dictionary<string, LootTable>();

	/// <summary>
	/// Holds loot that has been rolled but not yet granted. GrantLoot removes each item as it
	/// grants it.
	/// </summary>
	private List<Loot> _pendingLoot = new List<Loot>();

    /// <summary>
    /// An inventory currency starting with this prefix triggers a roll. The text after the dash
    /// names the table list.
    /// </summary>
    public const string LOOT_DROP_ITEM_PREFIX = "loot_drop-";

    private const string LOOT_TABLE_TYPE_HEADER = "kind";

    private const string LOOT_TABLE_NAME_HEADER = "identifier";

    private const string LOOT_TABLE_QUANTITY_HEADER = "amount";

	/// <summary>
	/// Stays null until LoadData runs, and both RollLoot and RigOneLoot need it set.
	/// </summary>
	private List<Loot> riggedLoot;

	#region Singleton

	public LootTableManager() {}

	protected override void Awake() {
		base.Awake();
	}

	#endregion

	#region Loading

	/// <summary>
	/// Lists must load before loot lines, because ProcessLootLine only feeds each line to tables
	/// that ProcessLootTableLine has already created.
	/// </summary>
	public IEnumerator LoadData() {
		yield return CSVLoader.ReadCSVFromFileRoutine(LOOT_TABLES_FILENAME, ProcessLootTableLine);
		yield return CSVLoader.ReadCSVFromFileRoutine(LOOT_FILENAME, ProcessLootLine);

		PrintLootTableWarnings();

		Singleton<InventoryManager>.instance.OnInventoryChanged += OnInventoryChanged;

		riggedLoot = new List<Loot>();
	}

	public void AttachSaveListeners() {
		Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
		Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
		Singleton<SaveManager>.instance.OnSaveStateLoadFinished += LoadSaveFinished;
	}

	public void LoadFromSaveState(ISaveState saveState) {
		// A missing key yields null, which leaves every list at its loaded index of 0.
		Dictionary<string, int> savedIndices = saveState.ValueOrDefault<Dictionary<string, int>>(SAVE_KEY, null, "general");
		if(savedIndices != null) {
			foreach (KeyValuePair<string, int> pair in savedIndices) {
				LootTableList tableList;
				if(_lootTableLists.TryGetValue(pair.Key, out tableList)) {
					// Indices for lists no longer in the data are ignored. A saved index past the
					// end of a shorter list starts again at 0.
					tableList.index = pair.Value < tableList.Count ? pair.Value : 0;
				}
			}
		}

		List<string> pendingLoot = saveState.ValueOrDefault<List<string>>("pending_loot", null, "general");
		if(pendingLoot != null) {
			foreach (string line in pendingLoot) {
                TLDebug.Log("PENDING LOOT found: "+line);
				string[] split = line.Split(':');
				// Reverses the format written by SaveToSaveState. The type is parsed
				// case-sensitively here, unlike in ProcessLootLine.
				_pendingLoot.Add(new Loot((LootType) Enum.Parse(typeof(LootType), split[0]), split[1], int.Parse(split[2]), 0));
			}
		}
	}

	public void SaveToSaveState(ISaveState saveState) {
		Dictionary<string, int> indices = new Dictionary<string, int>();
		foreach (KeyValuePair<string, LootTableList> pair in _lootTableLists) {
			indices[pair.Key] = pair.Value.index;
		}
		// The key is written only when at least one list is loaded.
		if (indices.Count > 0) {
			saveState.SetValue(SAVE_KEY, indices, "general");
		}

		List<string> pendingLoot = new List<string>();
		foreach (Loot loot in _pendingLoot) {
			pendingLoot.Add(string.Format("{0}:{1}:{2}", loot.type, loot.name, loot.quantity));
		}
		saveState.SetValue("pending_loot", pendingLoot, "general");
	}

	public void LoadSaveFinished(ISaveState save)
	{
		// Grants the loot restored by LoadFromSaveState. ToArray is needed because GrantLoot
		// removes items from _pendingLoot while the loop runs.
		if(_pendingLoot.Count > 0) {
			TLDebug.Log("LOOT Table Manager found " + _pendingLoot.Count + " pending loot items. Granting...");
			GrantLoot(_pendingLoot.ToArray());
		}
	}

	#region CSV Processing

	/// <summary>
	/// Column 0 holds the list identifier and column 1 the sprite name, and table identifiers
	/// follow up to the first empty cell. For example, ["chest","chest_icon","t1","t2",""] stops
	/// the scan at i = 4 and gives ["t1","t2"]. A repeated list identifier throws from
	/// Dictionary.Add.
	/// </summary>
	private void ProcessLootTableLine(string[] line) {
		string identifier = line[0];
		string spriteName = line[1];
		int i = 2;
		for (; i < line.Length; i++) {
			if (string.IsNullOrEmpty(line[i])) {
				break;
			}
		}
		string[] tableIdentifiers = new string[i - 2];
		Array.Copy(line, 2, tableIdentifiers, 0, tableIdentifiers.Length);
		_lootTableLists.Add(identifier, new LootTableList(spriteName, tableIdentifiers));
		for (int j = 0; j < tableIdentifiers.Length; j++) {
			if (!_lootTables.ContainsKey(tableIdentifiers[j])) {
				_lootTables.Add(tableIdentifiers[j], new LootTable(tableIdentifiers[j]));
			}
		}
	}

	/// <summary>
	/// Every loot line is offered to every table, and LootTable.ProcessLine decides whether the
	/// line applies. The kind is parsed ignoring case, and an amount that will not parse becomes 1.
	/// </summary>
	private void ProcessLootLine(Dictionary<string, string> line) {
		foreach (LootTable table in _lootTables.Values) {
			LootType lootType = (LootType)Enum.Parse(typeof(LootType), line[LOOT_TABLE_TYPE_HEADER], true);
			string name = line[LOOT_TABLE_NAME_HEADER];
			int quantity;
			if(!int.TryParse(line[LOOT_TABLE_QUANTITY_HEADER], out quantity)) {
				quantity = 1;
			}
			table.ProcessLine(lootType, name, quantity, line);
		}
	}

	private void PrintLootTableWarnings() {
		foreach (LootTable lootTable in _lootTables.Values) {
			lootTable.PrintWarnings();
		}
	}

	#endregion
	#endregion

	#region Loot

	/// <summary>
	/// Only increases trigger a roll. For example, "loot_drop-chest" rising by 3 rolls three items
	/// from list "chest". Split('-')[1] keeps only the text between the first and second dash.
	/// </summary>
	private void OnInventoryChanged(string currency, double delta) {
		if(currency.StartsWith(LOOT_DROP_ITEM_PREFIX) && delta > 0) {
            var tableIdentifier = currency.Split('-')[1];
			RollLoot(tableIdentifier, (int)delta);
		}
	}

	private void GrantLoot(Loot[] loot) {
        for (int i = 0; i < loot.Length; i++)
        {
            GrantLoot(loot[i]);
        }
    }

	public void GrantLoot(Loot loot) {
        TLDebug.Log(string.Format("Granting {0} loot item {1} with quantity {2}", loot.type.ToString(), loot.name, loot.quantity));
        // Hard currency, soft currency and perk loot all become boosts of the loot quantity.
        if(loot.type == LootType.HardCurrency) {
            Boost boost = new Boost(loot.quantity, "gold", 0);
            Singleton<BoostManager>.instance.RunBoost(boost);
		} else if(loot.type == LootType.SoftCurrency) {
            Boost boost = new Boost(loot.quantity, "coin", 0);
            Singleton<BoostManager>.instance.RunBoost(boost);
        } else if(loot.type == LootType.Perk) {
            Boost boost = new Boost(loot.quantity, "perk_point", 0);
            Singleton<BoostManager>.instance.RunBoost(boost);
		} else if(loot.type == LootType.Teammate) {
            Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier(loot.name);
			if(teammate == null) {
                TLDebug.LogFormat("Teammate {0} not found, granting nothing", loot.name);
			} else if(teammate.IsUnlocked()) {
                // A teammate who is already unlocked turns into fragments instead, and the loot
                // quantity is not used.
                int fragments = FragmentsForDuplicate(teammate);
				Singleton<TeammateManager>.instance.AddFragmentsToTeammate(teammate, fragments);
                TLDebug.LogFormat("Teammate {0} already unlocked, granting {1} fragments", teammate.Name, fragments);
            } else {
				Singleton<TeammateManager>.instance.UnlockTeammate(teammate);
                TLDebug.LogFormat("Unlocking teammate {0}", teammate.Name);
            }
		} else if(loot.type == LootType.Shard) {
            Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier(loot.name);
            Singleton<TeammateManager>.instance.AddFragmentsToTeammate(teammate, loot.quantity);
        } else if(loot.type == LootType.Attire) {
            Attire attire = Singleton<AttireManager>.instance.GetAttireByIdentifier(loot.name);
            Singleton<AchievementManager>.instance.SetRecord(attire.recordId, attire.recordAmount);
        }
		// Removes one matching pending entry if there is one. Loot that was never pending is still
		// granted.
		_pendingLoot.Remove(loot);
    }

	/// <summary>
	/// For example, a fraction of 0.5 and a grade cost of 25 give CeilToInt(12.5) = 13 fragments.
	/// </summary>
	public int FragmentsForDuplicate(Teammate teammate) {
		var discountPercentFloat = (float)Singleton<ConfigManager>.instance.UnlockToFragmentFraction;
		int unlockFragments = (int) Singleton<ConfigManager>.instance.GetFragmentCostForGrade(teammate.MinimumGrade);
        int fragments = Mathf.CeilToInt(discountPercentFloat * unlockFragments);
		return fragments;
	}

    /// <summary>
    /// Rigged loot fills the first slots in queue order and random rolls fill the rest. For
    /// example, count 3 with two rigged items gives rigged, rigged, random. Rolled loot is only
    /// pended and announced here, not granted. When grantImmediately is false, nothing is pended or
    /// announced, yet the save still runs and the list indices have still advanced.
    /// </summary>
    public Loot[] RollLoot(string tableListIdentifier, int count, bool grantImmediately = true) {
        TLDebug.Log(string.Format("Rolling and granting {0} loot items from table {1}", count, tableListIdentifier));
        Loot[] loot = new Loot[count];
		int countOfRiggedLootToGive = 0;
		for (; countOfRiggedLootToGive < count && riggedLoot.Count > 0; countOfRiggedLootToGive++) {
			loot[countOfRiggedLootToGive] = riggedLoot.Pop<Loot>(0);
		}

		for (int i = countOfRiggedLootToGive; i < count; i++) {
			loot[i] = RollOneLoot(tableListIdentifier);
		}
		if(grantImmediately) {
			_pendingLoot.AddRange(loot);
			if(OnLootRolled != null && loot.Length > 0) { OnLootRolled(loot, tableListIdentifier); }
		}

		Singleton<SaveManager>.instance.Save(true);

        return loot;
    }

	public int RiggedLootCount() {
		return riggedLoot.Count;
	}

	public void RigOneLoot(Loot loot) {
		riggedLoot.Add(loot);
	}

	/// <summary>
	/// The table is chosen before the index advances, so consecutive rolls walk the list. With
	/// three tables, index 2 rolls table 2 and then wraps to 0.
	/// </summary>
	private Loot RollOneLoot(string tableListIdentifier) {
		LootTableList tableList = _lootTableLists[tableListIdentifier];
		LootTable currentTable = _lootTables[tableList.GetCurrentTableIdentifier()];

		tableList.index = (tableList.index + 1) % tableList.Count;

		// Teammate and shard results are rerolled until their skeleton animation asset is
		// downloaded, for at most 1000 rerolls. After that the last result is returned anyway.
		int iterations = 1000;
		Loot result = currentTable.Random();
		while(iterations > 0) {
			if(result.type != LootType.Teammate && result.type != LootType.Shard) { 
				break;
			}

			Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier(result.name);

			if(Singleton<BackendManager>.instance.IsAssetDownloaded("Animations/" + teammate.SkeletonName, true)) {
				break;
			}

			iterations--;
			result = currentTable.Random();
		}

		return result;
	}

	/// <summary>
	/// Lists the possible loot of the table the next roll will use, in random order, without
	/// advancing the index.
	/// </summary>
	public List<Loot> FeaturedLoot(string tableListIdentifier) {
		LootTableList tableList = _lootTableLists[tableListIdentifier];
		LootTable currentTable = _lootTables[tableList.GetCurrentTableIdentifier()];

        List<Loot> possibleLoot = new List<Loot>(currentTable.GetPossibleLoot());
        possibleLoot.Shuffle<Loot>();
		return possibleLoot;
    }

    /// <summary>
    /// Returns null for an unknown list instead of throwing, unlike RollOneLoot and FeaturedLoot.
    /// </summary>
    public string GetSpriteName(string tableListIdentifier) {
        LootTableList tableList;
        _lootTableLists.TryGetValue(tableListIdentifier, out tableList);
        return tableList != null ? tableList.spriteName : null;
    }

	#endregion
}
