/// <summary>
/// Detail level for track models; any level but Fantastic strips their Decoration child.
/// </summary>
public enum DecorationLevel
{
    Fantastic,
    Reduced
}
