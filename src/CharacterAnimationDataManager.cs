/*
 * Loads per-character-type animation settings from the "animations" config file and answers
 * lookups for animation names, Spine effect names, particle effects and slot reset exceptions.
 * LoadData parses one AnimationData per CharacterAnimationDataType, and each AnimationData creates
 * object pools for the particle effects it names. The public getters then pick the entry that
 * matches the caller's type. The player entry is rebuilt whenever the FX attire changes, and every
 * entry is reloaded when graphics quality changes. Both paths then destroy pools that no remaining
 * entry names and unload unused assets.
 */
using UnityEngine;
using IdleEngine.Modules;
using IdleEngine.Models;
using System.Collections.Generic;
using System;
using System.Globalization;
using PlayFab.Json;
using System.Linq;

public class CharacterAnimationDataManager : Singleton<CharacterAnimationDataManager> {

    /// <summary>
    /// Parsed view of one character type's JSON section. Every dictionary except animationNames
    /// stays null when its section is absent, and attackEffects and holdEffects also stay null when
    /// graphics quality is below the particle threshold, so readers test for null before use.
    /// </summary>
    class AnimationData {
        const string ANIMATION_NAMES_KEY = "animations";
        const string SPINE_EFFECTS_KEY = "spine_effects";
        const string ATTACK_EFFECTS_KEY = "attack_effects";
        const string HOLD_EFFECTS_KEY = "hold_effects";
        const string SLOT_RESET_EXCEPTIONS_KEY = "slot_reset_exceptions";

        public readonly Dictionary<CharacterAnimationState, string[]> animationNames;
        public readonly Dictionary<string, string[]> spineEffects;
        public readonly Dictionary<string, string> attackEffects;
        public readonly Dictionary<string, string> holdEffects;
        public readonly string[] slotResetExceptions;

        /// <summary>
        /// Quality level at or above which particle effect entries are read and pooled; below it,
        /// attack and hold effects are skipped entirely.
        /// </summary>
        const int MIN_GRAPHICS_LEVEL_FOR_PARTICLES = 1;

