/// <summary>
/// Only nests IValidatable, an interface whose single member is the parameterless RunValidation.
/// </summary>
public static class ValidationUtility
{
    public interface IValidatable
    {
        void RunValidation();
    }
}
