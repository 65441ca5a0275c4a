/*
 * Declares a gift box reward screen that adds nothing to UIScreen.
 */
using System;
using Funfair;
using FuzzNetClient.HugoTrollRace2.RewardGift;
using Feedback;
using RalraNex;
using UnityEngine;
using Object = UnityEngine.Object;

public class GiftBoxRewardPage : UIScreen
{
}
