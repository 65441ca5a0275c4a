/*
 * Outfit power kinds, numbered implicitly from None at 0 up to SkateboardCooldownTimer at 11.
 */
#pragma warning disable 1591

public enum eOutfitPower
{
	None                 ,
	MagnetTimer,
	DoubleJumpTimer,
	ScoreMultiplierTimer,
	CoinMultiplierTimer,
	WingSuitTimer,
	SkateboardTimer,
	ManualTimer,
	ScyllaTimer,
	PointsDistance,
	PointsDuckJump,
	SkateboardCooldownTimer,
}
