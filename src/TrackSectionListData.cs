using System;

/// <summary>
/// Section names, laid in order (the tutorial run).
/// </summary>
[Serializable]
public class TrackSectionListData
{
    public string[] sections = { "Hurdles", "Arches", "Wall" };
}
