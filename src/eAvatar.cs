public enum eAvatar
{
	/// <summary>
	/// None is -1, so default(eAvatar) is Miderel (0), not None.
	/// </summary>
	None                 = -1,
	Miderel                 = 0,
	Hugolina             = 1
}