        /// <summary>
        /// attackEffectsId, when given, is substituted into spine and attack effect names through
        /// string.Format, while hold effect names are used as written. Building an instance also
        /// creates a pool of four for each attack and hold effect that is not already pooled.
        /// </summary>
        public AnimationData(PlayFab.Json.JsonObject json, string attackEffectsId = null) {
            // If we don't have enough graphics power, don't add any particle data.
            bool spawnParticles = Singleton<GraphicsSettingsManager>.instance.GetQualityLevel() >= MIN_GRAPHICS_LEVEL_FOR_PARTICLES;

            JsonObject animNamesJson = (JsonObject)json[ANIMATION_NAMES_KEY];
            
            animationNames = new Dictionary<CharacterAnimationState, string[]>();
            
            foreach (var pair in animNamesJson) {
                // Keys are parsed case-insensitively, so "idle" and "Idle" map to the same state;
                // two such keys in one section make Add below throw, and a key that names no state
                // makes Enum.Parse throw.
                CharacterAnimationState state = (CharacterAnimationState)System.Enum.Parse(typeof(CharacterAnimationState), pair.Key, true);
                JsonArray animationsList = (JsonArray)pair.Value;

                string[] stateAnimationNames = new string[animationsList.Count];
                
                for (int i = 0; i < stateAnimationNames.Length; i++) {
                    string animation = (string)animationsList[i];
                    stateAnimationNames[i] = animation;
                }
                
                animationNames.Add(state, stateAnimationNames);
            }
            
            object effectsObj = null;
            json.TryGetValue(SPINE_EFFECTS_KEY, out effectsObj);
            JsonObject spineEffectsJson = effectsObj as JsonObject;
            
            if (spineEffectsJson != null) {
                spineEffects = new Dictionary<string, string[]>();
                
                foreach (var pair in spineEffectsJson) {
                    // Populate this array.
                    JsonArray effectsList = (JsonArray)pair.Value;
                    string[] effectNames = new string[effectsList.Count];
                    
                    for (int i = 0; i< effectNames.Length; i++) {
                        string effectName = (string)effectsList[i];
                        effectNames[i] = effectName;
                        
                        // Example: a name written as "hit_{0}" with attackEffectsId "fire" becomes
                        // "hit_fire". Without an id the raw name is kept, placeholder included.
                        if (attackEffectsId != null) {
                            effectNames[i] = string.Format(effectNames[i], attackEffectsId);
                        }
                    }
                    
                    spineEffects.Add(pair.Key, effectNames);
                }
            }
            
            object attackEffectsObj = null;
            json.TryGetValue(ATTACK_EFFECTS_KEY, out attackEffectsObj);
            JsonObject attackEffectsJson = attackEffectsObj as JsonObject;
            
            // Attack effect names go through the same substitution and also serve as pool names,
            // so each FX attachment gets its own set of pools.
            if (spawnParticles && attackEffectsJson != null) {
                attackEffects = new Dictionary<string, string>();
                
                foreach (var pair in attackEffectsJson) {
                    string poolObjName = (string)pair.Value;
                    if (attackEffectsId != null) {
                        poolObjName = string.Format(poolObjName, attackEffectsId);
                    }
                    
                    attackEffects.Add(pair.Key, poolObjName);
                    
                    // Several animations may share one effect; the existence check keeps a single
                    // pool per name.
                    if (!Singleton<ObjectPool>.instance.PoolExists(poolObjName)) {
                        Singleton<ObjectPool>.instance.CreatePool(poolObjName, null, 4);
                    }
                }
            }
            
            object holdEffectsObj = null;
            json.TryGetValue(HOLD_EFFECTS_KEY, out holdEffectsObj);
            JsonObject holdEffectsJson = holdEffectsObj as JsonObject;
            
            if (spawnParticles && holdEffectsJson != null) {
                holdEffects = new Dictionary<string, string>();
                
                foreach (var pair in holdEffectsJson) {
                    // Hold effects are not formatted, so their pools are shared across attire
                    // choices.
                    string poolObjName = (string)pair.Value;
                    
                    holdEffects.Add(pair.Key, poolObjName);
                    
                    if (!Singleton<ObjectPool>.instance.PoolExists(poolObjName)) {
                        Singleton<ObjectPool>.instance.CreatePool(poolObjName, null, 4);
                    }
                }
            }
            
            object slotResetObj = null;
            json.TryGetValue(SLOT_RESET_EXCEPTIONS_KEY, out slotResetObj);
            JsonArray slotResetJson = slotResetObj as JsonArray;
            
            // Left null when the section is missing; GetSlotResetExceptions passes that null
            // straight on.
            if (slotResetJson != null) {
                slotResetExceptions = new string[slotResetJson.Count];
                
                for (int i = 0; i < slotResetJson.Count; i++) {
                    slotResetExceptions[i] = (string)slotResetJson[i];
                }
            }
        }
    }

    /// <summary>
    /// Indexed by (int)CharacterAnimationDataType, with one slot per enum value.
    /// </summary>
    private AnimationData[] _animationData;

    /// <summary>
    /// Raw player section kept so the player entry can be rebuilt with a different FX attachment
    /// without reparsing the whole file.
    /// </summary>
    private JsonObject _playerJson;

    protected override void Awake() {
        base.Awake();
        LoadData();
    }

    void Start() {
        // Event hooks are attached in Start, which Unity runs after the Awake phase, so the attire
        // and graphics managers exist by then.
        Singleton<AttireManager>.instance.OnAttireChanged += OnAttireChanged;
        Singleton<GraphicsSettingsManager>.instance.OnQualityChanged += OnGraphicsQualityChanged;
    }

