/// <summary>
/// What a loot entry grants; loot tables and saves name these by their text. A whole teammate card
/// goes by three names in the code (Teammate, Wrestler, Team), all one kind.
/// </summary>
public enum LootType
{
    Teammate,
    Wrestler = Teammate,
    Team = Teammate,
    Shard,
    Perk,
    Attire,
    HardCurrency,
    SoftCurrency,
    OtherCurrency,
}
