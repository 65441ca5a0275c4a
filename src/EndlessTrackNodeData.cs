/// <summary>
/// Plain data holder with a single endless theme descriptor and no behaviour of its own.
/// </summary>
public class EndlessTrackNodeData
{
    public EndlessThemeDescriptor themeDescriptor;
}