    private void LoadData() {
        string animationJsonStr = Singleton<BackendManager>.instance.GetLatestVersionOfConfigFile("animations", false);
        JsonObject rootJson = (JsonObject)PlayFabSimpleJson.DeserializeObject(animationJsonStr);
        
        // Each enum name, lower-cased with the invariant culture, is the key of its section in the
        // root object, so a Player value reads the "player" section. Slot i is filled from name i,
        // so the enum's values must run 0, 1, 2 and so on in declaration order for the index casts
        // elsewhere to line up.
        string[] jsonNames = Enum.GetNames(typeof(CharacterAnimationDataType));
        _animationData = new AnimationData[jsonNames.Length];
        
        for (int i = 0; i < jsonNames.Length; i++) {
            JsonObject json = (JsonObject) rootJson[jsonNames[i].ToLower(CultureInfo.InvariantCulture)];
            
            // The player entry is built through CreatePlayerAnimationData so it picks up the
            // selected FX attachment; all other types are parsed without one.
            if (i == (int)CharacterAnimationDataType.Player) {
                _playerJson = json;
                CreatePlayerAnimationData();
            } else {
                _animationData[i] = new AnimationData(json);
            }
        }
    }

    /// <summary>
    /// Only FX attire changes affect animation data. The previous player entry is captured before
    /// it is replaced so its pools can be checked against the new set, and UnloadUnusedAssets then
    /// frees resources that only the destroyed pools held.
    /// </summary>
    public void OnAttireChanged(Attire attire, Attire.Category category) {
        if (category == Attire.Category.FX) {
            AnimationData origData = _animationData[(int)CharacterAnimationDataType.Player];
            
            CreatePlayerAnimationData();
            DeleteUnusedPools(origData);
            
            Resources.UnloadUnusedAssets();
        }
    }
    
    private void CreatePlayerAnimationData() {
        // The selected FX attire's attachment is the id substituted into the player's effect
        // names.
        string attachment = Singleton<AttireManager>.instance.GetSelectedAttire(Attire.Category.FX).attachment;
        _animationData[(int)CharacterAnimationDataType.Player] = new AnimationData(_playerJson, attachment);
    }

    /// <summary>
    /// Shared scratch list, cleared at the start of each call, so repeated cleanups reuse one
    /// allocation.
    /// </summary>
    private static readonly List<string> deletedPoolNames = new List<string>();

    /// <summary>
    /// Finds the pools named by deletedData that no entry in the current _animationData still
    /// names, then destroys those that exist. Example: old attack effects {A, B} and old hold
    /// effects {B, C} give candidates A, B and C; if the new data still uses B, only A and C are
    /// destroyed. deletedData must already be out of _animationData, or its own names keep every
    /// pool alive.
    /// </summary>
    private void DeleteUnusedPools(AnimationData deletedData) {
        deletedPoolNames.Clear();
        
        if (deletedData.attackEffects != null) {
            deletedPoolNames.AddRange(deletedData.attackEffects.Values.Distinct());
        }
        if (deletedData.holdEffects != null) {
            // Except drops hold names already gathered from attack effects, keeping each candidate
            // once so a single Remove below clears it.
            deletedPoolNames.AddRange(deletedData.holdEffects.Values.Distinct().Except(deletedPoolNames).ToList());
        }

        for (int a = 0; a < _animationData.Length; a++) {
            AnimationData data = _animationData[a];
            if (data.attackEffects != null) {
                foreach (string effectsName in data.attackEffects.Values) {
                    deletedPoolNames.Remove(effectsName);
                }
            }
            if (data.holdEffects != null) {
                foreach (string effectsName in data.holdEffects.Values) {
                    deletedPoolNames.Remove(effectsName);
                }
            }
        }
        
        for (int i = 0; i < deletedPoolNames.Count; i++) {
            if (Singleton<ObjectPool>.instance.PoolExists(deletedPoolNames[i])) {
                Singleton<ObjectPool>.instance.DestroyPool(deletedPoolNames[i]);
            }
        }
    }

