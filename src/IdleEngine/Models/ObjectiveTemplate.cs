/*
 * Describes one kind of objective: its type, a target range from min to max, a specifier, and how
 * to make its reward. Objectives call RandomDelta to pick a target within the range along with a
 * difficulty label, and RollLoot to create their reward when first assigned. Only type and
 * specifier are saved, so a template rebuilt from a dictionary has a zero range and no reward
 * fields.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Modules;
using UnityEngine;

namespace IdleEngine.Models
{
	public struct ObjectiveTemplate
	{
		/// <summary>
		/// Static, so one generator serves every template value.
		/// </summary>
		private static readonly System.Random _random = new System.Random();

		private const string TYPE_KEY = "template_type";
		private const string SPECIFIER_KEY = "template_specifier";

		public string type;

		public double min;
		public double max;

		public string specifier;

		public string rewardKind;
		public string rewardIdentifier;
		public int rewardAmount;

		public ObjectiveTemplate(string type, double min, double max, string specifier,
			string rewardKind, string rewardIdentifier, int rewardAmount)
		{
			this.type = type;

			this.min = min;
			this.max = max;

			this.specifier = specifier;

			this.rewardKind = rewardKind;
			this.rewardIdentifier = rewardIdentifier;
			this.rewardAmount = rewardAmount;
		}

		public ObjectiveTemplate(IDictionary<string, object> serialized, out bool success)
		{
			success = true;
			// success is the AND of both lookups: one missing key makes it false, but the other
			// field is still read.
			success &= ObjectiveManager.Deserialize(serialized, TYPE_KEY, out type);
			success &= ObjectiveManager.Deserialize(serialized, SPECIFIER_KEY, out specifier);

			min = 0;
			max = 0;

			rewardKind = null;
			rewardIdentifier = null;
			rewardAmount = 0;
		}

		public double RandomDelta(out Objective.DifficultyBucket difficulty)
		{
			double randomMultiplier = _random.NextDouble();

			// Equal bounds give NoRandomness; otherwise one draw sets both the bucket and the
			// value, e.g. min 10, max 40, draw 0.5 gives Medium and 25.
			if (min == max)
			{
				difficulty = Objective.DifficultyBucket.NoRandomness;
			}
			else if (randomMultiplier < 0.3333333333333333)
			{
				difficulty = Objective.DifficultyBucket.Easy;
			}
			else if (randomMultiplier < 0.6666666666666666)
			{
				difficulty = Objective.DifficultyBucket.Medium;
			}
			else
			{
				difficulty = Objective.DifficultyBucket.Hard;
			}

			return min + randomMultiplier * (max - min);
		}

		public Loot RollLoot()
		{
			// Pack rewards roll the table named by rewardIdentifier once and take its first
			// result; other kinds must name a LootType or Enum.Parse throws.
			if (rewardKind == "Pack")
			{
				if (rewardAmount > 1)
				{
					Debug.LogErrorFormat("Data says to roll {0} loot on table {1}, but only 1 roll at a time is supported", rewardAmount, rewardIdentifier);
				}
				Loot[] rolled = LootTableManager.instance.RollLoot(rewardIdentifier, 1, false);
				return rolled[0];
			}
			else
			{
				LootType type = (LootType)Enum.Parse(typeof(LootType), rewardKind);
				return new Loot(type, rewardIdentifier, rewardAmount, 0);
			}
		}

		public Dictionary<string, object> Save()
		{
			return new Dictionary<string, object>
			{
				{TYPE_KEY, type},
				{SPECIFIER_KEY, specifier}
			};
		}

		public override string ToString()
		{
			return string.Format("Type {0}, specifier {1}", type, specifier);
		}
	}
}
