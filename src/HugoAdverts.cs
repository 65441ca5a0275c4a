using System;
using UnityEngine;
using BrivaRo.Adverts;

/// <summary>
/// The game's front for the advert service: each place in the game that shows adverts is a sector.
/// </summary>
public class HugoAdverts : SingletonMonoBehaviour<HugoAdverts>
{
    public enum AdSector
    {
        DOUBLE_VIDEO = 0,
    }

    public bool isTakeoverAdActive
    {
        get { return AdvertPlayer.IsPlaying; }
    }

    public bool IsAdSectorAvailable(AdSector lSector)
    {
        return AdvertPlayer.IsAvailable(lSector.ToString());
    }

    public void DisplayAdvert(AdSector lSector, Action<AdvertDisplayResult> lCallback)
    {
        AdvertPlayer.Play(lSector.ToString(), lCallback);
    }
}
