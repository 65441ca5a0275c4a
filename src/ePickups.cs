/*
 * Pickup kinds where value 2 is unused; implicit values continue from each explicit one, so Magnet
 * is 4.
 */
#pragma warning disable 1591

public enum ePickups
{
	None                 ,
	
	Miderel                 ,
	
	Trollcopter          = 3,
	Magnet               ,
	ScoreMultiplier      ,
	CoinMultiplier       ,
	Invincibility        ,
	BoostStart           ,

	// Coins
	Coin                 ,
	CoinJump             ,
	CoinBag              ,

	DoubleJump           ,
	
	// spacer position 13/14
	MysteryBox           = 15,
	LetterPickup         ,
	Token                ,
	Gem                  ,
	ScoreBoost           ,
	CointRing            ,
	GiftDice             ,

	/// <summary>
	/// _END is 22, one past GiftDice, and not a count of members.
	/// </summary>
	_END
}
