/*
 * Loads the game's tuning configuration from a JSON file fetched through BackendManager and
 * exposes it as typed, read-only properties and lookup tables for the rest of the game. LoadData
 * yields LoadConfigRoutine, which deserializes the file once, fills fields and properties section
 * by section, and yields null between sections so the parsing is split into several steps of
 * whatever drives the enumerator. Scalar and list values go through EntryOrDefault, which returns
 * a hard-coded default when a key is absent and otherwise converts the JSON value with
 * ConvertFromJSONObject. The query methods for thresholds, grades, slots, versions, perk caps and
 * live event buckets read tables built during loading, so they are only meaningful after the
 * routine has run to its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IdleEngine.Models;
using PlayFab.Json;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Reached through the Singleton base class. Every property setter is protected, so values
    /// change only inside this class or a subclass, and each property keeps its type default (0,
    /// false or null) until LoadConfigRoutine reaches the line that assigns it.
    /// </summary>
    public class ConfigManager : Singleton<ConfigManager>
    {
        public const string PrestigeCurrency = "prestige";

        /// <summary>
        /// Keys into the parsed config. Most are looked up at the top level, but the player stats,
        /// opponent stats, power formula and tutorial keys are looked up inside the nested section
        /// named by the matching id, so moving a key between levels in the JSON changes whether it
        /// is found.
        /// </summary>
        private const string PlayerStatsId = "player_stats";
        private const string CombatantTypesId = "combatant_types";
        private const string OpponentStatsId = "opponent_stats";
        private const string SlotStageLevelId = "slot_stage_level";
        private const string TutorialId = "tutorial";
        private const string PlayerSpecialDamageBase = "damage_base";
        private const string PlayerSpecialStrengthBase = "strength_base";
        private const string PlayerSpecialDurationBase = "duration_base";
        private const string PlayerSpecialCooldownBase = "cooldown_base";

        /// <summary>
        /// Each key ending in ThresholdsId names an array of two-element rows, read by
        /// LoadThresholds as an integer level followed by a double value.
        /// </summary>
        private const string UnlockToFragmentFractionId = "unlock_to_fragment_fraction";
        private const string ProgressionFragmentFractionId = "progression_fragment_fraction";
        private const string LevelCostThresholdsId = "level_cost_thresholds";
        private const string DamageThresholdsId = "damage_thresholds";
        private const string HealthThresholdsId = "health_thresholds";

        private const string PlayerLevelCostThresholdsId = "player_level_cost_thresholds";
        private const string PlayerDamageThresholdsId = "player_damage_thresholds";
        private const string PlayerHealthThresholdsId = "player_health_thresholds";

        private const string DisplayDamageThresholdsId = "display_damage_thresholds";
        private const string DisplayPlayerDamageThresholdsId = "display_player_damage_thresholds";

        /// <summary>
        /// The nine keys from here through PlayerCritDamageId are read inside the player_stats
        /// section; the grade, knockout and heal keys after them are read at the top level of the
        /// config.
        /// </summary>
        private const string PlayerLevelCostBaseId = "player_level_cost_base";
        private const string PlayerLevelCostExpId = "player_level_cost_exp";
        private const string PlayerDamageBaseId = "player_damage_base";
        private const string PlayerDamageExpId = "player_damage_exp";
        private const string PlayerHealthBaseId = "player_health_base";
        private const string PlayerHealthExpId = "player_health_exp";
        private const string PlayerExpectedAttackCooldownId = "player_expected_attack_cooldown";
        private const string PlayerCritChanceId = "player_crit_chance";
        private const string PlayerCritDamageId = "player_crit_damage";
        private const string PlayerGradeDividerId = "player_grade_divider";
        private const string PlayerGradeMultiplierId = "player_grade_multiplier";
        private const string PlayerAssumedGradeId = "player_assumed_grade";
        private const string PlayerKnockoutCooldownId = "player_knockout_cooldown";
        private const string PlayerHealPercentageId = "player_heal_percentage";
        /// <summary>
        /// Names the nested section that holds the three weight keys that follow.
        /// </summary>
        private const string PowerFormulaId = "power_formula";
        private const string PowerFormulaDamageWeightId = "damage_weight";
        private const string PowerFormulaSpecialWeightId = "special_weight";
        private const string PowerFormulaHPWeightId = "hp_weight";
        private const string TeammateKnockoutCooldownId = "teammate_knockout_cooldown";
        private const string TeammateHealCooldownId = "teammate_heal_cooldown";
        private const string TeammateHealPercentageId = "teammate_heal_percentage";
        private const string TeammateGradeDividerId = "teammate_grade_divider";
        private const string TeammateGradeMultiplierId = "teammate_grade_multiplier";
        private const string TeammateSwapDiscountId = "teammate_swap_discount";
        private const string TeammateSwapGoldCostId = "teammate_swap_gold_cost";
        private const string TeammateUnlockLevelBonusId = "teammate_unlock_level_bonus";
        /// <summary>
        /// Names an array of [grade, fragment cost] rows; GetFragmentCostForGrade and MaxGrade both
        /// depend on how these rows are keyed.
        /// </summary>
        private const string GradeFragmentCostsId = "grade_fragment_costs";

        /// <summary>
        /// These five and the opponent keys below are read inside the opponent_stats section, not
        /// at the top level.
        /// </summary>
        private const string MatchesPerStageId = "matches_per_stage";
        private const string StagesPerBossId = "stages_per_boss";
        private const string StageInflectionPointId = "stage_inflection_point";
        private const string MaxStageId = "max_stage";
        private const string TimeToDefeatBossId = "time_to_defeat_boss";

        private const string OpponentBaseHPId = "opponent_base_hp";
        private const string OpponentHPCoeff1Id = "opponent_hp_coeff1";
        private const string OpponentHPCoeff2Id = "opponent_hp_coeff2";
        private const string OpponentBaseDamageId = "opponent_base_damage";
        private const string OpponentDamageCoeff1Id = "opponent_damage_coeff1";
        private const string OpponentDamageCoeff2Id = "opponent_damage_coeff2";
        private const string OpponentCooldownId = "opponent_cooldown";
        private const string OpponentRewardMultId = "opponent_reward_mult";
        private const string OpponentFragmentBaseId = "opponent_fragment_base";
        private const string OpponentFragmentExpId = "opponent_fragment_exp";
        private const string OpponentBossHPModsId = "opponent_boss_hp_mods";
        private const string OpponentBossDamageModsId = "opponent_boss_damage_mods";
        private const string OpponentBossCooldownModsId = "opponent_boss_cooldown_mods";
        private const string OpponentTutorialHPBoostId = "opponent_tutorial_hp_boost";

        private const string PrestigePackCostId = "prestige_pack_cost";
        private const string PrestigeWithoutResettingCostId = "prestige_without_resetting_cost";

        private const string IdleIncomePercentId = "idle_income_percent";
        private const string IdleIncomeMaxTimeId = "idle_income_max_time";
        private const string IdleIncomeMinTimeId = "idle_income_min_time";
        private const string MaxDaysPassedForDailyRewardId = "max_days_passed_for_daily_reward";
        private const string MaxCheckinsForDailyRewardId = "max_checkins_for_daily_reward";
        private const string DailyCheckinCurrencyRequiredId = "daily_checkin_currency_required";
        private const string MinLaunchesForCarouselId = "min_launches_for_carousel";
        private const string StartingCardsId = "starting_cards";
        private const string InitialInventoryId = "initial_inventory";
        private const string MaximumInventoryId = "maximum_inventory";
        private const string ItemConsumptionLogInfoId = "item_consumption_log_info";
        private const string FreePackRechargeIntervalId = "free_pack_recharge_interval";
        private const string FreePackSizeId = "free_pack_size";
        private const string FreePackCountId = "free_pack_count";
        private const string LimitedTimePackAlmostGoneId = "limited_time_pack_almost_gone";
        private const string LaunchesBeforeNotifNagId = "launches_before_notif_nag";
        private const string EventAlmostOverId = "event_almost_over";
        private const string IntermittentAdCooldownId = "intermittent_ad_cooldown";
        private const string IntermittentAdDurationId = "intermittent_ad_duration";

        private const string TournamentPointsPerMatchId = "tournament_points_per_match";
        private const string TournamentPointsPerStageId = "tournament_points_per_stage";
        private const string LiveEventBucketTypeId = "live_event_bucket_type";
        /// <summary>
        /// Array of [threshold, bucket name] rows, kept in config order and searched from the end
        /// by GetLiveEventBucketForValue.
        /// </summary>
        private const string LiveEventBucketThresholdsId = "live_event_bucket_thresholds";

        /// <summary>
        /// The two regex keys hold pattern strings compiled during loading; a pattern that isn't
        /// valid makes the Regex constructor throw ArgumentException and stops the routine at that
        /// point.
        /// </summary>
        private const string BadWordRegexId = "bad_word_regex";
        private const string BadWordReplacementId = "bad_word_replacement";
        private const string IllegalCharacterRegexId = "illegal_character_regex";
        private const string IllegalCharacterReplacementId = "illegal_character_replacement";
        private const string MaxPlayerNameLengthId = "max_player_name_length";
        private const string MaxPlayerSigMoveLengthId = "max_player_sig_move_length";

        private const string FacebookShareUrlId = "facebook_share_url";
        private const string NotificationMinHourId = "notification_min_hour";
        private const string NotificationMaxHourId = "notification_max_hour";

        private const string BaseSpinnerUpgradeCostId = "base_spinner_upgrade_cost";
        private const string MaxSpinnerUpgradesId = "max_spinner_upgrades";
        private const string JeritronIntervalId = "jeritron_interval";
        private const string JeritronMaxDurationId = "jeritron_max_duration";
        private const string JeritronBaseMultiplierId = "jeritron_base_multiplier";
        private const string JeritronMaxUpgradesId = "jeritron_max_upgrades";
        private const string MinSecondsBetweenRepeatVOId = "min_seconds_between_repeat_vo";
        private const string MinSecondsBetweenVOId = "min_seconds_between_vo";

        private const string PrestigeUnlockStageId = "prestige_unlock_stage";
        private const string PrestigeBaseTokensId = "prestige_base_tokens";
        private const string PrestigeStageMultiplierId = "prestige_stage_multiplier";
        private const string PrestigeStageDividerId = "prestige_stage_divider";
        private const string PrestigeStarMultiplierId = "prestige_star_multiplier";

        private const string CheckinWithPlayfabId = "checkin_with_playfab";

        private const string MinStagesSinceLastEncounterId = "min_stages_since_last_encounter";
        private const string MinStagesUntilNextEncounterId = "min_stages_until_next_encounter";
        private const string PercentMinStagesSinceLastEncounterId = "percent_min_stages_since_last_encounter";
        private const string PercentMinStagesUntilNextEncounterId = "percent_min_stages_until_next_encounter";
        private const string PercentChanceNextEncounterId = "percent_chance_next_encounter";

        private const string BossDifficultyTeammateDPSMultiplierId = "boss_difficulty_teammate_dps_multiplier";
        private const string BossDifficultyBossHPMultiplierId = "boss_difficulty_boss_hp_multiplier";

        /// <summary>
        /// Tutorial keys are read inside the tutorial section.
        /// </summary>
        private const string PrestigeTutorialStageId = "prestige_tutorial_stage";
        private const string PassiveSkillTutorialStageId = "passive_skill_tutorial_stage";
        private const string PassiveSkillTutorialEnabledId = "passive_skill_tutorial_enabled";
        private const string LiveEventsTutorialEnabledId = "live_events_tutorial_enabled";
        private const string PrestigeTutorialEnabledId = "prestige_tutorial_enabled";
        private const string HireTutorial1EnabledId = "hire_tutorial1_enabled";
        private const string HireTutorial2EnabledId = "hire_tutorial2_enabled";
        private const string HireTutorial3EnabledId = "hire_tutorial3_enabled";
        private const string PerkTutorialEnabledId = "perk_tutorial_enabled";
        private const string PerkTutorialStageId = "perk_tutorial_stage";
        private const string ObjectivesTutorialEnabledId = "objectives_tutorial_enabled";
        private const string ObjectivesTutorialStageId = "objectives_tutorial_stage";

        /// <summary>
        /// Array of [version string, date string] rows; rows whose date fails to parse are dropped
        /// while loading.
        /// </summary>
        private const string ExpiredVersionsId = "expired_versions";

        private const string DamageBonusPerStarId = "damage_bonus_per_star";

        private const string RandomNameFormatCountId = "random_name_format_count";
        private const string RandomBotNameFormatCountId = "random_bot_name_format_count";
        private const string RandomNameAdjectiveCountId = "random_name_adjective_count";
        private const string RandomNameNounCountId = "random_name_noun_count";
        private const string RandomNameNameCountId = "random_name_name_count";
        private const string RandomSigMoveCountId = "random_sig_move_count";

        private const string RatingsPromptStagesId = "ratings_prompt_stages";

        /// <summary>
        /// Array of [prestige, cap] rows; the two keys after it name plain integer arrays read as
        /// lists.
        /// </summary>
        private const string PerkLevelCapByPrestigeId = "perk_level_cap_by_prestige";
        private const string PerkSlotUnlocksByGradeId = "perk_slot_unlocks_by_grade";
        private const string PerkLevelCapByGradeId = "perk_level_cap_by_grade";
        private const string PerkPrestigeStageMinId = "perk_prestige_stage_min";
        private const string PerkPrestigeStageDividerId = "perk_prestige_stage_divider";
        private const string PerkPrestigeStageExpId = "perk_prestige_stage_exp";
        private const string PerkPointSpawnTimeMinId = "perk_point_spawn_time_min";
        private const string PerkPointSpawnTimeMaxId = "perk_point_spawn_time_max";
        private const string PerkPointSpawnAmountMinId = "perk_point_spawn_amount_min";
        private const string PerkPointSpawnAmountMaxId = "perk_point_spawn_amount_max";
        private const string PerkPointCachedMaxId = "perk_point_cached_max";

        private const string BoostItemPerkPointsCostId = "boost_item_perk_points_cost";
        private const string BoostItemPerkPointsCostIncreaseId = "boost_item_perk_points_cost_increase";
        private const string BoostItemTimeWarpCostId = "boost_item_time_warp_cost";
        private const string BoostItemSkillRefreshCostId = "boost_item_skill_refresh_cost";
        private const string BoostItemPerkPointsStageMinId = "boost_item_perk_points_stage_min";
        private const string BoostItemPerkPointsStageDividerId = "boost_item_perk_points_stage_divider";
        private const string BoostItemPerkPointsStageExpId = "boost_item_perk_points_stage_exp";
        private const string BoostItemTimeWarpAmountId = "boost_item_time_warp_amount";

        private const string ConcurrentObjectiveCountId = "concurrent_objective_count";
        private const string ObjectiveWaitMinutesId = "objective_wait_minutes";
        private const string ObjectiveOrderId = "objective_order";
        private const string ObjectiveStoryEndRewardKindId = "objective_story_end_reward_kind";
        private const string ObjectiveStoryEndRewardIdentifierId = "objective_story_end_reward_identifier";
        private const string ObjectiveStoryEndRewardAmountId = "objective_story_end_reward_amount";

        private const string EnvironmentBatchCountId = "environment_batch_count";
        private const string JobberOptimizationEnabledId = "jobber_optimization_enabled";

        /// <summary>
        /// Rows kept in config order; GetPerkLevelCapForPrestige scans from the end and so relies
        /// on the keys ascending.
        /// </summary>
        private Table<int, int> perkLevelCapByPrestige;
        /// <summary>
        /// Keyed by grade. A repeated grade overwrites the earlier cost and lowers Count, which is
        /// also the value MaxGrade reports.
        /// </summary>
        private Dictionary<int, double> gradeFragmentCosts;
        /// <summary>
        /// Each threshold table holds [level, value] rows in config order; ThresholdForLevel walks
        /// them front to back and expects the levels to ascend.
        /// </summary>
        private Table<int, double> levelCostThresholds;
        private Table<int, double> damageThresholds;
        private Table<int, double> healthThresholds;
        private Table<int, double> playerLevelCostThresholds;
        private Table<int, double> playerDamageThresholds;
        private Table<int, double> displayDamageThresholds;
        private Table<int, double> displayPlayerDamageThresholds;
        private Table<int, double> playerHealthThresholds;
        /// <summary>
        /// Expiration dates keyed by version string, in config order; only rows whose date parsed
        /// are present.
        /// </summary>
        private Table<string, DateTime> expiredVersions;
        private Table<double, string> liveEventBucketThresholds;
        /// <summary>
        /// Parallel lists filled from the same slot_stage_level row, so index i in both describes
        /// slot i. Both are created with the instance and only appended to during loading.
        /// </summary>
        private List<int> slotMinStages = new List<int>();
        private List<int> slotMinLevels = new List<int>();
        /// <summary>
        /// Keyed by each type's Identifier; a later config entry with the same identifier replaces
        /// the earlier one.
        /// </summary>
        private Dictionary<string, CombatantType> combatantTypes = new Dictionary<string, CombatantType>();
        
        #region Public Properties
        public double PlayerLevelCostBase { get; protected set; }
        public double PlayerLevelCostExp { get; protected set; }
        public double PlayerDamageBase { get; protected set; }
        public double PlayerDamageExp { get; protected set; }
        public double PlayerHealthBase { get; protected set; }
        public double PlayerHealthExp { get; protected set; }
        public double PlayerExpectedAttackCooldown { get; protected set; }
        public double PlayerCritChance { get; protected set; }
        public double PlayerCritDamage { get; protected set; }
        public double PlayerGradeDivider { get; protected set; }
        public double PlayerGradeMultiplier { get; protected set; }
        public double PlayerAssumedGrade { get; protected set; }
        public double PlayerKnockoutCooldown { get; protected set; }
        public double PlayerHealPercentage { get; protected set; }

        public double TeammateKnockoutCooldown {get; protected set;}
        public double TeammateHealCooldown {get; protected set;}
        public double TeammateHealPercentage {get; protected set;}
        public double TeammateGradeDivider {get; protected set;}
        public double TeammateGradeMultiplier {get; protected set;}
        public double TeammateSwapDiscount {get; protected set;}
        public double TeammateSwapGoldCost {get; protected set;}
        public int TeammateUnlockLevelBonus {get; protected set;}

        public double UnlockToFragmentFraction { get; protected set; }
        public double ProgressionFragmentFraction { get; protected set; }

        /// <summary>
        /// Integer properties take configured numbers through Convert.ToInt32, so a fractional
        /// value in the JSON is rounded when loaded.
        /// </summary>
        public int MatchesPerStage { get; protected set; }
        public int StagesPerBoss { get; protected set; }
        public int StageInflectionPoint { get; protected set; }
        public int MaxStage { get; protected set; }
        public double TimeToDefeatBoss { get; protected set; }

        public double OpponentBaseHP { get; protected set; }
        public double OpponentHPCoeff1 { get; protected set; }
        public double OpponentHPCoeff2 { get; protected set; }
        public double OpponentBaseDamage { get; protected set; }
        public double OpponentDamageCoeff1 { get; protected set; }
        public double OpponentDamageCoeff2 { get; protected set; }
        public double OpponentCooldown { get; protected set; }
        public double OpponentRewardMult { get; protected set; }
        public double OpponentFragmentBase { get; protected set; }
        public double OpponentFragmentExp { get; protected set; }
        /// <summary>
        /// Null when the key exists but its value isn't a JSON array; when the key is missing, a
        /// fresh default list is used instead.
        /// </summary>
        public List<double> OpponentBossHPMods { get; protected set; }
        public List<double> OpponentBossDamageMods { get; protected set; }
        public List<double> OpponentBossCooldownMods { get; protected set; }
        public double OpponentTutorialHPBoost { get; protected set; }

        public double PrestigePackCost { get; protected set; }
        public double PrestigeWithoutResettingCost { get; protected set; }

        public double PowerFormulaDamageWeight { get; protected set; }
        public double PowerFormulaSpecialWeight { get; protected set; }
        public double PowerFormulaHPWeight { get; protected set; }

        public double IdleIncomePercent { get; protected set; }
        public double IdleIncomeMaxTime { get; protected set; }
        public double IdleIncomeMinTime { get; protected set; }
        public int MaxDaysPassedForDailyReward { get; protected set; }
        public int MaxCheckinsForDailyReward { get; protected set; }
        public int DailyCheckinCurrencyRequired { get; protected set; }
        public int MinLaunchesForCarousel { get; protected set; }
        /// <summary>
        /// Holds one entry per element of starting_cards, in order; elements that aren't strings
        /// become null.
        /// </summary>
        public List<string> StartingCards { get; protected set; }
        /// <summary>
        /// Copied key by key with each value converted to double; an empty dictionary when the key
        /// is missing.
        /// </summary>
        public Dictionary<string, double> InitialInventory { get; protected set; }
        public Dictionary<string, double> MaximumInventory { get; protected set; }
        /// <summary>
        /// A shallow copy of the JSON object, so nested values are the same objects the parser
        /// produced.
        /// </summary>
        public Dictionary<string, object> ItemConsumptionLogInfo { get; protected set; }
        public double FreePackRechargeInterval { get; protected set; }
        public double FreePackSize { get; protected set; }
        public int FreePackCount { get; protected set; }
        public double LimitedTimePackAlmostGone { get; protected set; }
        public int LaunchesBeforeNotifNag { get; protected set; }
        public double EventAlmostOver { get; protected set; }

        public double IntermittentAdCooldown { get; protected set; }
        public double IntermittentAdDuration { get; protected set; }

        public double TournamentPointsPerMatch { get; protected set; }
        public double TournamentPointsPerStage { get; protected set; }
        public double LiveEventTeammateDamageBonus { get; protected set; }
        public string LiveEventBucketType { get; protected set; }

        /// <summary>
        /// Matches case-insensitively; the pattern and replacement come from the config or from the
        /// defaults in LoadConfigRoutine.
        /// </summary>
        public Regex BadWordRegex { get; protected set; }
        public string BadWordReplacement { get; protected set; }
        /// <summary>
        /// Compiled without options; the default pattern never matches, so nothing is replaced
        /// unless the config supplies a pattern.
        /// </summary>
        public Regex IllegalCharacterRegex { get; protected set; }
        public string IllegalCharacterReplacement { get; protected set; }
        public int MaxPlayerNameLength { get; protected set; }
        public int MaxPlayerSigMoveNameLength { get; protected set; }

        public string FacebookShareUrl { get; protected set; }
        public int NotificationMinHour { get; protected set; }
        public int NotificationMaxHour { get; protected set; }

        public double BaseSpinnerUpgradeCost { get; protected set; }
        public int MaxSpinnerUpgrades { get; protected set; }
        public double JeritronInterval { get; protected set; }
        public double JeritronMaxDuration { get; protected set; }
        public int JeritronBaseMultiplier { get; protected set; }
        public int JeritronMaxUpgrades { get; protected set; }
        public double MinSecondsBetweenRepeatVO { get; protected set; }
        public double MinSecondsBetweenVO { get; protected set; }

        public double PrestigeUnlockStage { get; protected set; }
        public double PrestigeBaseTokens { get; protected set; }
        public double PrestigeStageMultiplier { get; protected set; }
        public double PrestigeStageDivider { get; protected set; }
        public double PrestigeStarMultiplier { get; protected set; }

        public bool CheckinWithPlayfab { get; protected set; }

        public int MinStagesSinceLastEncounter { get; protected set; }
        public int MinStagesUntilNextEncounter { get; protected set; }
        public double PercentMinStagesSinceLastEncounter { get; protected set; }
        public double PercentMinStagesUntilNextEncounter { get; protected set; }
        public double PercentChanceNextEncounter { get; protected set; }

        public double BossDifficultyTeammateDPSMultiplier { get; protected set; }
        public double BossDifficultyBossHPMultipler { get; protected set; }

        public int PrestigeTutorialStage { get;protected set; }
        public int PassiveSkillTutorialStage { get;protected set; }
        public bool PassiveSkillTutorialEnabled { get;protected set; }
        public bool LiveEventsTutorialEnabled { get; protected set; }
        public bool PrestigeTutorialEnabled { get;protected set; }
        public bool PerkTutorialEnabled { get;protected set; }
        public bool HireTutorial1Enabled { get;protected set; }
        public bool HireTutorial2Enabled { get;protected set; }
        public bool HireTutorial3Enabled { get;protected set; }
        public int PerkTutorialStage { get;protected set; }
        public bool ObjectivesTutorialEnabled { get;protected set; }
        public int ObjectivesTutorialStage { get;protected set; }

        public double DamageBonusPerStar { get; protected set; }

        public int RandomNameFormatCount { get; protected set; }
        public int RandomBotNameFormatCount { get; protected set; }
        public int RandomNameAdjectiveCount { get; protected set; }
        public int RandomNameNounCount { get; protected set; }
        public int RandomNameNameCount { get; protected set; }
        public int RandomSigMoveCount { get; protected set; }

        /// <summary>
        /// Read without a fallback, so it is null when the value isn't a JSON array.
        /// </summary>
        public List<int> RatingsPromptStages { get; protected set; }

        /// <summary>
        /// Both perk lists are read without a fallback, so each is null when its value isn't a JSON
        /// array.
        /// </summary>
        public List<int> PerkSlotUnlocksByGrade { get; protected set; }
        public List<int> PerkLevelCapByGrade { get; protected set; }
        public double PerkPrestigeStageMin { get; protected set; }
        public double PerkPrestigeStageDivider { get; protected set; }
        public double PerkPrestigeStageExp { get; protected set; }
        public int PerkPointSpawnTimeMin { get; protected set; }
        public int PerkPointSpawnTimeMax { get; protected set; }
        public int PerkPointSpawnAmountMin { get; protected set; }
        public int PerkPointSpawnAmountMax { get; protected set; }
        public int PerkPointCachedMax { get; protected set; }

        public double BoostItemPerkPointsCost { get; protected set; }
        public double BoostItemPerkPointsCostIncrease { get; protected set; }
        public double BoostItemTimeWarpCost { get; protected set; }
        public double BoostItemSkillRefreshCost { get; protected set; }
        public double BoostItemPerkPointsStageMin { get; protected set; }
        public double BoostItemPerkPointsStageDivider { get; protected set; }
        public double BoostItemPerkPointsStageExp { get; protected set; }
        public double BoostItemTimeWarpAmount { get; protected set; }

        public int EnvironmentBatchCount { get; protected set; }
        public bool JobberOptimizationEnabled { get; protected set; }

        public int ConcurrentObjectiveCount { get; protected set; }

        public int ObjectiveWaitMinutes { get; protected set; }

        /// <summary>
        /// Null when the value isn't an array; elements that aren't strings become null entries.
        /// </summary>
        public List<string> ObjectiveOrder { get; protected set; }

        public string ObjectiveStoryEndRewardKind { get; protected set; }
        public string ObjectiveStoryEndRewardIdentifier { get; protected set; }
        public int ObjectiveStoryEndRewardAmount { get; protected set; }
        #endregion

        #region Initialization
        /// <summary>
        /// Adds nothing to the base class setup; no config is read here, so every property holds
        /// its type default until LoadData is iterated.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Yields LoadConfigRoutine's enumerator as a single item rather than stepping through it,
        /// so loading only happens when the consumer of LoadData iterates that nested enumerator to
        /// its end.
        /// </summary>
        public IEnumerator LoadData()
        {
            yield return LoadConfigRoutine();
        }

        /// <summary>
        /// Reads the config in a fixed order of sections, yielding null after each one. Arrays read
        /// with an as-cast and then indexed, and the nested player, opponent, power formula and
        /// tutorial objects passed to EntryOrDefault, must be present with the expected shape, or
        /// the routine throws and every later section keeps its defaults.
        /// </summary>
        private IEnumerator LoadConfigRoutine()
        {
            // Fetches the JSON text synchronously before the first yield; if the top-level value
            // isn't an object, the as-cast leaves config null and every lookup below fails.
            string configJson = Singleton<BackendManager>.instance.GetLatestVersionOfConfigFile("config", false);
            var config = PlayFab.Json.PlayFabSimpleJson.DeserializeObject(configJson) as JsonObject;
            // Rebuilt on each load, unlike the slot lists and the combatant dictionary, which are
            // created once with the instance.
            gradeFragmentCosts = new Dictionary<int, double>();
            var gradeFragmentCostArr = config[GradeFragmentCostsId] as JsonArray;
            for(int i = 0; i < gradeFragmentCostArr.Count; i++)
            {
                // Each row is [grade, cost]. Convert.ToInt32 rounds a fractional grade to the
                // nearest integer with halves going to the even neighbour, so 2.5 becomes 2 and
                // 3.5 becomes 4.
                var arr = gradeFragmentCostArr[i] as JsonArray;
                var grade = Convert.ToInt32(arr[0]);
                var fragmentCost = Convert.ToDouble(arr[1]);
                gradeFragmentCosts[grade] = fragmentCost;
            }
            // Enemy-side tables first; every later ThresholdForLevel call on them depends on the
            // rows being sorted by ascending level in the config.
            levelCostThresholds = LoadThresholds(config[LevelCostThresholdsId] as JsonArray);
            damageThresholds = LoadThresholds(config[DamageThresholdsId] as JsonArray);
            healthThresholds = LoadThresholds(config[HealthThresholdsId] as JsonArray);
            // Hands control back to the driver before the next section; the same pattern separates
            // every later section.
            yield return null;

            // Player and display tables use the same [level, value] row format and the same
            // ordering rule.
            playerLevelCostThresholds =LoadThresholds(config[PlayerLevelCostThresholdsId] as JsonArray);
            playerDamageThresholds = LoadThresholds(config[PlayerDamageThresholdsId] as JsonArray);
            displayDamageThresholds = LoadThresholds(config[DisplayDamageThresholdsId] as JsonArray);
            displayPlayerDamageThresholds = LoadThresholds(config[DisplayPlayerDamageThresholdsId] as JsonArray);
            playerHealthThresholds = LoadThresholds(config[PlayerHealthThresholdsId] as JsonArray);
            yield return null;

            // playerStats must be a JSON object, because EntryOrDefault calls TryGetValue on it
            // without a null check.
            var playerStats = config[PlayerStatsId] as JsonObject;
            PlayerLevelCostBase = EntryOrDefault(playerStats, PlayerLevelCostBaseId, 25.0);
            PlayerLevelCostExp = EntryOrDefault(playerStats, PlayerLevelCostExpId, 1.07);
            PlayerDamageBase = EntryOrDefault(playerStats, PlayerDamageBaseId, 1.0);
            PlayerDamageExp = EntryOrDefault(playerStats, PlayerDamageExpId, 1.052);
            PlayerHealthBase = EntryOrDefault(playerStats, PlayerHealthBaseId, 3000.0);
            PlayerHealthExp = EntryOrDefault(playerStats, PlayerHealthExpId, 1.066);
            PlayerExpectedAttackCooldown = EntryOrDefault(playerStats, PlayerExpectedAttackCooldownId, 0.5);
            PlayerCritChance = EntryOrDefault(playerStats, PlayerCritChanceId, 0.1);
            PlayerCritDamage = EntryOrDefault(playerStats, PlayerCritDamageId, 1.5);
            // These five player values come from the top-level config object, not from
            // playerStats.
            PlayerGradeDivider = EntryOrDefault(config, PlayerGradeDividerId, 4.0);
            PlayerGradeMultiplier = EntryOrDefault(config, PlayerGradeMultiplierId, 0.01);
            PlayerAssumedGrade = EntryOrDefault(config, PlayerAssumedGradeId, 6.0);
            PlayerKnockoutCooldown = EntryOrDefault(config, PlayerKnockoutCooldownId, 5.0);
            PlayerHealPercentage = EntryOrDefault(config, PlayerHealPercentageId, 0.01);
            yield return null;

            // Each element is handed whole to the CombatantType constructor, which does its own
            // parsing; the dictionary key is whatever Identifier that constructor sets.
            var combatantTypesArr = config[CombatantTypesId] as JsonArray;
            for (int i = 0; i < combatantTypesArr.Count; i++)
            {
                var combatentTypeConfig = combatantTypesArr[i] as JsonObject;
                CombatantType combatantType = new CombatantType(combatentTypeConfig);
                combatantTypes[combatantType.Identifier] = combatantType;
            }
            yield return null;
            // Like playerStats, this object must exist, since every following EntryOrDefault call
            // reads from it.
            var opponentStats = config[OpponentStatsId] as JsonObject;
            // Integer defaults make T int, so a configured value is converted with
            // Convert.ToInt32: 10.6 would load as 11.
            MatchesPerStage = EntryOrDefault(opponentStats, MatchesPerStageId, 10);
            StagesPerBoss = EntryOrDefault(opponentStats, StagesPerBossId, 5);
            StageInflectionPoint = EntryOrDefault(opponentStats, StageInflectionPointId, 153);
            MaxStage = EntryOrDefault(opponentStats, MaxStageId, 9999);
            TimeToDefeatBoss = EntryOrDefault(opponentStats, TimeToDefeatBossId, 30.0);
            OpponentBaseHP = EntryOrDefault(opponentStats, OpponentBaseHPId, 18.5);
            OpponentHPCoeff1 = EntryOrDefault(opponentStats, OpponentHPCoeff1Id, 1.57);
            OpponentHPCoeff2 = EntryOrDefault(opponentStats, OpponentHPCoeff2Id, 1.17);
            OpponentBaseDamage = EntryOrDefault(opponentStats, OpponentBaseDamageId, 18.5);
            OpponentDamageCoeff1 = EntryOrDefault(opponentStats, OpponentDamageCoeff1Id, 1.57);
            OpponentDamageCoeff2 = EntryOrDefault(opponentStats, OpponentDamageCoeff2Id, 1.17);
            OpponentRewardMult = EntryOrDefault(opponentStats, OpponentRewardMultId, 10.0);
            OpponentCooldown = EntryOrDefault(opponentStats, OpponentCooldownId, 3.0);
            OpponentFragmentBase = EntryOrDefault(opponentStats, OpponentFragmentBaseId, 1.0);
            OpponentFragmentExp = EntryOrDefault(opponentStats, OpponentFragmentExpId, 0.015);
            OpponentRewardMult = EntryOrDefault(opponentStats, OpponentRewardMultId, 10.0);
            // The list defaults apply only when the key is missing; a present value that isn't an
            // array yields null instead of the default.
            OpponentBossHPMods = EntryOrDefault<List<double>>(opponentStats, OpponentBossHPModsId, new List<double>(){3, 5, 7, 9, 11});
            OpponentBossDamageMods = EntryOrDefault<List<double>>(opponentStats, OpponentBossDamageModsId, new List<double>(){1, 1.2, 1.4, 1.6, 1.8});
            OpponentBossCooldownMods = EntryOrDefault<List<double>>(opponentStats, OpponentBossCooldownModsId, new List<double>(){1});
            OpponentTutorialHPBoost = EntryOrDefault<double>(opponentStats, OpponentTutorialHPBoostId, 1000.0);
            yield return null;

            // powerFormula must be a JSON object for the three weight lookups to succeed.
            var powerFormula = config[PowerFormulaId] as JsonObject;
            PowerFormulaDamageWeight = EntryOrDefault<double>(powerFormula, PowerFormulaDamageWeightId, 1.0);
            PowerFormulaSpecialWeight = EntryOrDefault<double>(powerFormula, PowerFormulaSpecialWeightId, 1.0);
            PowerFormulaHPWeight = EntryOrDefault<double>(powerFormula, PowerFormulaHPWeightId, 1.0);

            // 4 * 60 * 60 evaluates to 14400; the other products in this block are built the same
            // way, so 3 * 60 * 60 is 10800 and 3 * 60 is 180.
            FreePackRechargeInterval = EntryOrDefault<double>(config, FreePackRechargeIntervalId, 4 * 60 * 60);
            FreePackSize = EntryOrDefault<double>(config, FreePackSizeId, 1);
            FreePackCount = EntryOrDefault<int>(config, FreePackCountId, 2);
            LimitedTimePackAlmostGone = EntryOrDefault<double>(config, LimitedTimePackAlmostGoneId, 3 * 60 * 60);
            LaunchesBeforeNotifNag = EntryOrDefault<int>(config, LaunchesBeforeNotifNagId, 3);
            EventAlmostOver = EntryOrDefault<double>(config, EventAlmostOverId, 3 * 60 * 60);
            IntermittentAdDuration = EntryOrDefault<double>(config, IntermittentAdDurationId, 23.0);
            IntermittentAdCooldown = EntryOrDefault<double>(config, IntermittentAdCooldownId, 3 * 60);
            yield return null;
            
            EnvironmentBatchCount = EntryOrDefault<int>(config, EnvironmentBatchCountId, 5);
            // bool has no branch in ConvertFromJSONObject, so a present value must already be a
            // bool or the final cast in EntryOrDefault throws InvalidCastException.
            JobberOptimizationEnabled = EntryOrDefault<bool>(config, JobberOptimizationEnabledId, true);

            UnlockToFragmentFraction = EntryOrDefault<double>(config, UnlockToFragmentFractionId, 0.5);
            ProgressionFragmentFraction = EntryOrDefault<double>(config, ProgressionFragmentFractionId, 25.0);
            TeammateKnockoutCooldown = EntryOrDefault<double>(config, TeammateKnockoutCooldownId, 30);
            TeammateHealCooldown = EntryOrDefault<double>(config, TeammateHealCooldownId, 1.0);
            TeammateHealPercentage = EntryOrDefault<double>(config, TeammateHealPercentageId, 0.01);
            TeammateGradeDivider = EntryOrDefault<double>(config, TeammateGradeDividerId, 4.0);
            TeammateGradeMultiplier = EntryOrDefault<double>(config, TeammateGradeMultiplierId, 0.01);
            TeammateSwapDiscount = EntryOrDefault<double>(config, TeammateSwapDiscountId, 1.0);
            TeammateSwapGoldCost = EntryOrDefault<double>(config, TeammateSwapGoldCostId, 10.0);
            TeammateUnlockLevelBonus = EntryOrDefault<int>(config, TeammateUnlockLevelBonusId, 10);

            // Each [stage, level] row adds one slot; row order defines the zero-based slot indices
            // used by GetMinStageForSlot and GetMinLevelForSlot.
            var slotStageLevels = config[SlotStageLevelId] as JsonArray;
            for(int i = 0; i < slotStageLevels.Count; i++)
            {
                var arr = slotStageLevels[i] as JsonArray;
                var minStage = Convert.ToInt32(arr[0]);
                var minLevel = Convert.ToInt32(arr[1]);
                slotMinStages.Add(minStage);
                slotMinLevels.Add(minLevel);
            }
            yield return null;
            PrestigePackCost = EntryOrDefault<double>(config, PrestigePackCostId, 100.0);
            PrestigeWithoutResettingCost = EntryOrDefault<double>(config, PrestigeWithoutResettingCostId, 500.0);



            // 28800.0 equals 8 * 60 * 60, written out in full, while the minimum default 2 * 60 is
            // 120.
            IdleIncomePercent = EntryOrDefault<double>(config, IdleIncomePercentId, 0.3);
            IdleIncomeMaxTime = EntryOrDefault<double>(config, IdleIncomeMaxTimeId, 28800.0);
            IdleIncomeMinTime = EntryOrDefault<double>(config, IdleIncomeMinTimeId, 2 * 60);
            MinLaunchesForCarousel = EntryOrDefault<int>(config, MinLaunchesForCarouselId, 1);
            MaxDaysPassedForDailyReward = EntryOrDefault(config, MaxDaysPassedForDailyRewardId, 30);
            MaxCheckinsForDailyReward = EntryOrDefault(config, MaxCheckinsForDailyRewardId, 25);
            DailyCheckinCurrencyRequired = EntryOrDefault(config, DailyCheckinCurrencyRequiredId, 21);
            // starting_cards must be an array; its elements are kept in order and any that aren't
            // strings are stored as null by the as-cast.
            var startingCards = config[StartingCardsId] as JsonArray;
            StartingCards = new List<string>();
            for(int i = 0; i < startingCards.Count; i++)
            {
                StartingCards.Add(startingCards[i] as string);
            }
            yield return null;
            // Each default is a fresh empty dictionary; a present value must be a JSON object,
            // because the conversion reads its Keys without a null check.
            InitialInventory = EntryOrDefault(config, InitialInventoryId, new Dictionary<string, double>());
            MaximumInventory = EntryOrDefault(config, MaximumInventoryId, new Dictionary<string, double>());
            ItemConsumptionLogInfo = EntryOrDefault(config, ItemConsumptionLogInfoId, new Dictionary<string, object>());
            TournamentPointsPerMatch = EntryOrDefault(config, TournamentPointsPerMatchId, 0.0);
            TournamentPointsPerStage = EntryOrDefault(config, TournamentPointsPerStageId, 1.0);
            // A string default makes T string, which has no conversion branch, so a present value
            // must already be a string.
            LiveEventBucketType = EntryOrDefault(config, LiveEventBucketTypeId, "currency-event_point");
            // Rows are added in config order; GetLiveEventBucketForValue scans them from the end,
            // so thresholds need to ascend.
            liveEventBucketThresholds = new Table<double, string>();
            var liveEventThresholdsData = config[LiveEventBucketThresholdsId] as JsonArray;
            for(int i = 0; i < liveEventThresholdsData.Count; i++)
            {
                var arr = liveEventThresholdsData[i] as JsonArray;
                var threshold = Convert.ToDouble(arr[0]);
                // A bucket name that isn't a string is stored as null and would be returned as
                // null by the bucket lookup.
                var bucket = arr[1] as string;
                liveEventBucketThresholds.Add(new KeyValuePair<double, string>(threshold, bucket));
            }
            yield return null;
            // A configured pattern replaces the built-in list entirely rather than extending it;
            // IgnoreCase makes matching ignore letter case either way.
            BadWordRegex = new Regex(EntryOrDefault(config, BadWordRegexId, "(hitler|nigger|nigga|faggot|fag|fuck|bitch|cunt|cock|pussy|nazi|shit)"),
                RegexOptions.IgnoreCase);
            BadWordReplacement = EntryOrDefault(config, BadWordReplacementId, "MEOW");
            // (?!) is an empty negative lookahead, which can never match, so by default no
            // character counts as illegal.
            IllegalCharacterRegex = new Regex(EntryOrDefault(config, IllegalCharacterRegexId, "(?!)"));
            IllegalCharacterReplacement = EntryOrDefault(config, IllegalCharacterReplacementId, "");
            MaxPlayerNameLength = EntryOrDefault(config, MaxPlayerNameLengthId, 20);
            MaxPlayerSigMoveNameLength = EntryOrDefault(config, MaxPlayerSigMoveLengthId, 20);
            FacebookShareUrl = EntryOrDefault(config, FacebookShareUrlId, "http://www.share-game.example");
            NotificationMinHour = EntryOrDefault(config, NotificationMinHourId, 8);
            NotificationMaxHour = EntryOrDefault(config, NotificationMaxHourId, 20);

            // Declared double even though the defaults are whole numbers, so the config may supply
            // fractional prestige values.
            PrestigeUnlockStage = EntryOrDefault<double>(config, PrestigeUnlockStageId, 100);
            PrestigeBaseTokens = EntryOrDefault<double>(config, PrestigeBaseTokensId, 1);
            PrestigeStageMultiplier = EntryOrDefault<double>(config, PrestigeStageMultiplierId, 2);
            PrestigeStageDivider = EntryOrDefault<double>(config, PrestigeStageDividerId, 200);
            PrestigeStarMultiplier = EntryOrDefault<double>(config, PrestigeStarMultiplierId, 0.02);
            BaseSpinnerUpgradeCost = EntryOrDefault<double>(config, BaseSpinnerUpgradeCostId, 1000);
            MaxSpinnerUpgrades = EntryOrDefault<int>(config, MaxSpinnerUpgradesId, 1);
            JeritronInterval = EntryOrDefault<double>(config, JeritronIntervalId, 60 * 60 * 4);
            JeritronMaxDuration = EntryOrDefault<double>(config, JeritronMaxDurationId, 60 * 60 * 24);
            JeritronBaseMultiplier = EntryOrDefault<int>(config, JeritronBaseMultiplierId, 1);
            JeritronMaxUpgrades = EntryOrDefault<int>(config, JeritronMaxUpgradesId, 8);
            // The default literals decide T here: 60.0 makes it double, true makes it bool, and 40
            // in the lines below makes it int.
            MinSecondsBetweenRepeatVO = EntryOrDefault(config, MinSecondsBetweenRepeatVOId, 60.0);
            MinSecondsBetweenVO = EntryOrDefault(config, MinSecondsBetweenVOId, 3.0);
            CheckinWithPlayfab = EntryOrDefault(config, CheckinWithPlayfabId, true);
            MinStagesSinceLastEncounter = EntryOrDefault(config, MinStagesSinceLastEncounterId, 40);
            MinStagesUntilNextEncounter = EntryOrDefault(config, MinStagesUntilNextEncounterId, 40);
            PercentMinStagesSinceLastEncounter = EntryOrDefault(config, PercentMinStagesSinceLastEncounterId, 0.25);
            PercentMinStagesUntilNextEncounter = EntryOrDefault(config, PercentMinStagesUntilNextEncounterId, 0.25);
            PercentChanceNextEncounter = EntryOrDefault(config, PercentChanceNextEncounterId, 0.05);
            BossDifficultyTeammateDPSMultiplier = EntryOrDefault<double>(config, BossDifficultyTeammateDPSMultiplierId, 0.9);
            BossDifficultyBossHPMultipler = EntryOrDefault<double>(config, BossDifficultyBossHPMultiplierId, 1.1);
            DamageBonusPerStar = EntryOrDefault<double>(config, DamageBonusPerStarId, 0.25);
            // Read with ConvertFromJSONObject directly, so there is no default; a value that isn't
            // an array leaves the property null.
            RatingsPromptStages = ConvertFromJSONObject<List<int>>(config[RatingsPromptStagesId]);
            yield return null;

            // Rebuilt on each load; each row is [prestige, cap], and the first column is used as a
            // lower bound by GetPerkLevelCapForPrestige.
            perkLevelCapByPrestige = new Table<int, int>();
            var perkLevelCapByPrestigeData = config[PerkLevelCapByPrestigeId] as JsonArray;
            for(int i = 0; i < perkLevelCapByPrestigeData.Count; ++i){
                var arr = perkLevelCapByPrestigeData[i] as JsonArray;
                var maxPrestige = Convert.ToInt32(arr[0]);
                var levelCap = Convert.ToInt32(arr[1]);
                perkLevelCapByPrestige.Add(new KeyValuePair<int, int>(maxPrestige, levelCap));
            }
            // Same direct conversion as RatingsPromptStages: each list is null when its value
            // isn't an array.
            PerkSlotUnlocksByGrade = ConvertFromJSONObject<List<int>>(config[PerkSlotUnlocksByGradeId]);
            PerkLevelCapByGrade = ConvertFromJSONObject<List<int>>(config[PerkLevelCapByGradeId]);
            PerkPrestigeStageMin = EntryOrDefault<double>(config, PerkPrestigeStageMinId, 69);
            PerkPrestigeStageDivider = EntryOrDefault<double>(config, PerkPrestigeStageDividerId, 14);
            PerkPrestigeStageExp = EntryOrDefault<double>(config, PerkPrestigeStageExpId, 1.75);
            // 3 * 60 is 180 and 30 * 60 is 1800; because these are ints, a fractional configured
            // value is rounded by Convert.ToInt32.
            PerkPointSpawnTimeMin = EntryOrDefault<int>(config, PerkPointSpawnTimeMinId, 3 * 60);
            PerkPointSpawnTimeMax = EntryOrDefault<int>(config, PerkPointSpawnTimeMaxId, 30 * 60);
            PerkPointSpawnAmountMin = EntryOrDefault<int>(config, PerkPointSpawnAmountMinId, 1);
            PerkPointSpawnAmountMax = EntryOrDefault<int>(config, PerkPointSpawnAmountMaxId, 10);
            PerkPointCachedMax = EntryOrDefault<int>(config, PerkPointCachedMaxId, 25);
            yield return null;
            ConcurrentObjectiveCount = EntryOrDefault<int>(config, ConcurrentObjectiveCountId, 3);
            // 8 * 60 gives 480, matching the minutes named by the property.
            ObjectiveWaitMinutes = EntryOrDefault<int>(config, ObjectiveWaitMinutesId, 8 * 60);
            // Null when the value isn't an array; elements that aren't strings become null
            // entries.
            ObjectiveOrder = ConvertFromJSONObject<List<string>>(config[ObjectiveOrderId]);
            ObjectiveStoryEndRewardKind = EntryOrDefault<string>(config, ObjectiveStoryEndRewardKindId, "Shard");
            ObjectiveStoryEndRewardIdentifier = EntryOrDefault<string>(config, ObjectiveStoryEndRewardIdentifierId, "featured_legend");
            ObjectiveStoryEndRewardAmount = EntryOrDefault<int>(config, ObjectiveStoryEndRewardAmountId, 10);
            // tutorial must be a JSON object; when a key is missing, each tutorial flag defaults
            // to true and each stage to the number given.
            var tutorialSettings = config[TutorialId] as JsonObject;
            PrestigeTutorialStage = EntryOrDefault<int>(tutorialSettings, PrestigeTutorialStageId, 102);
            PassiveSkillTutorialStage = EntryOrDefault<int>(tutorialSettings, PassiveSkillTutorialStageId, 5);
            PassiveSkillTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, PassiveSkillTutorialEnabledId, true);
            LiveEventsTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, LiveEventsTutorialEnabledId, true);
            PrestigeTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, PrestigeTutorialEnabledId, true);
            PerkTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, PerkTutorialEnabledId, true);
            ObjectivesTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, ObjectivesTutorialEnabledId, true);
            HireTutorial1Enabled = EntryOrDefault<bool>(tutorialSettings, HireTutorial1EnabledId, true);
            HireTutorial2Enabled = EntryOrDefault<bool>(tutorialSettings, HireTutorial2EnabledId, true);
            HireTutorial3Enabled = EntryOrDefault<bool>(tutorialSettings, HireTutorial3EnabledId, true);
            PerkTutorialStage = EntryOrDefault<int>(tutorialSettings, PerkTutorialStageId, 27);
            ObjectivesTutorialStage = EntryOrDefault<int>(tutorialSettings, ObjectivesTutorialStageId, 22);

            yield return null;
            // Rebuilt on each load; a row whose second element isn't a string, or doesn't parse as
            // a date, is skipped rather than failing the load.
            expiredVersions = new Table<string, DateTime>();
            var expiredVersionsData = config[ExpiredVersionsId] as JsonArray;
            for(int i = 0; i < expiredVersionsData.Count; ++i){
                var arr = expiredVersionsData[i] as JsonArray;
                var version = arr[0] as string;
                DateTime expiration;
                // DateTime.TryParse reads the string using the current culture's formats, so the
                // same date text can parse differently under different regional settings.
                if(DateTime.TryParse(arr[1] as string,out expiration)){
                    expiredVersions.Add(new KeyValuePair<string, DateTime>(version, expiration));
                }
            }
            // Counts of entries available to random name and move generation; all are ints, so
            // configured values are rounded.
            RandomNameFormatCount = EntryOrDefault<int>(config, RandomNameFormatCountId, 1);
            RandomBotNameFormatCount = EntryOrDefault<int>(config, RandomBotNameFormatCountId, 3);
            RandomNameAdjectiveCount = EntryOrDefault<int>(config, RandomNameAdjectiveCountId, 26);
            RandomNameNounCount = EntryOrDefault<int>(config, RandomNameNounCountId, 26);
            RandomNameNameCount = EntryOrDefault<int>(config, RandomNameNameCountId, 100);
            RandomSigMoveCount = EntryOrDefault<int>(config, RandomSigMoveCountId, 2);


            yield return null;
            // The stage min, divider and exponent defaults repeat the perk prestige defaults (69,
            // 14, 1.75) but come from separate keys, so the two sets can be tuned independently.
            BoostItemPerkPointsCost = EntryOrDefault<double>(config, BoostItemPerkPointsCostId, 20);
            BoostItemPerkPointsCostIncrease = EntryOrDefault<double>(config, BoostItemPerkPointsCostIncreaseId, 0.2);
            BoostItemTimeWarpCost = EntryOrDefault<double>(config, BoostItemTimeWarpCostId, 100);
            BoostItemSkillRefreshCost = EntryOrDefault<double>(config, BoostItemSkillRefreshCostId, 100);
            BoostItemPerkPointsStageMin = EntryOrDefault<double>(config, BoostItemPerkPointsStageMinId, 69);
            BoostItemPerkPointsStageDivider = EntryOrDefault<double>(config, BoostItemPerkPointsStageDividerId, 14);
            BoostItemPerkPointsStageExp = EntryOrDefault<double>(config, BoostItemPerkPointsStageExpId, 1.75);
            // 28800 equals 8 * 60 * 60, the same figure as the idle income maximum default.
            BoostItemTimeWarpAmount = EntryOrDefault<double>(config, BoostItemTimeWarpAmountId, 28800);
        }

        /// <summary>
        /// Returns def for a missing key and the converted JSON value for a present one. config
        /// must not be null, and the type argument is often inferred from def, so passing 1 rather
        /// than 1.0 changes which conversion runs.
        /// </summary>
        public T EntryOrDefault<T>(JsonObject config, string key, T def){
            object value;
            // A missing key returns def exactly as given, without passing it through
            // ConvertFromJSONObject.
            if(!config.TryGetValue(key, out value)){
                value = def;
            }
            else{
                value = ConvertFromJSONObject<T>(value);
            }
            // The cast unboxes or downcasts and throws InvalidCastException when the stored value
            // isn't exactly T, which is why int and double values go through Convert first.
            return (T)value;
        }

        /// <summary>
        /// Converts a raw parsed JSON value into T for the types that have a branch below. Each
        /// branch compares typeof(T), so at most one matches; any other T, such as bool or string,
        /// falls through to a plain cast of the value as given.
        /// </summary>
        public T ConvertFromJSONObject<T>(object obj){
            object value = obj;
            // Convert.ToInt32 accepts whatever numeric type the parser produced; doubles round to
            // nearest with halves going to even, so 3.5 gives 4 and 4.5 gives 4.
            if(typeof(T) == typeof(int)){
                value = Convert.ToInt32(value);
            }
            if(typeof(T) == typeof(double)){
                value = Convert.ToDouble(value);
            }
            // The list branches return null rather than throwing when the value isn't a JsonArray,
            // and each builds a new list, so callers never hold the parser's own array.
            if(typeof(T) == typeof(List<double>)){
                var arr = value as JsonArray;
                if(arr == null){
                    return default(T);
                }
                List<double> doubleList = new List<double>();
                for(int i = 0; i < arr.Count; i++){
                    doubleList.Add(Convert.ToDouble(arr[i]));
                }
                value = doubleList;
            }
            if(typeof(T) == typeof(List<int>)){
                var arr = value as JsonArray;
                if(arr == null){
                    return default(T);
                }
                List<int> intList = new List<int>();
                for(int i = 0; i < arr.Count; i++){
                    intList.Add(Convert.ToInt32(arr[i]));
                }
                value = intList;
            }
            if(typeof(T) == typeof(List<string>)){
                var arr = value as JsonArray;
                if(arr == null){
                    return default(T);
                }
                List<string> strList = new List<string>();
                for(int i = 0; i < arr.Count; i++){
                    // The as-cast turns an element that isn't a string, such as a JSON number,
                    // into null instead of throwing.
                    strList.Add(arr[i] as string);
                }
                value = strList;
            }
            
            // Elements are copied as the parser produced them, without conversion.
            if(typeof(T) == typeof(List<object>)){
                var arr = value as JsonArray;
                if(arr == null){
                    return default(T);
                }
                List<object> objList = new List<object>();
                for(int i = 0; i < arr.Count; i++){
                    objList.Add(arr[i]);
                }
                value = objList;
            }
            // The dictionary branches expect an object value: the as-cast gives null otherwise,
            // and reading Keys then throws NullReferenceException.
            if(typeof(T) == typeof(Dictionary<string, double>)){
                var dict = value as IDictionary<string, object>;
                var newDict = new Dictionary<string, double>();
                // Keys are copied into a list first, so the loop indexes a fixed snapshot while it
                // reads values from dict.
                List<string> keys = new List<string>(dict.Keys);
                for(int i = 0; i < keys.Count; i++){
                    var key = keys[i];
                    newDict[key] = Convert.ToDouble(dict[key]);
                }
                value = newDict;
            }
            if(typeof(T) == typeof(Dictionary<string, int>)){
                var dict = value as IDictionary<string, object>;
                var newDict = new Dictionary<string, int>();
                List<string> keys = new List<string>(dict.Keys);
                for(int i = 0; i < keys.Count; i++){
                    var key = keys[i];
                    newDict[key] = Convert.ToInt32(dict[key]);
                }
                value = newDict;
            }
            if(typeof(T) == typeof(Dictionary<string, object>)){
                var dict = value as IDictionary<string, object>;
                // A shallow copy: the new dictionary has its own set of keys, but nested objects
                // and arrays are the same instances.
                Dictionary<string, object> newDict = new Dictionary<string, object>(dict);
                value = newDict;
            }
            return (T)value;
            
        }
        #endregion

        /// <summary>
        /// Clamps grades above MaxGrade down to MaxGrade's cost. This works when grades are keyed 1
        /// through the entry count: with grades 1 to 5 loaded, grade 8 returns grade 5's cost. A
        /// grade below the lowest key, or a gap in the keys, makes the dictionary lookup throw
        /// KeyNotFoundException.
        /// </summary>
        public double GetFragmentCostForGrade(int grade)
        {
            if(grade > MaxGrade())
            {
                return gradeFragmentCosts[MaxGrade()];
            }
            return gradeFragmentCosts[grade];
        }
        /// <summary>
        /// Counts distinct grades rather than reading the largest key, so it equals the top grade
        /// only when the keys run from 1 with no gaps.
        /// </summary>
        public int MaxGrade(){
            return gradeFragmentCosts.Count;
        }

        /// <summary>
        /// Returns the row in force at level, or (0, 1.0) before the first row; .Value is safe
        /// because ThresholdForLevel never returns null when next is false.
        /// </summary>
        public KeyValuePair<int, double> CurrentLevelCostThreshold(int level)
        {
            return ThresholdForLevel(level, levelCostThresholds).Value;
        }

        /// <summary>
        /// Returns the first row whose level is above the given one, or null once level has reached
        /// the last row.
        /// </summary>
        public KeyValuePair<int, double>? NextLevelCostThreshold(int level)
        {
            return ThresholdForLevel(level, levelCostThresholds, true);
        }

        public KeyValuePair<int, double> CurrentDamageThreshold(int level)
        {
            return ThresholdForLevel(level, damageThresholds).Value;
        }

        public KeyValuePair<int, double>? NextDamageThreshold(int level)
        {
            return ThresholdForLevel(level, damageThresholds, true);
        }

        public KeyValuePair<int, double> CurrentHealthThreshold(int level)
        {
            return ThresholdForLevel(level, healthThresholds).Value;
        }

        public KeyValuePair<int, double>? NextHealthThreshold(int level)
        {
            return ThresholdForLevel(level, healthThresholds, true);
        }

        public KeyValuePair<int, double> CurrentPlayerLevelCostThreshold(int level)
        {
            return ThresholdForLevel(level, playerLevelCostThresholds).Value;
        }

        public KeyValuePair<int, double>? NextPlayerLevelCostThreshold(int level)
        {
            return ThresholdForLevel(level, playerLevelCostThresholds, true);
        }

        public KeyValuePair<int, double> CurrentPlayerDamageThreshold(int level)
        {
            return ThresholdForLevel(level, playerDamageThresholds).Value;
        }

        public KeyValuePair<int, double>? NextPlayerDamageThreshold(int level)
        {
            return ThresholdForLevel(level, playerDamageThresholds, true);
        }

        /// <summary>
        /// Reads displayPlayerDamageThresholds, which is loaded from its own key and may hold
        /// different rows from playerDamageThresholds.
        /// </summary>
        public KeyValuePair<int, double> CurrentPlayerDamageDisplayThreshold(int level)
        {
            return ThresholdForLevel(level, displayPlayerDamageThresholds).Value;
        }

        public KeyValuePair<int, double>? NextPlayerDamageDisplayThreshold(int level)
        {
            return ThresholdForLevel(level, displayPlayerDamageThresholds, true);
        }

        /// <summary>
        /// Reads displayDamageThresholds, loaded from its own key and separate from
        /// damageThresholds.
        /// </summary>
        public KeyValuePair<int, double> CurrentDamageDisplayThreshold(int level)
        {
            return ThresholdForLevel(level, displayDamageThresholds).Value;
        }

        public KeyValuePair<int, double>? NextDamageDisplayThreshold(int level)
        {
            return ThresholdForLevel(level, displayDamageThresholds, true);
        }

        public KeyValuePair<int, double> CurrentPlayerHealthThreshold(int level)
        {
            return ThresholdForLevel(level, playerHealthThresholds).Value;
        }

        public KeyValuePair<int, double>? NextPlayerHealthThreshold(int level)
        {
            return ThresholdForLevel(level, playerHealthThresholds, true);
        }

        /// <summary>
        /// Builds a table from [level, value] rows in array order, without sorting or removing
        /// duplicates; data must not be null and every row must be an array of at least two
        /// numbers.
        /// </summary>
        private Table<int, double> LoadThresholds(JsonArray data)
        {
            var result = new Table<int, double>();
            for (int i = 0; i < data.Count; i++)
            {
                var pair = data[i] as JsonArray;
                var level = Convert.ToInt32(pair[0]);
                var threshold = Convert.ToDouble(pair[1]);
                result.Add(new KeyValuePair<int, double>(level, threshold));
            }

            return result;
        }

        /// <summary>
        /// With next false, returns the last row whose level is at or below level; with next true,
        /// returns the first row whose level is above it. For rows (10, 2.0) and (50, 3.0): level 5
        /// gives current (0, 1.0) and next (10, 2.0); level 20 gives current (10, 2.0) and next
        /// (50, 3.0); level 60 gives current (50, 3.0) and next null.
        /// </summary>
        private KeyValuePair<int, double>? ThresholdForLevel(int level, Table<int, double> table, bool next = false)
        {
            // Stands in for a row before the table's first entry, so levels below the first row,
            // and every level for an empty table, get (0, 1.0) as current.
            KeyValuePair<int, double>? prev = new KeyValuePair<int, double>(0, 1.0);
            for (int i = 0; i < table.Count; i++)
            {
                var threshold = table[i];
                // Strict less-than means a row takes effect at its own level: with the rows above,
                // level 10 gets (10, 2.0) as current and (50, 3.0) as next.
                if (level < threshold.Key)
                {
                    if (next)
                    {
                        return threshold;
                    }
                    return prev;
                }
                prev = threshold;
            }
            // Past the last row, current lookups get the last row and next lookups get null.
            return next ? null : prev;
        }

        /// <summary>
        /// Returns null for an unknown id because TryGetValue leaves the out value at its default;
        /// a null id makes the dictionary throw ArgumentNullException.
        /// </summary>
        public CombatantType GetCombatentTypeById(string id)
        {
            CombatantType type;
            combatantTypes.TryGetValue(id, out type);
            return type;
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without touching the
        /// dictionary, though the CombatantType objects are shared. The order follows the
        /// dictionary's enumeration, which isn't guaranteed to match config order.
        /// </summary>
        public List<CombatantType> GetAllCombatantTypes()
        {
            return new List<CombatantType>(combatantTypes.Values);
        }

        /// <summary>
        /// slot is a zero-based row index into slot_stage_level; an index outside 0 to NumSlots() -
        /// 1 throws ArgumentOutOfRangeException, as does the matching level lookup below.
        /// </summary>
        public int GetMinStageForSlot(int slot){
            return slotMinStages[slot];
        }

        public int GetMinLevelForSlot(int slot){
            return slotMinLevels[slot];
        }

        /// <summary>
        /// Both slot lists get one entry per row, so either count gives the number of slots.
        /// </summary>
        public int NumSlots()
        {
            return slotMinStages.Count;
        }

        /// <summary>
        /// Returns the date of the first row whose version string sorts at or after the given
        /// version, so rows should be in ascending version order. With rows "1.2" and "1.5",
        /// version "1.3" gets the "1.5" date and "1.6" gets DateTime.MaxValue. CompareTo compares
        /// strings rather than numbers, so "1.10" sorts before "1.9".
        /// </summary>
        public DateTime GetVersionExpiration(string version)
        {
            for (int i = 0; i < expiredVersions.Count; ++i)
            {
                var expiration = expiredVersions[i];
                if (version.CompareTo(expiration.Key) <= 0)
                {
                    return expiration.Value;
                }
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Scans from the last row back and returns the cap of the first row whose key is at or
        /// below prestige. With rows (0, 10) and (5, 20), prestige 3 gives 10 and prestige 7 gives
        /// 20; a prestige below every key, or an empty table, gives 0.
        /// </summary>
        public int GetPerkLevelCapForPrestige(int prestige){
            for(int i = perkLevelCapByPrestige.Count - 1; i >= 0; i--){
                var entry = perkLevelCapByPrestige[i];
                if(prestige >= entry.Key){
                    return entry.Value;
                }
            }
            return 0;
        }

        /// <summary>
        /// Uses the same backward scan, returning the bucket of the last row whose threshold is at
        /// or below amount, or null when amount is below every threshold or the table is empty.
        /// With rows (0, "low") and (100, "high"), 99.5 gives "low" and 100 gives "high".
        /// </summary>
        public string GetLiveEventBucketForValue(double amount)
        {
            for (int i = liveEventBucketThresholds.Count - 1; i >= 0; i--)
            {
                var entry = liveEventBucketThresholds[i];
                if (amount >= entry.Key)
                {
                    return entry.Value;
                }
            }
            return null;
        }
    }
}
