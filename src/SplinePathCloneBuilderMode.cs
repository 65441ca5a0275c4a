/// <summary>
/// Two cloning modes; CloneIndividual, at 0, is the default value.
/// </summary>
public enum SplinePathCloneBuilderMode
{
	CloneIndividual      ,
	CloneGroup
}
