/// <summary>
/// Marks a connection end as input or output; Input, at 0, is the default.
/// </summary>
public enum TrackConnectionDirection
{
	Input                ,
	Output
}
