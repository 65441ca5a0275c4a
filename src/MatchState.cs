/// <summary>
/// HasSymbolAndMatch equals HasSymbol and HasMatch OR'd together, though the enum has no Flags
/// attribute.
/// </summary>
internal enum MatchState
{
	HasSymbol            = 1,
	HasMatch             = 2,
	HasSymbolAndMatch    = 3
}
