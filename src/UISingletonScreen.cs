/// <summary>
/// Instance is the live screen of type T, set in Awake: screens start active for that reason.
/// </summary>
public class UISingletonScreen<T> : UIScreen where T : class
{
    public static T Instance { get; private set; }

    protected void Awake()
    {
        Instance = this as T;
    }
}
