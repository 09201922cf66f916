/// <summary>
/// What a loot entry grants; loot tables and saves name these by their text.
/// </summary>
public enum LootType
{
    Teammate,
    Wrestler,
    Team,
    Shard,
    Perk,
    Attire,
    HardCurrency,
    SoftCurrency,
    OtherCurrency,
}
