/*
 * Declares a gifts social page with no members of its own, so its behaviour comes from
 * SocialPageBase.
 */
using FuzzNetClient;
using FuzzNetClient.HugoTrollRace2.LeaderboardOverride;
using FuzzNetClient.Leaderboards.Standard;
using FuzzNetClient.Building.Instance.Count.TotalCount;
using System;
using UnityEngine;
using RalraNex;
using Funfair;
using Building = Farm.Building;
using Random = UnityEngine.Random;
using Global = Farm.Global;

public class GiftsSocialPage : SocialPageBase
{
}
