/// <summary>
/// Two distance measures; RawDistance, with value 0, is the default.
/// </summary>
public enum eDistanceType
{
	RawDistance,
	DifficultyDistance,
}
