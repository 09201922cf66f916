/*
 * Builds weighted loot tables one CSV row at a time, reading the weight column named by the
 * table's header and storing a running total in each entry. Random rolls a number up to the total
 * and returns the first entry whose running total reaches the roll. Invalid rows are dropped; in
 * the editor they are collected into one message that PrintWarnings logs.
 */
using UnityEngine;
using System;
using IdleEngine.Modules;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PlayFab.Json;
using System.Globalization;

public struct Loot
{
	public LootType type;
	public string name;
	public int quantity;
	/// <summary>
	/// This is the sum of the weights of all stored entries up to and including this one.
	/// </summary>
	public float accumulatedWeight;

	public Loot(LootType type, string name, int quantity, float accumulatedWeight) {
		this.type = type;
		this.name = name;
		this.quantity = quantity;
		this.accumulatedWeight = accumulatedWeight;
	}

	public override string ToString()
	{
		return string.Format("{0} ({1}) x{2}, weight {3}", name, type, quantity, accumulatedWeight);
	}
	
	// Is this loot something we want to stow in a loot table?
	public bool IsValid()
	{
		switch (type)
		{
		case LootType.Shard:
		case LootType.Wrestler:
			// Shard and wrestler loot is valid only when a teammate with that identifier exists.
			return TeammateManager.instance.TeammateForIdentifier(name) != null; // Does teammate identifier exist within json?
		default:
			return true;
		}
	}
}

public class LootTable
{
	private List<Loot> _loot = new List<Loot>();
	private string _weightHeader;
	private StringBuilder _invalidLootMessage;
	
	public LootTable(string weightHeader)
	{
		_weightHeader = weightHeader;
	}

	public void ProcessLine(LootType type, string name, int quantity, Dictionary<string, string> weights)
	{
		if (!weights.ContainsKey(_weightHeader))
			throw new ArgumentException("loot.csv does not have header " + _weightHeader);

		// Parsing with the invariant culture reads "0.5" with a dot whatever the device locale.
		float weight = float.Parse(weights[_weightHeader], CultureInfo.InvariantCulture);
		// A zero-weight row adds no entry, so it can never be rolled.
		if (weight == 0)
			return;

		if (_loot.Count != 0)
			weight += _loot.Last().accumulatedWeight;

		Loot loot = new Loot(type, name, quantity, weight);

		// An invalid row is not added, so its weight never enters the running total.
		if (loot.IsValid())
			_loot.Add(loot);
		else if (Application.isEditor)
		{
			// Track invalid loot in loot table to report at runtime
			if (_invalidLootMessage == null)
			{
				_invalidLootMessage = new StringBuilder();
				_invalidLootMessage.AppendFormat("<size=18><color=red><b>INVALID LOOT IN TABLE {0}:</b></color></size>", _weightHeader);
			}

			_invalidLootMessage.AppendFormat("\t{0} {1}", loot.type, loot.name);
		}
	}

	public void PrintWarnings()
	{
		if (_invalidLootMessage != null)
		{
			TLDebug.LogWarning(_invalidLootMessage.ToString());
			// Clearing the message makes each batch of warnings print once.
			_invalidLootMessage = null;
		}
	}

	public Loot Random()
	{
		// With totals 2, 5 and 10, a roll of 4.2 passes 2 and stops at 5, so the second entry is
		// returned.
		float roll = UnityEngine.Random.Range(0f, _loot.Last().accumulatedWeight);
		for (int i = 0; i < _loot.Count; ++i)
		{
			if (roll <= _loot[i].accumulatedWeight)
				return _loot[i];
		}

		TLDebug.LogError("Something went wrong with loot table " + _weightHeader);
		return _loot[0];
	}

	public List<Loot> GetPossibleLoot()
	{
		// Returns a new list, so callers cannot change the table's own list.
		return new List<Loot>(_loot);
	}
}
