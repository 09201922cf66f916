/*
 * Tracks the player's item counts (current, gained this session, gained over the lifetime, pending
 * and capped), loads a package catalog from a CSV, and sells or grants those packages. Awake
 * builds empty dictionaries and the catalog. Save-manager events then replace the inventory from a
 * save state, write it back, and, once loading finishes, build the timed package schedule from a
 * backend config. PurchasePackage spends a voucher item, hands off to the in-app store, grants
 * packs that carry revenue, or spends a currency, and then records the purchase against the
 * package's active schedule window. Every inventory change passes through _ChangeInventory, and
 * changes requested while the reset lock is set are deferred to a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using PlayFab.Json;
using UnityEngine;

public class InventoryManager : Singleton<InventoryManager>, ISchedulable
{
	public delegate void BackedPurchaseCallback(bool success);

	/// <summary>
	/// Receives the cheapest package whose yield alone covers the full requested amount, a random
	/// recommended package, and the callback to finish the purchase.
	/// </summary>
	public delegate void BackedPurchasePrompt(Package closestPackage, Package recommendedPackage, BackedPurchaseCallback callback);

	public delegate void PackagePurchaseFailureListener(Package package, bool userCanceled);

	public delegate void PackagePurchaseListener(Package package, int count);

	/// <summary>
	/// Prefix of voucher item ids; PurchasePackage spends one "granted-" + package id voucher per
	/// package instead of charging.
	/// </summary>
	public const string GRANTED_PACK_PREFIX = "granted-";

	public const string MAIN_CURRENCY_ID = "coin";

	/// <summary>
	/// Keys of each saved package record: last purchase time as a round-trip "O" string, amount
	/// bought in the current window, and total bought.
	/// </summary>
	private const string kPackageLastPurchased = "l";

	private const string kPackageAmountPurchased = "a";

	private const string kPackageGlobalPurchased = "g";

	/// <summary>
	/// Invoked only when PurchasePackage succeeds; in-app store purchases do not reach it from this
	/// class.
	/// </summary>
	public InventoryManager.PackagePurchaseListener OnPackagePurchased;

	public InventoryManager.PackagePurchaseFailureListener OnPackagePurchaseFailed;

	/// <summary>
	/// Raised by _ChangeInventory with the item id and the delta after capping; a negative delta is
	/// reported in full even when the stored count is clamped at zero.
	/// </summary>
	public event Action<string, double> OnInventoryChanged;

	/// <summary>
	/// Raised for each redemption step with the negative amount taken out of pending.
	/// </summary>
	public event Action<string, double> OnPendingInventoryChanged;

	public List<Package> nonconsumablePackageList { get; protected set; }

	public Dictionary<string, List<ItemUseLog>> ItemUseLogs { get; protected set; }

	/// <summary>
	/// Current counts; pending amounts are already included here, and InventoryOfItem subtracts
	/// them on request.
	/// </summary>
	protected Dictionary<string, double> inventoryDictionary;

	public Dictionary<string, double> lifetimeInventoryDictionary;

	/// <summary>
	/// Only gains since LoadInventory or the last ResetInventory; spending never lowers it.
	/// </summary>
	public Dictionary<string, double> sessionInventoryDictionary;

	/// <summary>
	/// Amounts already added to inventory but still marked as not redeemed; RedeemPendingCurrency
	/// lowers them.
	/// </summary>
	public Dictionary<string, double> pendingInventoryDictionary;

	/// <summary>
	/// Per-item caps; only positive deltas are trimmed to them.
	/// </summary>
	public Dictionary<string, double> inventoryMaximumDictionary;

	public Dictionary<string, Package> packages;

	public List<Package> packageList;

	public List<Package> recommendedPackageList;

	/// <summary>
	/// Category to packages in CSV row order; rows with an empty category are not listed.
	/// </summary>
	private Dictionary<string, List<Package>> packagesByCategory;

	/// <summary>
	/// Active and future windows built by SetupTimedPackages; stays null until PostLoad has run.
	/// </summary>
	public List<SchedulerItem> scheduledPackages;

	/// <summary>
	/// Must be assigned before AttemptBackedPurchase finds a covering package, because it is
	/// invoked without a null check.
	/// </summary>
	public InventoryManager.BackedPurchasePrompt ShowBackedPurchasePrompt;

	/// <summary>
	/// Set while a reset method runs; ChangeInventory calls made during that time are handed to
	/// _ChangeInventoryWrapper.
	/// </summary>
	protected bool _inventoryLock;

	public bool isRestoringPurchases;

	private CultureInfo currentCulture;

	/// <summary>
	/// The catalog must exist before LoadFromSaveState runs, because saved package records are
	/// matched against packages by id.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		ItemUseLogs = new Dictionary<string, List<ItemUseLog>>();
		LoadInventory();
		LoadPackages();
	}

	public void AttachSaveListeners()
	{
		Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
		Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
		Singleton<SaveManager>.instance.OnSaveStateLoadFinished += PostLoad;
	}

	/// <summary>
	/// Replaces the inventory with the saved "inv" entry or, if absent, with a copy of the
	/// configured initial inventory. Session and maximum dictionaries are left as they are.
	/// </summary>
	public void LoadFromSaveState(ISaveState saveState)
	{
		Dictionary<string, double> savedInventory = saveState.ValueOrDefault("inv", (Dictionary<string, double>)null);
		if (savedInventory == null)
		{
			savedInventory = new Dictionary<string, double>(Singleton<ConfigManager>.instance.InitialInventory);
		}
		LoadInventory(savedInventory);
		ItemUseLogs = new Dictionary<string, List<ItemUseLog>>();
		// Each saved entry is turned into an ItemUseLog and grouped by item id in saved order;
		// earlier logs are discarded first.
		List<object> savedItemLogs = saveState.ValueOrDefault("item_logs", new List<object>(), "item_log");
		for (int i = 0; i < savedItemLogs.Count; i++)
		{
			IDictionary<string, object> jsonDict = (IDictionary<string, object>)savedItemLogs[i];
			ItemUseLog itemUseLog = ItemUseLog.FromJsonDict(jsonDict);
			if (!ItemUseLogs.TryGetValue(itemUseLog.itemID, out var itemLogs))
			{
				itemLogs = new List<ItemUseLog>();
				ItemUseLogs[itemUseLog.itemID] = itemLogs;
			}
			itemLogs.Add(itemUseLog);
		}
		// The lifetime totals are replaced only when the save has them; otherwise the ones built
		// in Awake remain.
		Dictionary<string, double> savedLifetime = saveState.ValueOrDefault("lif", (Dictionary<string, double>)null);
		if (savedLifetime != null)
		{
			lifetimeInventoryDictionary = savedLifetime;
		}
		// The current event_point count is overwritten with its lifetime total.
		if (lifetimeInventoryDictionary.ContainsKey("event_point"))
		{
			inventoryDictionary["event_point"] = lifetimeInventoryDictionary["event_point"];
		}
		IDictionary<string, object> savedPackages = saveState.ValueOrDefault("packages", (IDictionary<string, object>)null);
		if (savedPackages != null)
		{
			List<string> packageIds = new List<string>(savedPackages.Keys);
			for (int j = 0; j < packageIds.Count; j++)
			{
				string key = packageIds[j];
				// Saved records for ids missing from the catalog are skipped; each record read
				// must contain all three keys.
				if (packages.ContainsKey(key))
				{
					Package package = packages[key];
					IDictionary<string, object> savedPackage = savedPackages[key] as IDictionary<string, object>;
					package.LastPurchased = DateTime.Parse(savedPackage["l"] as string).ToUniversalTime();
					package.AmountPurchased = Convert.ToInt32(savedPackage["a"]);
					package.GlobalPurchased = Convert.ToInt32(savedPackage["g"]);
				}
			}
		}
		// Pending amounts are created once and carried over across later loads rather than read
		// from the save.
		if (pendingInventoryDictionary == null)
		{
			pendingInventoryDictionary = new Dictionary<string, double>();
		}
	}

	/// <summary>
	/// Runs after loading so the package purchase records restored above are in place when the
	/// schedule is built.
	/// </summary>
	public void PostLoad(ISaveState saveState)
	{
		SetupTimedPackages();
	}

	/// <summary>
	/// Writes the current and lifetime totals, all item logs flattened into one list, and purchase
	/// records for packages that have a LastPurchased value.
	/// </summary>
	public void SaveToSaveState(ISaveState saveState)
	{
		saveState.SetValue("inv", inventoryDictionary);
		saveState.SetValue("lif", lifetimeInventoryDictionary);
		List<Dictionary<string, object>> itemLogs = new List<Dictionary<string, object>>();
		List<string> itemIds = new List<string>(ItemUseLogs.Keys);
		for (int i = 0; i < itemIds.Count; i++)
		{
			List<ItemUseLog> logs = ItemUseLogs[itemIds[i]];
			for (int j = 0; j < logs.Count; j++)
			{
				itemLogs.Add(logs[j].ToJsonDict());
			}
		}
		saveState.SetValue("item_logs", itemLogs, "item_log");
		Dictionary<string, object> savedPackages = new Dictionary<string, object>();
		for (int k = 0; k < packageList.Count; k++)
		{
			Package package = packageList[k];
			if (package.LastPurchased.HasValue)
			{
				savedPackages[package.Identifier] = new Dictionary<string, object>
				{
					{
						"l",
						package.LastPurchased.Value.ToString("O")
					},
					{
						"a",
						package.AmountPurchased
					},
					{
						"g",
						package.GlobalPurchased
					}
				};
			}
		}
		// The "packages" key is written only when at least one package has been bought within a
		// window.
		if (savedPackages.Count > 0)
		{
			saveState.SetValue("packages", savedPackages);
		}
	}

	/// <summary>
	/// Caps from the config are applied in Start, after Awake has created the empty maximum
	/// dictionary; each call overwrites that item's cap.
	/// </summary>
	private void Start()
	{
		Dictionary<string, double> maximumInventory = Singleton<ConfigManager>.instance.MaximumInventory;
		List<string> itemIds = new List<string>(maximumInventory.Keys);
		for (int i = 0; i < itemIds.Count; i++)
		{
			SetMaximumForItem(itemIds[i], maximumInventory[itemIds[i]]);
		}
	}

	private void Update()
	{
	}

	/// <summary>
	/// Starts with a zero coin entry, and the session and lifetime totals begin as copies of it.
	/// </summary>
	private void LoadInventory()
	{
		if (inventoryDictionary == null)
		{
			inventoryDictionary = new Dictionary<string, double>();
		}
		inventoryDictionary.Add("coin", 0.0);
		sessionInventoryDictionary = new Dictionary<string, double>(inventoryDictionary);
		lifetimeInventoryDictionary = new Dictionary<string, double>(inventoryDictionary);
		inventoryMaximumDictionary = new Dictionary<string, double>();
	}

	/// <summary>
	/// Copies the argument so later changes do not touch the caller's dictionary; session and
	/// lifetime totals are not reset here.
	/// </summary>
	public void LoadInventory(Dictionary<string, double> inventoryDictionary)
	{
		this.inventoryDictionary = new Dictionary<string, double>(inventoryDictionary);
	}

	/// <summary>
	/// Each CSV row is passed to ProcessPackages; packageList is then ordered by Package's own
	/// comparison. A repeated identifier replaces the earlier entry in packages, while the
	/// recommended, category and nonconsumable lists keep both.
	/// </summary>
	public void LoadPackages()
	{
		packages = new Dictionary<string, Package>();
		packagesByCategory = new Dictionary<string, List<Package>>();
		recommendedPackageList = new List<Package>();
		nonconsumablePackageList = new List<Package>();
		CSVLoader.ReadCSVFromFile("package", ProcessPackages);
		packageList = new List<Package>(packages.Values);
		packageList.Sort();
	}

	/// <summary>
	/// Builds one Package from a CSV row; every column read with the indexer must be present or the
	/// lookup throws.
	/// </summary>
	public void ProcessPackages(Dictionary<string, string> lineDict)
	{
		// The recommended and nonconsumable flags are true for any non-empty cell text.
		lineDict.TryGetValue("recommended", out string recommended);
		lineDict.TryGetValue("nonconsumable", out string nonconsumable);
		if (!lineDict.TryGetValue("bonus_text", out string bonusText))
		{
			bonusText = string.Empty;
		}
		Package package = new Package(lineDict["category"], lineDict["subcategory"], lineDict["identifier"], lineDict["display_name"], lineDict["details"], lineDict["icon_name"], lineDict["cost_currency"], double.Parse(lineDict["cost_amount"], CultureInfo.InvariantCulture), long.Parse(lineDict["revenue"]), lineDict["ios_iap_identifier"], lineDict["ios_tracking_identifier"], lineDict["gp_iap_identifier"], lineDict["gp_tracking_identifier"], int.Parse(lineDict["sort"]), lineDict["sash_text"], lineDict["special_type"], bonusText, !string.IsNullOrEmpty(recommended), !string.IsNullOrEmpty(nonconsumable), Convert.ToInt32(lineDict["buy_limit"]), Convert.ToInt32(lineDict["global_limit"]));
		// Yield columns are read as yield0.*, yield1.* and so on until the first missing or empty
		// currency; with yield0 and yield1 filled and yield2.currency empty, yield3 is never read.
		int yieldIndex = 0;
		while (lineDict.ContainsKey("yield" + yieldIndex + ".currency") && lineDict["yield" + yieldIndex + ".currency"].Length > 0)
		{
			package.Yield[lineDict["yield" + yieldIndex + ".currency"]] = double.Parse(lineDict["yield" + yieldIndex + ".amount"], CultureInfo.InvariantCulture);
			if (lineDict.TryGetValue("yield" + yieldIndex + ".image", out var yieldText) && !string.IsNullOrEmpty(yieldText))
			{
				package.YieldImages[lineDict["yield" + yieldIndex + ".currency"]] = yieldText;
			}
			if (lineDict.TryGetValue("yield" + yieldIndex + ".description", out yieldText) && !string.IsNullOrEmpty(yieldText))
			{
				package.YieldDescriptions[lineDict["yield" + yieldIndex + ".currency"]] = yieldText;
			}
			yieldIndex++;
		}
		// A leading "~" means a relative number passed as a double; otherwise the text is parsed
		// as a date with the current culture, and unparsable text leaves the expiration unset.
		if (lineDict.TryGetValue("expires", out var expires) && !string.IsNullOrEmpty(expires))
		{
			if (expires.StartsWith("~"))
			{
				package.SetExpiration(Convert.ToDouble(expires.Replace("~", string.Empty), CultureInfo.InvariantCulture));
			}
			else
			{
				if (DateTime.TryParse(expires, out DateTime result))
				{
					package.SetExpiration(result);
				}
			}
		}
		packages[package.Identifier] = package;
		if (package.Recommended)
		{
			recommendedPackageList.Add(package);
		}
		if (!string.IsNullOrEmpty(package.Category))
		{
			if (!packagesByCategory.TryGetValue(package.Category, out var categoryPackages))
			{
				categoryPackages = new List<Package>();
				packagesByCategory[package.Category] = categoryPackages;
			}
			categoryPackages.Add(package);
		}
		if (package.Nonconsumable)
		{
			nonconsumablePackageList.Add(package);
		}
	}

	/// <summary>
	/// Reads the "schedule" object from the latest "package_schedule" backend config and keeps the
	/// windows the Scheduler produces.
	/// </summary>
	private void SetupTimedPackages()
	{
		string latestVersionOfConfigFile = Singleton<BackendManager>.instance.GetLatestVersionOfConfigFile("package_schedule");
		JsonObject config = PlayFabSimpleJson.DeserializeObject(latestVersionOfConfigFile) as JsonObject;
		Scheduler scheduler = new Scheduler(this, config["schedule"] as JsonObject);
		scheduledPackages = scheduler.Schedule();
		scheduler.PrintSchedule();
	}

	/// <summary>
	/// MinValue as startedAfter means every window open now qualifies.
	/// </summary>
	public List<Package> GetTimedPackages(string subcategory = null, bool exclude = false)
	{
		return GetTimedPackages(DateTime.MinValue, subcategory, exclude);
	}

	/// <summary>
	/// Keeps a package when backend time lies in [start, end) and its window started strictly after
	/// startedAfter. With subcategory "event_pack", exclude false keeps only event packs and
	/// exclude true keeps every other pack. Each kept package's expiration is set to its window
	/// end, and the result is ordered by ascending priority, so two kept windows may not share a
	/// priority.
	/// </summary>
	public List<Package> GetTimedPackages(DateTime startedAfter, string subcategory = null, bool exclude = false)
	{
		SortedDictionary<int, Package> sortedDictionary = new SortedDictionary<int, Package>();
		if (scheduledPackages == null || scheduledPackages.Count == 0)
		{
			return new List<Package>(sortedDictionary.Values);
		}
		DateTime time = Singleton<BackendManager>.instance.GetTime();
		for (int i = 0; i < scheduledPackages.Count; i++)
		{
			SchedulerItem schedulerItem = scheduledPackages[i];
			if (time >= schedulerItem.start && time < schedulerItem.end && startedAfter < schedulerItem.start)
			{
				Package package = packages[schedulerItem.identifier];
				if (subcategory == null || package.Subcategory.Equals(subcategory) != exclude)
				{
					package.SetExpiration(schedulerItem.end);
					sortedDictionary.Add(schedulerItem.constraints.priority, package);
				}
			}
		}
		return new List<Package>(sortedDictionary.Values);
	}

	/// <summary>
	/// Returns the highest-priority open timed package that is not sold out, or null.
	/// </summary>
	public Package GetFeaturedPackage()
	{
		List<Package> timedPackages = Singleton<InventoryManager>.instance.GetTimedPackages();
		if (timedPackages != null)
		{
			for (int i = 0; i < timedPackages.Count; i++)
			{
				if (!IsPackageSoldOut(timedPackages[i]))
				{
					return timedPackages[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns a copy, so callers can reorder it without affecting packageList.
	/// </summary>
	public List<Package> Packages()
	{
		if (packageList == null)
		{
			return null;
		}
		return new List<Package>(packageList);
	}

	/// <summary>
	/// Returns the internal list itself, or null for an unknown category.
	/// </summary>
	public List<Package> PackagesByCategory(string identifier)
	{
		List<Package> result = null;
		if (packagesByCategory.ContainsKey(identifier))
		{
			result = packagesByCategory[identifier];
		}
		return result;
	}

	/// <summary>
	/// Paths are tried in order: enough "granted-" vouchers for the whole count, an in-app
	/// purchase, a pack with revenue granted without charge, then a currency spend. With 2 vouchers
	/// and count 3 the voucher path is skipped. The in-app path only starts the store purchase and
	/// returns false.
	/// </summary>
	public bool PurchasePackage(Package package, int count = 1)
	{
		bool result = false;
		if (InventoryOfItem("granted-" + package.Identifier) >= count)
		{
			ChangeInventory("granted-" + package.Identifier, -count);
			GrantPackageYield(package, count);
			result = true;
		}
		else if (package.IsIAP())
		{
			if (count != 1)
			{
				Debug.LogError("Cannot buy multiple IAPs at the same time");
				count = 1;
			}
			Singleton<IAPManager>.instance.BuyProductID(package.Identifier);
		}
		else if (package.Revenue > 0)
		{
			GrantPackageYield(package, count);
			result = true;
		}
		else
		{
			// The held amount includes pending currency; with cost 100 and count 3, at least 300
			// must be held.
			double held = InventoryOfItem(package.CostCurrency);
			if (held >= package.CostAmount * count)
			{
				ChangeInventory(package.CostCurrency, -(package.CostAmount * count));
				GrantPackageYield(package, count);
				result = true;
				// The event id is reported only for event_pack purchases while a live event
				// exists.
				string eventId = string.Empty;
				LiveEvent liveEvent = Singleton<LiveEventsManager>.instance.MostRelevantEvent();
				if (package.Subcategory == "event_pack" && liveEvent != null)
				{
					eventId = liveEvent.eventIdentifier;
				}
				Singleton<AppsFlyerManager>.instance.TrackEvent("af_spent_credits", new Dictionary<string, string>
				{
					{
						"af_price",
						package.CostAmount.ToString()
					},
					{
						"af_content_type",
						package.Category
					},
					{
						"af_content_id",
						package.Identifier
					}
				});
				Singleton<AnalyticsManager>.instance.TagEvent("Gacha Purchased", new Dictionary<string, object>
				{
					{
						"Identifier",
						package.Identifier
					},
					{
						"Price",
						package.CostAmount
					},
					{
						"Event ID",
						eventId
					},
					{
						"Count",
						count
					}
				});
			}
			else
			{
				Singleton<AnalyticsManager>.instance.TagEvent("Gacha Purchase Failed", new Dictionary<string, object>
				{
					{
						"Identifier",
						package.Identifier
					},
					{
						"Reason",
						"insufficient_gold"
					}
				});
			}
		}
		// Purchase records, the profile counter and OnPackagePurchased are updated only for the
		// voucher, revenue and currency paths.
		if (result)
		{
			UpdatePackageRecord(package, count);
			Singleton<AnalyticsManager>.instance.AddToProfileAttribute("Packs Purchased", count);
			if (OnPackagePurchased != null)
			{
				OnPackagePurchased(package, count);
			}
		}
		return result;
	}

	/// <summary>
	/// A package never bought is never sold out. The global limit applies regardless of the
	/// schedule. The per-window limit applies only when the last purchase falls inside the
	/// currently open window, so a new window starts with the limit reset.
	/// </summary>
	public bool IsPackageSoldOut(Package package)
	{
		if (!package.LastPurchased.HasValue)
		{
			return false;
		}
		if (package.GlobalPurchaseLimitExceeded())
		{
			return true;
		}
		SchedulerItem schedulerItem = FindPackageSchedule(package);
		bool result;
		if (schedulerItem != null && package.LastPurchased >= schedulerItem.start && package.LastPurchased < schedulerItem.end)
		{
			result = package.PurchaseLimitExceeded();
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Returns the first window for this package that is open at backend time, or null when none is
	/// open or no schedule exists yet.
	/// </summary>
	public SchedulerItem FindPackageSchedule(Package package)
	{
		if (scheduledPackages == null)
		{
			return null;
		}
		DateTime time = Singleton<BackendManager>.instance.GetTime();
		for (int i = 0; i < scheduledPackages.Count; i++)
		{
			SchedulerItem schedulerItem = scheduledPackages[i];
			if (schedulerItem.identifier.Equals(package.Identifier) && time >= schedulerItem.start && time < schedulerItem.end)
			{
				return schedulerItem;
			}
		}
		return null;
	}

	/// <summary>
	/// GlobalPurchased always grows, but AmountPurchased and LastPurchased change only inside an
	/// open window. A last purchase from before that window resets AmountPurchased to zero before
	/// the new count is added.
	/// </summary>
	public void UpdatePackageRecord(Package package, int count = 1)
	{
		package.GlobalPurchased += count;
		SchedulerItem schedulerItem = FindPackageSchedule(package);
		if (schedulerItem != null)
		{
			if (package.LastPurchased.HasValue && package.LastPurchased < schedulerItem.start)
			{
				package.AmountPurchased = 0;
			}
			package.AmountPurchased += count;
			package.LastPurchased = Singleton<BackendManager>.instance.GetTime();
		}
	}

	public bool CanBeScheduled(string identifier, DateTime start, DateTime end)
	{
		Package package = packages[identifier];
		return package.CanBeScheduled(start, end);
	}

	/// <summary>
	/// With "last_purchase_prefix" "starter", packages starter1, starter2 and so on are checked
	/// until the first missing id, and the base date is the latest rounded purchase time after the
	/// install date. "shiftable" adds that many seconds to the default date; otherwise the default
	/// date is used.
	/// </summary>
	public DateTime CustomBaseDate(IDictionary<string, object> config, DateTime defaultDate)
	{
		object entry;
		DateTime baseDate;
		if (config.TryGetValue("last_purchase_prefix", out entry))
		{
			string prefix = entry as string;
			Package package;
			int number = 1;
			baseDate = Singleton<AchievementManager>.instance.installDate;
			while (packages.TryGetValue(prefix + number, out package))
			{
				// The number is advanced before the continue so unbought packages do not stop the
				// walk.
				number++;
				if (!package.LastPurchased.HasValue)
				{
					continue;
				}
				if (package.LastPurchased.Value > baseDate)
				{
					baseDate = Scheduler.Round(package.LastPurchased.Value);
				}
			}
			return baseDate;
		}
		if (config.TryGetValue("shiftable", out entry))
		{
			return defaultDate.AddSeconds(Convert.ToDouble(entry));
		}
		return defaultDate;
	}

	/// <summary>
	/// When enough is held, the callback gets true at once and nothing is spent here. Otherwise the
	/// package with the smallest yield that still covers the whole amount is chosen: needing 500
	/// with yields 300, 600 and 1000 picks 600. Ties keep the earlier package in sorted order.
	/// </summary>
	public void AttemptBackedPurchase(string currencyName, double currencyAmount, BackedPurchaseCallback callback)
	{
		if (InventoryOfItem(currencyName) >= currencyAmount)
		{
			callback(true);
			return;
		}
		Package package = null;
		for (int i = 0; i < packageList.Count; i++)
		{
			Package candidate = packageList[i];
			double yieldAmount = 0.0;
			candidate.Yield.TryGetValue(currencyName, out yieldAmount);
			if (yieldAmount >= currencyAmount && (package == null || candidate.Yield[currencyName] < package.Yield[currencyName]))
			{
				package = candidate;
			}
		}
		if (package == null)
		{
			callback(false);
		}
		else
		{
			Package randomPackage = recommendedPackageList.GetRandom();
			ShowBackedPurchasePrompt(package, randomPackage, callback);
		}
	}

	public double CurrentCoins(bool includePending = true)
	{
		return InventoryOfItem("coin", includePending);
	}

	public string CurrentCoinString()
	{
		return FormatValueString(CurrentCoins());
	}

	/// <summary>
	/// With 100 held and 30 pending, includePending false returns 70; results are never below zero.
	/// </summary>
	public double InventoryOfItem(string item, bool includePending = true)
	{
		double amount = 0.0;
		inventoryDictionary.TryGetValue(item, out amount);
		if (!includePending)
		{
			double pending = 0.0;
			if (pendingInventoryDictionary.ContainsKey(item))
			{
				pending = pendingInventoryDictionary[item];
			}
			amount -= pending;
		}
		return Math.Max(0.0, amount);
	}

	public double LifetimeInventoryOfItem(string item)
	{
		double amount = 0.0;
		lifetimeInventoryDictionary.TryGetValue(item, out amount);
		return Math.Max(0.0, amount);
	}

	/// <summary>
	/// Null ids are ignored. The pending amount is raised at once, even when the inventory change
	/// itself is deferred by the lock.
	/// </summary>
	public void ChangeInventory(string itemID, double delta, bool treatAsPending = false)
	{
		if (itemID != null)
		{
			if (treatAsPending)
			{
				double pending = 0.0;
				if (pendingInventoryDictionary.ContainsKey(itemID))
				{
					pending = pendingInventoryDictionary[itemID];
				}
				pendingInventoryDictionary[itemID] = pending + delta;
			}
			if (_inventoryLock)
			{
				StartCoroutine(_ChangeInventoryWrapper(itemID, delta));
			}
			else
			{
				_ChangeInventory(itemID, delta);
			}
		}
	}

	/// <summary>
	/// Lowers only the pending amount; the inventory was already raised when the amount was marked
	/// pending. When animated, the removal is spread over frames.
	/// </summary>
	public void RedeemPendingCurrency(string itemID, double delta, bool animated = true, int updateIntervals = 8)
	{
		if (itemID != null)
		{
			if (!pendingInventoryDictionary.ContainsKey(itemID))
			{
				pendingInventoryDictionary[itemID] = 0.0;
			}
			if (animated)
			{
				StartCoroutine(_RedeemPendingCurrency(itemID, delta, updateIntervals));
				return;
			}
			pendingInventoryDictionary[itemID] -= delta;
			if (this.OnPendingInventoryChanged != null)
			{
				this.OnPendingInventoryChanged(itemID, -delta);
			}
		}
	}

	// As above, and reports to analytics where the currency came from (an ad, ...).
	public void RedeemPendingCurrency(string itemID, double delta, bool animated, AnalyticsTag tag)
	{
		RedeemPendingCurrency(itemID, delta, animated);
		if (tag != AnalyticsTag.None)
		{
			AnalyticsManager.instance.TagEvent("Currency Redeemed", new Dictionary<string, object> {
				{ "Currency", itemID }, { "Amount", delta }, { "Source", tag.ToString() }
			});
		}
	}

	/// <summary>
	/// Removes delta from pending over several frames. For delta 100 and 8 intervals, each tick is
	/// Math.Round(12.5) = 12, and the last tick adds the remaining 4, giving seven ticks of 12 and
	/// one of 16. A delta below the interval count uses ticks of 1: delta 2.6 gives 1, 1, then 0.6.
	/// A delta of zero or less removes nothing.
	/// </summary>
	public IEnumerator _RedeemPendingCurrency(string itemID, double delta, int updateIntervals = 8)
	{
		int ticksRemaining = updateIntervals;
		double tickAmount = Math.Round(delta / updateIntervals);
		if (delta < updateIntervals)
		{
			ticksRemaining = Mathf.RoundToInt((float)delta);
			tickAmount = 1.0;
		}
		while (ticksRemaining > 0)
		{
			ticksRemaining--;
			delta -= tickAmount;
			if (ticksRemaining == 0)
			{
				tickAmount += delta;
			}
			pendingInventoryDictionary[itemID] -= tickAmount;
			if (this.OnPendingInventoryChanged != null)
			{
				this.OnPendingInventoryChanged(itemID, -tickAmount);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Waits one frame at a time until the lock clears, then applies the change.
	/// </summary>
	public IEnumerator _ChangeInventoryWrapper(string itemID, double delta)
	{
		while (_inventoryLock)
		{
			yield return null;
		}
		_ChangeInventory(itemID, delta);
	}

	/// <summary>
	/// Holding 90 with a cap of 100, a change of +25 becomes +10 and stores 100. Negative results
	/// are stored as zero.
	/// </summary>
	public void _ChangeInventory(string itemID, double delta)
	{
		double amount = 0.0;
		inventoryDictionary.TryGetValue(itemID, out amount);
		double maximum = 0.0;
		if (inventoryMaximumDictionary.TryGetValue(itemID, out maximum) && delta > 0.0 && amount + delta > maximum)
		{
			delta = maximum - amount;
		}
		amount += delta;
		inventoryDictionary[itemID] = Math.Max(0.0, amount);
		// Session and lifetime totals grow only by the capped positive delta.
		if (delta > 0.0)
		{
			sessionInventoryDictionary.TryGetValue(itemID, out amount);
			sessionInventoryDictionary[itemID] = amount + delta;
			lifetimeInventoryDictionary.TryGetValue(itemID, out amount);
			lifetimeInventoryDictionary[itemID] = amount + delta;
		}
		// Spending of items listed in the consumption log config is recorded with backend time,
		// and one entry is removed through Pop once the list exceeds max_entries.
		if (delta < 0.0 && Singleton<ConfigManager>.instance.ItemConsumptionLogInfo.TryGetValue(itemID, out object logInfo))
		{
			Dictionary<string, double> logSettings = logInfo as Dictionary<string, double>;
			if (logSettings == null)
			{
				logSettings = Singleton<ConfigManager>.instance.ConvertFromJSONObject<Dictionary<string, double>>(logInfo);
			}
			if (!ItemUseLogs.TryGetValue(itemID, out var logs))
			{
				logs = new List<ItemUseLog>();
				ItemUseLogs[itemID] = logs;
			}
			logs.Add(new ItemUseLog(itemID, -delta, Singleton<BackendManager>.instance.GetTime()));
			if (logs.Count > (int)logSettings["max_entries"])
			{
				logs.Pop();
			}
		}
		if (this.OnInventoryChanged != null)
		{
			this.OnInventoryChanged(itemID, delta);
		}
	}

	/// <summary>
	/// Each yield is multiplied by count. A nonconsumable package that was bought before grants
	/// only its "customization-" items.
	/// </summary>
	public void GrantPackageYield(Package package, int count = 1)
	{
		List<string> items = new List<string>(package.Yield.Keys);
		for (int i = 0; i < items.Count; i++)
		{
			string item = items[i];
			if (!package.Nonconsumable || package.GetTimesPurchased() == 0.0 || item.StartsWith("customization-"))
			{
				ChangeInventory(item, package.Yield[item] * count);
			}
		}
		package.UpdateTimesPurchased();
	}

	/// <summary>
	/// True only for a nonconsumable package none of whose yield items has a positive count.
	/// </summary>
	public bool NonconsumablePackageIsUnowned(Package package)
	{
		if (!package.Nonconsumable)
		{
			return false;
		}
		bool result = true;
		List<string> items = new List<string>(package.Yield.Keys);
		for (int i = 0; i < items.Count; i++)
		{
			string item = items[i];
			if (InventoryOfItem(item) > 0.0)
			{
				result = false;
				break;
			}
		}
		return result;
	}

	public void ChangeCoins(double delta, bool treatAsPending = false)
	{
		ChangeInventory("coin", delta, treatAsPending);
	}

	public void ResetInventory()
	{
		ResetInventory(new List<string>());
	}

	/// <summary>
	/// Zeroes every item not in the exceptions but keeps the keys. The session totals become a copy
	/// of the zeroed inventory, while lifetime totals stay untouched.
	/// </summary>
	public void ResetInventory(List<string> exceptions)
	{
		_inventoryLock = true;
		List<string> items = new List<string>(inventoryDictionary.Keys);
		string item = null;
		for (int i = 0; i < items.Count; i++)
		{
			item = items[i];
			if (!exceptions.Contains(item))
			{
				inventoryDictionary[item] = 0.0;
			}
		}
		sessionInventoryDictionary = new Dictionary<string, double>(inventoryDictionary);
		_inventoryLock = false;
	}

	/// <summary>
	/// Listed items absent from the inventory are added with a count of zero.
	/// </summary>
	public void ResetInventoryOfItems(List<string> whitelist)
	{
		_inventoryLock = true;
		string item = null;
		for (int i = 0; i < whitelist.Count; i++)
		{
			item = whitelist[i];
			inventoryDictionary[item] = 0.0;
		}
		_inventoryLock = false;
	}

	public void ResetInventoryOfItem(string item)
	{
		_inventoryLock = true;
		inventoryDictionary[item] = 0.0;
		_inventoryLock = false;
	}

	public void SetMaximumForItem(string itemID, double maximum)
	{
		inventoryMaximumDictionary[itemID] = maximum;
	}

	/// <summary>
	/// Items without a cap report double.MaxValue, while _ChangeInventory leaves them uncapped.
	/// </summary>
	public double MaximumForItem(string itemID)
	{
		double maximum = 0.0;
		if (!inventoryMaximumDictionary.TryGetValue(itemID, out maximum))
		{
			maximum = double.MaxValue;
		}
		return maximum;
	}

	public string FormatValueString(double value)
	{
		return StringFormatter.FormatValueString(value);
	}

	public string FormatValueStringShort(double value)
	{
		return StringFormatter.FormatValueStringShort(value);
	}

	public Dictionary<string, double> GetInventoryDictionary()
	{
		return new Dictionary<string, double>(inventoryDictionary);
	}

	/// <summary>
	/// The culture is cached until reset is requested. In the editor a failure is rethrown;
	/// elsewhere it is logged and the invariant culture is used instead.
	/// </summary>
	public CultureInfo GetCultureInfo(bool reset = false)
	{
		if (reset || currentCulture == null)
		{
			try
			{
				currentCulture = CultureInfo.CreateSpecificCulture(LocalizationManager.CurrentLanguageCode);
				if (currentCulture.ToString() == "en-US")
				{
					currentCulture.NumberFormat.PercentPositivePattern = 1;
					currentCulture.NumberFormat.PercentNegativePattern = 1;
				}
			}
			catch (Exception ex)
			{
				if (Application.isEditor)
				{
					throw ex;
				}
				TLDebug.Log("ERROR: Setting culture failed: " + ex.Message);
				currentCulture = CultureInfo.InvariantCulture;
			}
		}
		return currentCulture;
	}
}
