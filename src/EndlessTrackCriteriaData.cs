using System;

/// <summary>
/// Which sections may start a run or a theme: count sections, obstacle-free ones if asked.
/// </summary>
[Serializable]
public class EndlessTrackCriteriaData
{
    public int count = 2;
    public bool obstacleFree = true;

    public bool Accepts(EndlessTheme.Section lSection)
    {
        return !obstacleFree || lSection.items.TrueForAll(i => i.kind != EndlessTrackNode.kLow && i.kind != EndlessTrackNode.kHigh && i.kind != EndlessTrackNode.kBlock);
    }
}
