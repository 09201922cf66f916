/*
 * Loads tunable constants from the "constants" CSV at Awake and keeps boosts attached to them,
 * applying instant boosts to the inventory and holding timed ones on their constant. Lookups go by
 * identifier through constantsByName, while constants holds a list of the same objects that Update
 * walks about once per second of unpaused combat to age finite boosts. RunBoost merges a boost
 * into a running one with the same category, identifier and constant, and CancelBoost removes one
 * by reference or by that key. It also renders boosts as localized descriptions and as a debug
 * table.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using System.Text;
using System.Globalization;
using IdleEngine.Helpers;
using IdleEngine.Models;
using Constant = IdleEngine.Models.Constant;
using UnityEngine;

namespace IdleEngine.Modules
{
    public class BoostManager : Singleton<BoostManager>
    {
        private const float TickInterval = 1f;

        /// <summary>
        /// Main lookup by identifier; a later CSV row with a repeated identifier replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<string, Constant> constantsByName = new Dictionary<string,Constant>();
        
        /// <summary>
        /// List copy of constantsByName.Values for indexed loops; it must be rebuilt whenever a
        /// constant is added to the dictionary, as RunBoost does.
        /// </summary>
        private List<Constant> constants;
        
        /// <summary>
        /// Seconds of unpaused frame time accumulated toward the next tick.
        /// </summary>
        private float elapsed;

        /// <summary>
        /// Created empty in Awake; nothing in this class fills or reads it.
        /// </summary>
        public Dictionary<string, Func<double>> InstantBoostMultiplierProviders { get; protected set; }

        protected override void Awake()
        {
            base.Awake();
            InstantBoostMultiplierProviders = new Dictionary<string, Func<double>>();
            LoadConstants();
        }

        private void LoadConstants()
        {
            CSVLoader.ReadCSVFromFile("constants", lineDict =>
            {
            // Parsing uses the invariant culture, and default_value must be present. An empty
            // min, max, sprite or sub-sprite column leaves the Constant's own default for that
            // field.
            Constant c = new Constant( lineDict[ "identifier" ], lineDict[ "description" ], double.Parse( lineDict[ "default_value" ], CultureInfo.InvariantCulture ), lineDict["display_description"]);

                if ( !string.IsNullOrEmpty( lineDict[ "min_value" ] ) )
                {
                    c.MinValue = double.Parse( lineDict[ "min_value" ], CultureInfo.InvariantCulture );
                }

                if ( !string.IsNullOrEmpty( lineDict[ "max_value" ] ) )
                {
                    c.MaxValue = double.Parse( lineDict[ "max_value" ], CultureInfo.InvariantCulture );
                }

                if ( !string.IsNullOrEmpty( lineDict[ "sprite" ] ) )
                {
                    c.Sprite = lineDict[ "sprite" ];
                }
                
                if ( !string.IsNullOrEmpty( lineDict[ "sub_sprite" ] ) )
                {
                    c.SubSprite = lineDict[ "sub_sprite" ];
                }
                
                constantsByName[ c.Identifier ] = c;

            } );

            // Built once, after every row has been read.
            constants = new List<Constant>( constantsByName.Values );
        }

        public double GetConstantValue( string constantId, double backup = 0, string category = null, string identifier = null, bool applyFinite = true )
        {
            Constant constant = GetConstant( constantId );
            // Unknown ids yield backup, e.g. GetConstantValue("x", 1) returns 1 when no constant
            // "x" exists.
            return null != constant ? constant.GetCurrentValue( category, identifier, applyFinite ) : backup;
        }

        public Constant GetConstant( string constant )
        {
            Constant output;
            constantsByName.TryGetValue(constant, out output);
            return output;
        }

        public Boost GetRunningBoost( string category, string identifier, string constantId )
        {
            // Boosts lacking a category or identifier can never be found here, so RunBoost adds
            // each of them as a separate entry.
            if ( null == identifier || null == category )
            {
                return null;
            }

            Constant constant = GetConstant( constantId );
            if ( null == constant )
            {
                return null;
            }

            for ( int i = 0; i < constant.Boosts.Count; i++ )
            {
                Boost boost = constant.Boosts[ i ];
                if ( boost.Identifier == identifier && boost.Category == category )
                {
                    return boost;
                }
            }

            return null;
        }

        public void RunBoost( Boost boost )
        {
            // A zero duration marks an instant boost: the constant id is used as an inventory item
            // changed by the effective amount, and the boost itself is not stored.
            if ( boost.Duration == 0d )
            {
                double amount = boost.EffectiveAmount();
                Singleton<InventoryManager>.instance.ChangeInventory( boost.Constant, amount, true );
            }
            else
            {
                Boost existing = GetRunningBoost( boost.Category, boost.Identifier, boost.Constant );
                if ( null != existing )
                {
                    // Reapplying a keyed boost updates the stored one instead of stacking a second
                    // entry.
                    existing.UpdateAmount( boost.EffectiveAmount() );
                }
                else
                {
                    Constant constant = GetConstant( boost.Constant );
                    if ( null == constant )
                    {
                        // An unknown constant gets a zero-default one to hold the boost, and the
                        // list is rebuilt so ticking and ClearBoosts include it.
                        constant = new Constant(boost.Constant, null, 0d, null);
                        constantsByName[constant.Identifier] = constant;
                        constants = new List<Constant>( constantsByName.Values );
                    }
                    constant.Boosts.Add( boost );
                }
            }
        }

        public void CancelBoost( Boost boost )
        {
            Constant constant = GetConstant( boost.Constant );
            if ( null == constant )
            {
                return;
            }

            Boost toRemove = null;
            for ( int i = 0; i < constant.Boosts.Count; i++ )
            {
                Boost currentBoost = constant.Boosts[i];
                // Matches by reference, or by equal non-null identifier and category on the passed
                // boost; the loop keeps the last match, so one entry is removed per call.
                if ( currentBoost == boost || boost.Identifier != null && currentBoost.Identifier == boost.Identifier && boost.Category != null && currentBoost.Category == boost.Category )
                {
                    toRemove = currentBoost;
                }
            }

            if ( null != toRemove )
            {
                constant.Boosts.Remove( toRemove );
            }
        }

        private void Update()
        {
            if ( !Singleton<CombatManager>.instance.CombatPaused )
            {
                // Example: frames of 0.3 s accumulate 0.3, 0.6, 0.9, 1.2; on the fifth frame 1.2
                // reaches the interval, ticks 1.2 s, and elapsed restarts at that frame's delta so
                // it carries into the next tick. Paused frames add nothing.
                if ( elapsed >= TickInterval )
                {
                    UpdateFiniteBoosts( elapsed );
                    elapsed = Time.deltaTime;
                }
                else
                {
                    elapsed += Time.deltaTime;
                }
            }
        }

        public void UpdateFiniteBoosts( float elapsed )
        {
            // Passes the same span to every constant, each of which ages its own finite boosts.
            for ( int i = 0; i < this.constants.Count; i++ )
            {
                Constant constant = this.constants[ i ];
                constant.UpdateFiniteBoosts( elapsed );
            }

            elapsed = 0;
        }

        /// <summary>
        /// The flag is forwarded to each constant, which decides which of its boosts count as
        /// persistent.
        /// </summary>
        public void ClearBoosts( bool includePersistentBoosts )
        {
            for ( int i = 0; i < constants.Count; i++ )
            {
                Constant constant = constants[ i ];
                constant.ClearBoosts( includePersistentBoosts );
            }
        }

        public string DebugDescription()
        {
            // Tab-separated fixed-width columns; the negative widths left-align each value.
            string format = "{0,-25}\t{1,-30}\t{2,-30}\t{3,-5}\t{4,-5}\t{5,-10}\t{6,-10}\t{7,-10}";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine( string.Format( format, "Category", "Identifier", "Constant", "Amt", "Elapsed", "Total", "S.Cat", "S.Id" ) );

            for ( int i = 0; i < this.constants.Count; i++ )
            {
                Constant constant = this.constants[ i ];
                for ( int j = 0; j < constant.Boosts.Count; j++ )
                {
                    Boost boost = constant.Boosts[ j ];
                    sb.AppendLine( string.Format( format,
                        boost.Category,
                        boost.Identifier,
                        boost.Constant,
                        boost.Amount,
                        boost.Duration > 0 ? boost.TimeElapsed.ToString() : string.Empty,
                        boost.Duration > 0 ? boost.Duration.ToString() : string.Empty,
                        boost.ScopeCategory,
                        boost.ScopeIdentifier ) );
                }
            }
            return sb.ToString();
        }

        public string GetBoostDescription( Boost boost, string trans = null )
        {
            // Without a caller template, the constant's DisplayDescription picks a template under
            // DescriptionTemplates, falling back to Unscoped when the constant is unknown or has
            // none.
            if ( string.IsNullOrEmpty( trans ) )
            {
                string descriptionTemplateId = "Config/Perks/DescriptionTemplates/Unscoped";

                Constant constant = Singleton<BoostManager>.instance.GetConstant(boost.Constant);
                if (constant != null)
                {
                    if (!string.IsNullOrEmpty(constant.DisplayDescription))
                    {
                        descriptionTemplateId = "Config/Perks/DescriptionTemplates/" + constant.DisplayDescription;
                    }
                }

                trans = LocalizationManager.GetTermTranslation( descriptionTemplateId );
            }

            // Signed whole percent, e.g. 0.25 becomes +25% and -0.1 becomes -10%, using the
            // culture from StringFormatter.
            trans = trans.Replace( "{[AMOUNT]}", boost.Amount.ToString( "+#%;-#%", StringFormatter.GetCultureInfo(false ) ) );
            trans = trans.Replace( "{[CONSTANT]}", LocalizationManager.GetTermTranslation(  "Config/Constants/Name/" + boost.Constant ) );
            
            // Scope wording prefers a specific identifier, then a combatant category, then All; a
            // known teammate or combatant type supplies its own name term, otherwise a ScopeId or
            // ScopeCat term is built from the raw value.
            if ( !string.IsNullOrEmpty( boost.ScopeIdentifier ) )
            {
                Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier( boost.ScopeIdentifier );
                if ( null != teammate )
                {
                    trans = trans.Replace( "{[SCOPE]}", LocalizationManager.GetTermTranslation( teammate.GetNameTerm() ) );
                }
                else
                {
                    trans = trans.Replace( "{[SCOPE]}", LocalizationManager.GetTermTranslation( "Config/Perks/ScopeId/" + boost.ScopeIdentifier ) );
                }
            }
            else if ( !string.IsNullOrEmpty( boost.ScopeCategory ) )
            {
                CombatantType category = Singleton<ConfigManager>.instance.GetCombatentTypeById(boost.ScopeCategory);
                if ( null != category )
                {
                    trans = trans.Replace("{[SCOPE]}", LocalizationManager.GetTermTranslation(category.GetNameTerm()) );
                }
                else
                {
                    trans = trans.Replace( "{[SCOPE]}", LocalizationManager.GetTermTranslation( "Config/Perks/ScopeCat/" + boost.ScopeCategory ) );
                }
            }
            else
            {
                trans = trans.Replace( "{[SCOPE]}", LocalizationManager.GetTermTranslation( "Config/Perks/Scope/All" ) );
            }

            return trans;
        }
    }
}
