/// <summary>
/// Skateboard powers numbered 0 to 10; the trailing __END implicitly takes the value 11.
/// </summary>
public enum eSkateboardPower
{
    None = 0,
    TrailEffect = 1,
    Magnet = 2,
    Invincibility = 3,
    ComboMultiplier = 4,
    GrindRecharging = 5,
    ScyllaTimer = 6,
    JumpHeight = 7,
    SpeedBoost = 8,
    CoinMultiplier = 9,
    Teleport = 10,

	__END

}