    public string GetRandomAnimationName(ICharacterAnimation owner, CharacterAnimationState state) {
        // Teammates take their Special animation from their own signature move instead of the
        // shared config.
        if (owner.type == CharacterAnimationDataType.Teammate && state == CharacterAnimationState.Special) {
            return ((TeammateAnimation)owner).Teammate.SignatureMoveAnimation;
        }
        
        Dictionary<CharacterAnimationState, string[]> dict = GetAnimationData(owner).animationNames;
        if (dict == null) {
            Debug.LogError("Null anim names for " + owner, owner as MonoBehaviour);
            return null;
        }
        
        string[] animNames = null;
        // Returns null when the state has no entry or an empty list, so callers must handle a
        // missing animation.
        if (dict.TryGetValue(state, out animNames)) {
            if (animNames != null && animNames.Length > 0) {
                return animNames.Random();
            }
        }
        
        return null;
    }
    
    public string GetSpineEffectName(ICharacterAnimation owner, string animationName) {
        Dictionary<string, string[]> spineFx = GetAnimationData(owner).spineEffects;
        
        string[] effectNames;
        // A name is picked from the list on each call, so one animation can show differing Spine
        // effects.
        if (spineFx != null && spineFx.TryGetValue(animationName, out effectNames)) {
            return effectNames.Random();
        }
        
        return null;
    }
    
    public GameObject SpawnAttackEffect(ICharacterAnimation owner, string animationName) {
        Dictionary<string, string> attackEffectData = GetAnimationData(owner).attackEffects;
        
        string effectName;
        // Returns null when the animation has no attack effect or when particles are off for the
        // current graphics quality, because attackEffects is then null.
        if (attackEffectData != null && attackEffectData.TryGetValue(animationName, out effectName)) {
            GameObject effect = Singleton<ObjectPool>.instance.Spawn(effectName);
            
            // Looping is set on every spawn, so the pooled object plays once whatever setting its
            // prefab or a previous use left behind.
            SetParticleSystemLoop(effect, false);
            
            return effect;
        }
        
        return null;
    }
    
    public GameObject SpawnHeldEffect(ICharacterAnimation owner, string animationName) {
        Dictionary<string, string> holdEffectData = GetAnimationData(owner).holdEffects;
        
        string effectName;
        if (holdEffectData != null && holdEffectData.TryGetValue(animationName, out effectName)) {
            GameObject effect = Singleton<ObjectPool>.instance.Spawn(effectName);
            
            // Held effects loop, so they keep playing until the caller stops or despawns the
            // returned object.
            SetParticleSystemLoop(effect, true);
            
            return effect;
        }
        
        return null;
    }
    
    private void SetParticleSystemLoop(GameObject obj, bool loop) {
        ParticleSystem[] systems = obj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < systems.Length; i++) {
            // MainModule is a struct, but its setters write through to the particle system, so
            // assigning loop on this copy takes effect.
            ParticleSystem.MainModule main = systems[i].main;
            main.loop = loop;
        }
    }
    
    public string[] GetSlotResetExceptions(ICharacterAnimation owner) {
        return GetAnimationData(owner).slotResetExceptions;
    }

    /// <summary>
    /// Logs an error and returns null when the type's slot is empty.
    /// </summary>
    private AnimationData GetAnimationData(ICharacterAnimation charAnim) {
        CharacterAnimationDataType type = charAnim.type;
        
        AnimationData animData = _animationData[(int)type];
        
        if (animData == null) {
            Debug.LogError("No animation data for " + type);
        }
        
        return animData;
    }
    
    /// <summary>
    /// Rebuilds every entry from config, which re-evaluates the particle threshold. Dropping below
    /// it leaves the new attack and hold dictionaries null, so every old effect pool is destroyed,
    /// while raising it creates new pools and destroys none. The old array is held so each old
    /// entry can be checked against the full new set.
    /// </summary>
    private void OnGraphicsQualityChanged(int quality) {
        AnimationData[] deletedAnimationData = _animationData;
        LoadData();
        
        for (int i = 0; i < _animationData.Length; i++) {
            DeleteUnusedPools(deletedAnimationData[i]);
        }
        
        Resources.UnloadUnusedAssets();
    }
}
