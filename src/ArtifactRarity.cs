/// <summary>
/// Rarity tiers from the most to the least common; the order matches the drop-rate indices.
/// </summary>
public enum ArtifactRarity
{
    Common,
    Uncommon,
    Rare,
    Legendary,
}
