/// <summary>
/// Collision cutscene kinds; None is 0 and is therefore the default value.
/// </summary>
public enum eCollisionCutsceneType
{
	None,
	Wall,
	Car,
	Train,
	Hurdle
}
