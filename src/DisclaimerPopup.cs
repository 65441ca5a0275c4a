/*
 * Disclaimer screen, which adds only its name to the shared screen behaviour.
 */
using UnityEngine;

public class DisclaimerPopup : UISingletonScreen<DisclaimerPopup> 
{
    protected override string m_ScreenName { get { return "Disclaimer"; } }

}
