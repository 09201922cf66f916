/*
 * Tracks one assigned goal: its reward loot, its story index, and when it was assigned, first
 * viewed and completed, each stamped in both real UTC time and seconds played. A new objective
 * (saved is null) rolls loot from its template and stamps the assignment times. A restored one
 * reads every field back from the dictionary, falling back to the current time where assignment
 * stamps are missing. Subclasses supply the current and target amounts and call Complete, which
 * stamps completion and tells ObjectiveManager; Claim then grants the loot, reports bucketed
 * durations to analytics and tells the manager again. Save writes every key the constructor reads
 * except the legacy completed flag, on top of the template's own dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine;

namespace IdleEngine.Models
{
	public abstract class Objective
	{
		private const string LOOT_TYPE_KEY = "loot_type";
		private const string LOOT_ID_KEY = "loot_id";
		private const string LOOT_AMOUNT_KEY = "loot_amount";
		private const string STORY_INDEX_KEY = "story_index";

		private const string ASSIGNED_UTC_KEY = "assigned_utc";
		private const string FIRST_VIEWED_UTC_KEY = "first_viewed_utc";
		private const string COMPLETED_UTC_KEY = "completed_utc";

		private const string ASSIGNED_GAME_TIME_KEY = "assigned_game";
		private const string FIRST_VIEWED_GAME_TIME_KEY = "first_viewed_game";
		private const string COMPLETED_GAME_TIME_KEY = "completed_game";

		private const string DIFFICULTY_KEY = "difficulty";

		/// <summary>
		/// Legacy key that is only read; Save never writes it, so it can appear only in older saved
		/// data.
		/// </summary>
		private const string COMPLETED_KEY_DEPRECATED = "completed";

		public readonly ObjectiveTemplate template;
		public readonly Loot loot;

		/// <summary>
		/// Equals the -1 the constructor assigns when saved data has no story index.
		/// </summary>
		public const int RANDOM_OBJECTIVE_STORY_INDEX = -1;

		private readonly int _storyIndex;

		/// <summary>
		/// Real-time stamps from BackendManager.GetTime; a default DateTime in the viewed field
		/// means not yet viewed, which OnViewed tests.
		/// </summary>
		private readonly DateTime _assignedUTCTime;
		private DateTime _firstViewedUTCTime;
		private DateTime _completedUTCTime;

		/// <summary>
		/// Seconds played from AchievementManager at each event; zero means the event hasn't
		/// happened, and completed tests _completedGameTime &gt; 0.
		/// </summary>
		private readonly double _assignedGameTime;
		private double _firstViewedGameTime;
		private double _completedGameTime;

		public enum DifficultyBucket
		{
			NoRandomness,
			Easy,
			Medium,
			Hard,
		}
		/// <summary>
		/// Subclasses set this when they roll a target, and restore reads it back; otherwise it
		/// keeps the enum default, NoRandomness.
		/// </summary>
		protected DifficultyBucket _difficulty;

		public Objective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
		{
			this.template = template;

			// The storyIndex argument is used only on this path; a restored objective reads its
			// index from the dictionary instead.
			if (saved == null)
			{
				loot = template.RollLoot();
				_storyIndex = storyIndex;

				_assignedUTCTime = BackendManager.instance.GetTime();
				_assignedGameTime = AchievementManager.instance.GetSecondsPlayed();
			}
			else
			{
				string lootType;
				ObjectiveManager.Deserialize(saved, LOOT_TYPE_KEY, out lootType);
				string lootName;
				ObjectiveManager.Deserialize(saved, LOOT_ID_KEY, out lootName);
				int lootQuantity;
				ObjectiveManager.Deserialize(saved, LOOT_AMOUNT_KEY, out lootQuantity);
				// A missing type or id, or a zero quantity, skips the assignment and leaves loot
				// at its default value.
				if (string.IsNullOrEmpty(lootType) || string.IsNullOrEmpty(lootName) || lootQuantity == 0)
				{
					Debug.LogWarning("Loot not saved.  This objective will have no reward");
				}
				else
				{
					// Enum.Parse throws if the saved string is not a LootType name.
					loot = new Loot((LootType)Enum.Parse(typeof(LootType), lootType), lootName, lootQuantity, 0);
				}

				if (!ObjectiveManager.Deserialize(saved, STORY_INDEX_KEY, out _storyIndex))
				{
					_storyIndex = -1;
				}

				// A missing or unparsable assignment time falls back to now, so later durations
				// are measured from load time.
				if (!DeserializeDateTime(saved, ASSIGNED_UTC_KEY, out _assignedUTCTime))
				{
					_assignedUTCTime = BackendManager.instance.GetTime();
				}

				// Absent viewed or completed stamps stay default, which reads as not yet happened.
				DeserializeDateTime(saved, FIRST_VIEWED_UTC_KEY, out _firstViewedUTCTime);
				DeserializeDateTime(saved, COMPLETED_UTC_KEY, out _completedUTCTime);

				if (!ObjectiveManager.Deserialize(saved, ASSIGNED_GAME_TIME_KEY, out _assignedGameTime))
				{
					_assignedGameTime = AchievementManager.instance.GetSecondsPlayed();
				}

				ObjectiveManager.Deserialize(saved, FIRST_VIEWED_GAME_TIME_KEY, out _firstViewedGameTime);
				ObjectiveManager.Deserialize(saved, COMPLETED_GAME_TIME_KEY, out _completedGameTime);

				int difficulty;
				ObjectiveManager.Deserialize(saved, DIFFICULTY_KEY, out difficulty);
				// Cast directly, so the stored int must match the enum order (0 is NoRandomness).
				_difficulty = (DifficultyBucket)difficulty;

				bool completed;
				// The test is on whether the key was found, not its value, so any save carrying
				// the legacy key is stamped completed at load time.
				if (ObjectiveManager.Deserialize(saved, COMPLETED_KEY_DEPRECATED, out completed))
				{
					_completedUTCTime = BackendManager.instance.GetTime();
					_completedGameTime = AchievementManager.instance.GetSecondsPlayed();
				}
			}
		}

		/// <summary>
		/// Completion depends only on game time being positive; the UTC stamp plays no part.
		/// </summary>
		public bool completed
		{
			get { return _completedGameTime > 0; }
		}

		public virtual bool showTrueReward
		{
			get { return true; }
		}

		/// <summary>
		/// Returns false with a default DateTime when the key is missing; otherwise TryParse's
		/// result, which also leaves a default date on failure.
		/// </summary>
		private bool DeserializeDateTime(IDictionary<string, object> saved, string key, out DateTime date)
		{
			string rawSavedDate;
			if (!ObjectiveManager.Deserialize(saved, key, out rawSavedDate))
			{
				date = new DateTime();
				return false;
			}

			return DateTime.TryParse(rawSavedDate, out date);
		}

		/// <summary>
		/// Subclasses call this when their target is met; overrides must call the base so the
		/// stamps and the manager notification still happen.
		/// </summary>
		protected virtual void Complete()
		{
			_completedUTCTime = BackendManager.instance.GetTime();
			_completedGameTime = AchievementManager.instance.GetSecondsPlayed();
			ObjectiveManager.instance.ObjectiveCompleted(this);
		}

		/// <summary>
		/// Only the first call sets each stamp; later views leave them as they are.
		/// </summary>
		public void OnViewed()
		{
			if (_firstViewedUTCTime == default(DateTime))
			{
				_firstViewedUTCTime = BackendManager.instance.GetTime();
			}

			if (_firstViewedGameTime == 0)
			{
			  _firstViewedGameTime = AchievementManager.instance.GetSecondsPlayed();
			}
		}

		public void Claim()
		{
			// Loot with zero quantity grants nothing; otherwise it is handed to RigOneLoot and the
			// "shard_25_pack" table is rolled once.
			if (loot.quantity > 0)
			{
				LootTableManager.instance.RigOneLoot(loot);
				
                LootTableManager.instance.RollLoot("shard_25_pack", 1, true);
            }

			// An objective never viewed keeps the default first-viewed stamp, so the first
			// real-time difference is hugely negative (bucket A) and the second hugely positive
			// (bucket J).
			AnalyticsManager.instance.TagEvent(
				"Objective Claimed",
				new Dictionary<string, object>
				{
					{"Story progression index", _storyIndex},
					{"Type", GetLocalizationIdentifier()},
					{"Reward type", loot.type},

					{"Real time from assigned to first viewed", AnalyticsTimeBucket((_firstViewedUTCTime - _assignedUTCTime).TotalSeconds)},
					{"Real time from first viewed to completed", AnalyticsTimeBucket((_completedUTCTime - _firstViewedUTCTime).TotalSeconds)},
					{"Real time from completed to collected", AnalyticsTimeBucket((BackendManager.instance.GetTime() - _completedUTCTime).TotalSeconds)},

					{"Game time from assigned to first viewed", AnalyticsTimeBucket(_firstViewedGameTime - _assignedGameTime)},
					{"Game time from first viewed to completed", AnalyticsTimeBucket(_completedGameTime - _firstViewedGameTime)},
					{"Game time from completed to collected", AnalyticsTimeBucket(AchievementManager.instance.GetSecondsPlayed() - _completedGameTime)},

					{"Difficulty", _difficulty.ToString()},
				});

			ObjectiveManager.instance.ObjectiveClaimed(this);
		}

		/// <summary>
		/// Letters sort in duration order and each threshold is an exclusive upper bound: 599
		/// seconds gives "B: &lt;10m", 600 gives "C: &lt;1h", and any negative value gives A.
		/// </summary>
		private string AnalyticsTimeBucket(double seconds)
		{
			if (seconds < 60)
			{
				return "A: <1m";
			}
			else if (seconds < 600)
			{
				return "B: <10m";
			}
			else if (seconds < 3600)
			{
				return "C: <1h";
			}
			else if (seconds < 4 * 3600)
			{
				return "D: <4h";
			}
			else if (seconds < 12 * 3600)
			{
				return "E: <12h";
			}
			else if (seconds < 24 * 3600)
			{
				return "F: <1d";
			}
			else if (seconds < 2 * 24 * 3600)
			{
				return "G: <2d";
			}
			else if (seconds < 3 * 24 * 3600)
			{
				return "H: <3d";
			}
			else if (seconds < 7 * 24 * 3600)
			{
				return "I: <1w";
			}
			else
			{
				return "J: >1w";
			}
		}

		/// <summary>
		/// Starts from the template's type and specifier so the template's dictionary constructor
		/// can read them back; Dictionary.Add throws if a key here clashes with one already
		/// present.
		/// </summary>
		public virtual Dictionary<string, object> Save()
		{
			Dictionary<string, object> serialized = template.Save();
			serialized.Add(LOOT_TYPE_KEY, loot.type.ToString());
			serialized.Add(LOOT_ID_KEY, loot.name);
			serialized.Add(LOOT_AMOUNT_KEY, loot.quantity);
			serialized.Add(STORY_INDEX_KEY, _storyIndex);
			// UTC stamps are stored as invariant-culture strings; unset ones are written as the
			// default DateTime.
			serialized.Add(ASSIGNED_UTC_KEY, _assignedUTCTime.ToString(CultureInfo.InvariantCulture));
			serialized.Add(FIRST_VIEWED_UTC_KEY, _firstViewedUTCTime.ToString(CultureInfo.InvariantCulture));
			serialized.Add(COMPLETED_UTC_KEY, _completedUTCTime.ToString(CultureInfo.InvariantCulture));
			serialized.Add(ASSIGNED_GAME_TIME_KEY, _assignedGameTime);
			serialized.Add(FIRST_VIEWED_GAME_TIME_KEY, _firstViewedGameTime);
			serialized.Add(COMPLETED_GAME_TIME_KEY, _completedGameTime);
			serialized.Add(DIFFICULTY_KEY, (int)_difficulty);
			return serialized;
		}

		/// <summary>
		/// Completed objectives report 1 whatever the amounts; otherwise current divided by target,
		/// unclamped: 3 of 4 gives 0.75, and a target of 0 gives infinity or NaN.
		/// </summary>
		public float Progress()
		{
			return (completed ? 1 :(float)( GetCurrentAmount() / GetAmount()));
		}

		public string GetNameTerm()
		{
			return "Config/Objectives/Name/" + GetLocalizationIdentifier();
		}

		public string GetDescriptionTerm()
		{
			// The plural form is chosen by the target amount.
			return StringFormatter.GetTermForPlural("Config/Objectives/Description/" + GetLocalizationIdentifier(), GetAmount());
		}

		protected virtual string GetLocalizationIdentifier()
		{
			return template.type;
		}

		public abstract double GetCurrentAmount ();

		public abstract double GetAmount ();

		public virtual string GetTarget()
		{
			return string.Empty;
		}

		public override string ToString()
		{
			return string.Format("Objective type {0}, template {1}", GetType().ToString(), template.ToString());
		}
	}
}
