/*
 * Loads the attire rows from the "attire" data file and keeps one worn item per category in a
 * four-slot array indexed by the category's number. Wearing an item runs a copy of its boost
 * through BoostManager, and taking it off calls CancelBoost with the item's boost. A save load
 * first cancels and empties every slot and fills them from the saved identifiers; LoadFinished
 * then starts their boosts and marks the attire already unlocked as known. After
 * AttachSaveListeners, each record or inventory change calls CheckUnlocks, which raises
 * OnAttireUnlocked once for each newly unlocked item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Models;

namespace IdleEngine.Modules
{
    /// <summary>
    /// The wardrobe: every attire from the "attire" data file, which are unlocked, and the one
    /// worn in each category, whose boost runs while worn.
    /// </summary>
    public class AttireManager : Singleton<AttireManager>, ICSVLoadingManager
    {
        /// <summary>
        /// Slots are indexed by the category's numeric value; any category numbered 4 or above is
        /// ignored by the loading, wearing and removing methods.
        /// </summary>
        public const int ATTIRE_CATEGORY_COUNT = 4;
        public static readonly string[] ATTIRE_CATEGORY_NAMES = { "Skin", "Head", "Body", "FX" };

        private const string kSelectedAttire = "selected_attire";

        public event Action<Attire, Attire.Category> OnAttireChanged;
        public event Action<Attire> OnAttireUnlocked;

        private List<Attire> attires = new List<Attire>();
        private Dictionary<string, Attire> attiresById = new Dictionary<string, Attire>();
        private Attire[] selected = new Attire[ATTIRE_CATEGORY_COUNT];
        /// <summary>
        /// Identifiers of attire already counted as unlocked, so each unlock is announced once.
        /// </summary>
        private HashSet<string> knownUnlocked = new HashSet<string>();

        public IEnumerator LoadData()
        {
            attires = new List<Attire>();
            attiresById = new Dictionary<string, Attire>();
            yield return CSVLoader.ReadCSVFromFileRoutine("attire", lineDict =>
            {
                // The category and unlock method names are matched ignoring case; an unknown name
                // throws and stops the load.
                Attire attire = new Attire((Attire.Category)Enum.Parse(typeof(Attire.Category), lineDict["category"], true));
                attire.identifier = lineDict["identifier"];
                attire.spriteName = lineDict["sprite"];
                // An empty attachment cell is stored as null rather than an empty string.
                attire.attachment = string.IsNullOrEmpty(lineDict["attachment"]) ? null : lineDict["attachment"];
                attire.unlockMethod = (Attire.UnlockMethod)Enum.Parse(typeof(Attire.UnlockMethod), lineDict["unlock_method"], true);
                attire.recordId = lineDict["record_id"];
                // An empty record_amount cell reads as 0.
                attire.recordAmount = string.IsNullOrEmpty(lineDict["record_amount"]) ? 0d : double.Parse(lineDict["record_amount"], CultureInfo.InvariantCulture);
                // Only rows with a boost.constant value get a boost; the rest have none.
                if (!string.IsNullOrEmpty(lineDict["boost.constant"]))
                {
                    attire.boost = Boost.FromCSVDict(lineDict, "boost.");
                    attire.boost.Category = "attire";
                    attire.boost.Identifier = attire.identifier;
                    // Worn attire keeps its boost through a prestige.
                    attire.boost.ClearOnPrestige = false;
                }
                attires.Add(attire);
                // With a repeated identifier both rows stay in the list, but lookups by identifier
                // find the later row.
                attiresById[attire.identifier] = attire;
            });
        }

        public void AttachSaveListeners()
        {
            Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            Singleton<SaveManager>.instance.OnSaveStateLoadFinished += LoadFinished;
            Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
            // These handlers are lambdas, so they are never unhooked; every record or inventory
            // change scans all attire.
            Singleton<AchievementManager>.instance.OnRecordChanged += (id, value) => CheckUnlocks();
            Singleton<InventoryManager>.instance.OnInventoryChanged += (id, delta) => CheckUnlocks();
        }

        public void LoadFromSaveState(ISaveState saveState)
        {
            for (int i = 0; i < ATTIRE_CATEGORY_COUNT; i++)
            {
                // Boosts of what was worn before the load are cancelled first, so loading another
                // save does not leave them running.
                if (selected[i] != null && selected[i].boost != null)
                {
                    Singleton<BoostManager>.instance.CancelBoost(selected[i].boost);
                }
                selected[i] = null;
            }

            List<object> saved = saveState.ValueOrDefault<List<object>>(kSelectedAttire, null, "general");
            if (saved != null)
            {
                for (int i = 0; i < saved.Count; i++)
                {
                    Attire attire = GetAttireByIdentifier(saved[i] as string);
                    // Unknown identifiers are skipped; when two saved items share a category, the
                    // later one is worn.
                    if (attire != null && (int)attire.category < ATTIRE_CATEGORY_COUNT)
                    {
                        selected[(int)attire.category] = attire;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the worn attire's boosts once records and inventory are loaded, and takes the
        /// current unlocks as known so only later unlocks are announced.
        /// </summary>
        public void LoadFinished(ISaveState saveState)
        {
            // Attire already unlocked at load is taken as known without being announced.
            knownUnlocked.Clear();
            for (int i = 0; i < attires.Count; i++)
            {
                if (attires[i].unlocked)
                {
                    knownUnlocked.Add(attires[i].identifier);
                }
            }

            for (int i = 0; i < ATTIRE_CATEGORY_COUNT; i++)
            {
                if (selected[i] != null && selected[i].boost != null)
                {
                    // A copy is run, as in SetAttire; LoadFromSaveState only fills the slots, so
                    // worn boosts start here.
                    Singleton<BoostManager>.instance.RunBoost(new Boost(selected[i].boost));
                }
            }
        }

        public void SaveToSaveState(ISaveState saveState)
        {
            // Empty slots are left out, and the ids are written in category order.
            List<string> ids = new List<string>();
            for (int i = 0; i < ATTIRE_CATEGORY_COUNT; i++)
            {
                if (selected[i] != null)
                {
                    ids.Add(selected[i].identifier);
                }
            }
            saveState.SetValue(kSelectedAttire, ids, "general");
        }

        public IList<Attire> GetAllAttire(Attire.Category category)
        {
            // A new list each call.
            return attires.FindAll(a => a.category == category);
        }

        public Attire GetAttireByIdentifier(string identifier)
        {
            Attire attire = null;
            if (identifier != null)
            {
                attiresById.TryGetValue(identifier, out attire);
            }
            return attire;
        }

        /// <summary>
        /// The attire worn in the category; with none worn, a bare attire with no identifier.
        /// </summary>
        public Attire GetSelectedAttire(Attire.Category category)
        {
            int index = (int)category;
            if (index < ATTIRE_CATEGORY_COUNT && selected[index] != null)
            {
                return selected[index];
            }
            // The bare attire is not stored: each call returns a new object with no identifier.
            return new Attire(category);
        }

        public void SetAttire(Attire attire)
        {
            int index = (int)attire.category;
            // Locked attire or an out-of-range category is ignored silently, with no event.
            if (!attire.unlocked || index >= ATTIRE_CATEGORY_COUNT)
            {
                return;
            }

            // The previous item's boost is cancelled before the new item is stored; wearing the
            // same item again cancels and reruns its boost.
            TakeOff(index);
            selected[index] = attire;
            if (attire.boost != null)
            {
                // The running boost is a separate copy of the item's boost.
                Singleton<BoostManager>.instance.RunBoost(new Boost(attire.boost));
            }
            if (OnAttireChanged != null)
            {
                OnAttireChanged(attire, attire.category);
            }
        }

        public void RemoveAttire(Attire.Category category)
        {
            int index = (int)category;
            if (index >= ATTIRE_CATEGORY_COUNT)
            {
                return;
            }

            // OnAttireChanged fires with null even when the slot was already empty.
            TakeOff(index);
            if (OnAttireChanged != null)
            {
                OnAttireChanged(null, category);
            }
        }

        private void TakeOff(int index)
        {
            if (selected[index] != null && selected[index].boost != null)
            {
                Singleton<BoostManager>.instance.CancelBoost(selected[index].boost);
            }
            selected[index] = null;
        }

        private void CheckUnlocks()
        {
            // Until a save is loaded, records and inventory are not the player's yet.
            if (!Singleton<SaveManager>.instance.LoadingFinished)
            {
                // LoadingFinished is checked, so changes made while a save loads announce nothing;
                // LoadFinished takes those unlocks as known.
                return;
            }

            for (int i = 0; i < attires.Count; i++)
            {
                Attire attire = attires[i];
                // Each item is announced only the first time it is seen unlocked and not yet
                // known.
                if (!knownUnlocked.Contains(attire.identifier) && attire.unlocked)
                {
                    knownUnlocked.Add(attire.identifier);
                    if (OnAttireUnlocked != null)
                    {
                        OnAttireUnlocked(attire);
                    }
                }
            }
        }
    }
}
