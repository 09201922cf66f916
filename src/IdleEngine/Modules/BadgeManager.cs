/*
 * Keeps per-location badge counters and per-category sets of "new" object identifiers, and raises
 * events so UI elements can show and clear markers. Handlers subscribed in Start turn game events
 * from other managers into increments through AddToItemCount and AddNewObject, while screens call
 * the Clear methods when they are viewed. Both collections and a last-checked timestamp round-trip
 * through the save state under the "general" section once AttachSaveListeners has run. The
 * timestamp also gates Update, which polls live events and timed packages about once a minute, and
 * only after a load has set it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using IdleEngine.Models;

namespace IdleEngine.Modules
{
    public class BadgeManager : Singleton<BadgeManager>
    {
        /// <summary>
        /// Each value doubles as an index into _badgeItemCounts and into the saved count list, so
        /// members must stay consecutive from zero; reordering them shifts saved counts onto other
        /// locations.
        /// </summary>
        public enum BadgeLocation
        {
            PlayerTab = 0,
            EditAvatar,
            AttireSkin,
            AttireHead,
            AttireBody,
            AttireFX,
            PrestigeTab,
            TeammateTab,
            PerksTab,
            EventsTab,
            ShopTab,
            ChallengeButton,
            AchievementTab
        }

        /// <summary>
        /// Member names, via ToString, become the keys of newObjects and so of the saved
        /// "new_objects" dictionary, so renaming a member orphans saved entries.
        /// </summary>
        public enum NewObjectCategory
        {
            Attire
        }

        /// <summary>
        /// Thirteen with the current enum; it sizes the counter array and caps how many saved
        /// counts are read back.
        /// </summary>
        private static int BADGE_LOCATION_COUNT = Enum.GetNames( typeof ( BadgeLocation ) ).Length;
        
        private const string SAVE_KEY = "badges";
        private const string LAST_TIME_CHECKED_KEY = "badges_last_time_checked";
        private readonly int[] _badgeItemCounts = new int[BADGE_LOCATION_COUNT];
        
        /// <summary>
        /// Maps a NewObjectCategory name to the identifiers still marked new; ClearNewObject
        /// removes a key once its list empties.
        /// </summary>
        private Dictionary<string, List<string>> newObjects = new Dictionary<string, List<string>>();
        
        /// <summary>
        /// MinValue means no save has been loaded yet, which keeps Update idle; after a load it
        /// holds the time of the last minute poll.
        /// </summary>
        private DateTime _lastTimeChecked = DateTime.MinValue;

        /// <summary>
        /// Listeners receive the location and its new total, not the delta.
        /// </summary>
        public event Action<BadgeLocation, int> OnBadgeChanged;

        /// <summary>
        /// Raised with the same arguments whether an identifier was added, re-added or cleared, so
        /// listeners query IsNewObject for the current state.
        /// </summary>
        public event Action<NewObjectCategory, string> OnNewObjectChanged;

        /// <summary>
        /// Subscribes to the other managers' singletons, so those instances must exist by the time
        /// Start runs.
        /// </summary>
        private void Start()
        {
            Singleton<AttireManager>.instance.OnAttireUnlocked += OnAttireUnlocked;
            Singleton<PerkManager>.instance.OnPerkUnlocked += OnPerkUnlocked;
            Singleton<PerkManager>.instance.OnPerkPointSpawn += OnPerkPointSpawn;
            Singleton<TeammateManager>.instance.OnTeammateAddedFragments += OnTeammateAddedFragments;
            Singleton<AchievementManager>.instance.OnAchievementAttained += OnAchievementAttained;
            Singleton<InventoryManager>.instance.OnInventoryChanged += OnInventoryChanged;
            Singleton<ObjectiveManager>.instance.OnNewObjectiveCreated += OnNewObjectiveCreated;
            Singleton<ObjectiveManager>.instance.OnObjectiveCompleted += OnObjectiveCompleted;
        }

        private void Update()
        {
            // Until LoadFromSaveState sets the timestamp, the event and package checks have no
            // baseline to compare against.
            if ( _lastTimeChecked == DateTime.MinValue )
            {
                return;
            }

            DateTime now = DateTime.UtcNow;
            // Comparing minute and hour fires on the first frame of each new minute, e.g. a check
            // at 10:59:40 runs again at 11:00:00 rather than sixty seconds later; the same hour
            // and minute on a different day does not trigger it.
            if ( now.Minute != _lastTimeChecked.Minute || now.Hour != _lastTimeChecked.Hour )
            {
                CheckEvents();
                CheckPackages();
                Singleton<RechargingCardManager>.instance.UpdatePackCount();
                // Set only after both checks, because each compares against the previous poll
                // time.
                _lastTimeChecked = now;
            }
        }

        public void AttachSaveListeners()
        {
            Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
        }

        public void LoadFromSaveState( ISaveState saveState )
        {
            List<int> badgeItemCounts = saveState.ValueOrDefault<List<int>>( SAVE_KEY, null, "general" );
            if ( null != badgeItemCounts )
            {
                // Saved entries beyond the enum's length are dropped, and locations missing from a
                // shorter saved list keep their current counts.
                for ( int i = 0; i < badgeItemCounts.Count && i < BADGE_LOCATION_COUNT; i++ )
                {
                    _badgeItemCounts[i] = badgeItemCounts[i];
                }
            }
            
            Dictionary<string, object> objectDict = saveState.ValueOrDefault<Dictionary<string, object>>( "new_objects", null, "general" );
            if ( null != objectDict )
            {
                // Each saved category replaces any list already held under that key; categories
                // absent from the save are left as they are.
                List<string> keys = new List<string>( objectDict.Keys );
                for ( int i = 0; i < keys.Count; i++ )
                {
                    string key = keys[ i ];
                    this.newObjects[ key ] = Singleton<ConfigManager>.instance.ConvertFromJSONObject<List<string>>( objectDict[ key ] );
                }
            }

            string lastTimeChecked = saveState.ValueOrDefault<string>( LAST_TIME_CHECKED_KEY, null, "general" );
            // On failure TryParse leaves the field at DateTime.MinValue, so this fallback to the
            // current time is what starts Update after a missing or unreadable value.
            if ( null == lastTimeChecked || !DateTime.TryParse( lastTimeChecked, CultureInfo.InvariantCulture, DateTimeStyles.None, out _lastTimeChecked ) )
            {
                _lastTimeChecked = DateTime.UtcNow;
            }
        }

        public void SaveToSaveState( ISaveState saveState )
        {
            // Copied into a List<int> to match the type LoadFromSaveState reads back.
            List<int> badgeItemCounts = new List<int>( _badgeItemCounts );
            saveState.SetValue( SAVE_KEY, badgeItemCounts, "general" );
            
            // Written even when empty, so objects cleared since the last save do not come back
            // from the value the save state already holds.
            saveState.SetValue( "new_objects", this.newObjects, "general" );
            
            // Written with the invariant culture so the invariant TryParse in LoadFromSaveState
            // reads it in any locale.
            saveState.SetValue( LAST_TIME_CHECKED_KEY, _lastTimeChecked.ToString( CultureInfo.InvariantCulture ), "general" );
        }
        
        public void AddNewObject( NewObjectCategory cat, string identifier )
        {
            List<string> objects;
            string key = cat.ToString();
            if ( !this.newObjects.TryGetValue( key, out objects ) )
            {
                this.newObjects[ key ] = objects = new List<string>();
            }

            // Duplicates are not added again, but the event below still fires.
            if ( !objects.Contains( identifier ) )
            {
                objects.Add( identifier );
            }

            if ( null != OnNewObjectChanged )
            {
                OnNewObjectChanged( cat, identifier );
            }
        }

        public void ClearNewObject( NewObjectCategory cat, string identifier )
        {
            List<string> objects;
            string key = cat.ToString();
            if ( this.newObjects.TryGetValue( key, out objects ) )
            {
                if ( objects.Remove( identifier ) )
                {
                    // Dropping the emptied key keeps saved data from accumulating empty
                    // categories.
                    if ( objects.Count == 0 )
                    {
                        this.newObjects.Remove( key );
                    }
                    
                    // Fires only when an identifier was actually removed.
                    if ( null != OnNewObjectChanged )
                    {
                        OnNewObjectChanged( cat, identifier );
                    }
                }
            }
        }

        public bool IsNewObject( NewObjectCategory cat, string identifier )
        {
            List<string> objects;
            string key = cat.ToString();
            return this.newObjects.TryGetValue( key, out objects ) && objects.Contains( identifier );
        }

        /// <summary>
        /// itemCount may be negative, as when free packs leave the inventory; the total is not
        /// clamped and can go below zero.
        /// </summary>
        public void AddToItemCount( BadgeLocation location, int itemCount )
        {
            _badgeItemCounts[ (int)location ] += itemCount;
            if ( null != OnBadgeChanged )
            {
                OnBadgeChanged( location, _badgeItemCounts[ (int)location ] );
            }
        }

        /// <summary>
        /// Zeroes only this location; parent locations such as PlayerTab, incremented alongside it,
        /// keep their own counts.
        /// </summary>
        public void ClearItemCount( BadgeLocation location )
        {
            _badgeItemCounts[ (int)location ] = 0;
            if ( null != OnBadgeChanged )
            {
                OnBadgeChanged( location, _badgeItemCounts[ (int)location ] );
            }
        }

        public int GetItemCount( BadgeLocation location )
        {
            return _badgeItemCounts[ (int)location ];
        }

        /// <summary>
        /// Every unlock bumps PlayerTab and EditAvatar; an unknown category only skips the
        /// per-category badge and logs an error.
        /// </summary>
        public void OnAttireUnlocked( Attire attire )
        {
            AddNewObject( NewObjectCategory.Attire, attire.identifier );
            AddToItemCount( BadgeLocation.PlayerTab, 1 );
            AddToItemCount( BadgeLocation.EditAvatar, 1 );

            switch ( attire.category )
            {
                case Attire.Category.Skin:
                    AddToItemCount( BadgeLocation.AttireSkin, 1 );
                    break;
                case Attire.Category.Head:
                    AddToItemCount( BadgeLocation.AttireHead, 1 );
                    break;
                case Attire.Category.Body:
                    AddToItemCount( BadgeLocation.AttireBody, 1 );
                    break;
                case Attire.Category.FX:
                    AddToItemCount( BadgeLocation.AttireFX, 1 );
                    break;
                 default:
                     UnityEngine.Debug.LogErrorFormat( "Unknown attire category {0} on attire {1}", attire.category, attire.identifier );
                     break;
            }
        }

        public void OnPerkUnlocked( Perk perk )
        {
            OnPerkUpdated( perk );
        }

        /// <summary>
        /// The amount is ignored; each spawn while points are at capacity adds another shop badge.
        /// </summary>
        public void OnPerkPointSpawn( int amount )
        {
            if ( Singleton<PerkManager>.instance.IsPerkPointsFull() )
            {
                AddToItemCount( BadgeLocation.ShopTab, 1 );
            }
        }

        private void OnPerkUpdated( Perk perk )
        {
            // Perks in the Teammate category raise no badge here.
            if ( perk.Category != Perk.PerkCategory.Teammate )
            {
                AddToItemCount( BadgeLocation.PlayerTab, 1 );
                AddToItemCount( BadgeLocation.PerksTab, 1 );
            }
        }

        public void OnTeammateAddedFragments( IAlliedCombatant combatant, int fragments )
        {
            // The explicit cast throws if the combatant is not a Teammate.
            Teammate teammate = (Teammate)combatant;
            // Checked after each fragment gain, so every gain while the threshold is met adds
            // another badge.
            if ( teammate.Fragments >= teammate.FragmentsForNextGrade() )
            {
                AddToItemCount( BadgeLocation.TeammateTab, 1 );
            }
        }
        public void OnAchievementAttained( Achievement achievement )
        {
            AddToItemCount( BadgeLocation.ChallengeButton, 1 );
            AddToItemCount( BadgeLocation.AchievementTab, 1 );
        }

        public void OnInventoryChanged( string id, double delta )
        {
            if ( "item-free_pack" == id )
            {
                // The cast truncates toward zero, e.g. a delta of 2.0 adds 2 and -1.0 removes 1.
                AddToItemCount( BadgeLocation.ShopTab, (int)delta );
            }

            // Exact equality with one lifetime prestige limits this to the first prestige; a
            // second brings the total to 2 and adds nothing.
            if ( "prestige" == id && Singleton<InventoryManager>.instance.LifetimeInventoryOfItem( "prestige" ) == 1d )
            {
                AddToItemCount( BadgeLocation.PlayerTab, 1 );
                AddToItemCount( BadgeLocation.PrestigeTab, 1 );
            }
        }

        private void CheckEvents()
        {
            LiveEvent liveEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
            // Flags an active event whose start lies after the previous poll; because the
            // timestamp is saved, this includes events that began while the game was not running.
            if ( null != liveEvent && _lastTimeChecked < liveEvent.start )
            {
                AddToItemCount( BadgeLocation.EventsTab, 1 );
            }
        }

        private void CheckPackages()
        {
            // The same query at two instants; a difference means packages appeared, expired or
            // were swapped since the previous poll.
            List<Package> oldList = Singleton<InventoryManager>.instance.GetTimedPackages( _lastTimeChecked, null, false );
            List<Package> currentList = Singleton<InventoryManager>.instance.GetTimedPackages( DateTime.UtcNow, null, false );

            // With equal counts the loop looks for any earlier package now missing; at most one
            // badge is added however many differ.
            if ( oldList.Count == currentList.Count )
            {
                for ( int i = 0; i < currentList.Count; i++ )
                {
                    if ( !currentList.Contains( oldList[i] ) )
                    {
                        AddToItemCount( BadgeLocation.ShopTab, 1 );
                        break;
                    }
                }
            }
            else
            {
                AddToItemCount( BadgeLocation.ShopTab, 1 );
            }
        }
        
        /// <summary>
        /// Creation and completion both bump the challenge badge, so one objective can add two.
        /// </summary>
        public void OnNewObjectiveCreated( Objective objective )
        {
            AddToItemCount( BadgeLocation.ChallengeButton, 1 );
        }

        public void OnObjectiveCompleted( Objective objective )
        {
            AddToItemCount( BadgeLocation.ChallengeButton, 1 );
        }
    }
}
