/// <summary>
/// The Facebook sign-in upsell, shown as the "FacebookUpsell" message.
/// </summary>
public class FacebookUpsell : FacebookUpsellBase<FacebookUpsell>
{
    protected override string m_ScreenName { get { return "FacebookUpsell"; } }
}
