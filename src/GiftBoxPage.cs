/*
 * Declares a singleton gift box screen with no members of its own.
 */
using FuzzNetClient;
using FuzzNetClient.HugoTrollRace2.LeaderboardOverride;
using Funfair;
using UnityEngine;
using RalraNex;

public class GiftBoxPage : UISingletonScreen<GiftBoxPage>
{
}
