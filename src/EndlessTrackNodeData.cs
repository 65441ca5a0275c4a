public class EndlessTrackNodeData
{
    public EndlessThemeDescriptor themeDescriptor;
    public EndlessTheme.Section section;
}
