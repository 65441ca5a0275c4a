namespace MysteryBox
{
    /// <summary>
    /// Remote config names its boxes "MysteryBox_" + these names; the values must stay 0..n-1.
    /// </summary>
    public enum EMysteryBoxType
    {
        Tier0,
        Tier1,
        Tier2,
        Tier3
    }
}
