/*
 * Update prompt shown through the message manager. Its five texts are fetched from the server in
 * the current language each time a message is set up. ReadyToDisplayMessage returns gotText, which
 * the request callback sets, so the prompt is held back until the labels are filled. The update
 * button reuses the rate screen's store URL.
 */
using UnityEngine;

public class UpdateAvailablePopup : UISingletonScreen<UpdateAvailablePopup>, MessageScreens.IMessage
{
    public UILabel title;
    public UILabel content1;
    public UILabel content2;
    public UILabel content3;
    public UILabel content4;

    private bool gotText = false;

    protected override string m_ScreenName
    {
        get
        {
            return "UpdateAvailable";
        }
    }

    public void OnUpdateClicked()
    {
        // Opens the same store page as the rate screen's yes answer.
        UISingletonScreen<RateMeScreen>.Instance.OpenAppStoreURL();
    }

    public void OnTestMessage(out object pMessageData)
    {
        pMessageData = null;
    }

    public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
    {
        // Blanked and not ready until the new request's text arrives, so a pending or failed request
        // shows neither an earlier message's text nor blank labels.
        gotText = false;
        title.text = string.Empty;
        content1.text = string.Empty;
        content2.text = string.Empty;
        content3.text = string.Empty;
        content4.text = string.Empty;

        // Get the required text from the server
        FuzzNetClient.Localisation.Core.GetLocalisedStrings getReq = new FuzzNetClient.Localisation.Core.GetLocalisedStrings
        {
            StringNames = new string[]
                {
                    "UpdateAvailable_Title",
                    "UpdateAvailable_1",
                    "UpdateAvailable_2",
                    "UpdateAvailable_3",
                    "UpdateAvailable_4",
                },
            LanguageCode = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisationAs2CharCode(),
            fuzznetRequestCompleteCallback = lReq =>
            {
                if (lReq.fuzznetError != null)
                {                   
                    // Logs the failure and returns early, so gotText stays false and the prompt is
                    // not offered for this setup.
                    MoonBug.LogWarning("[UpdateAvailablePopup]Error getting friend strings: " + lReq.fuzznetError.message, false);
                    return;
                }

                gotText = true;

                FuzzNetClient.Localisation.Core.GetLocalisedStringsResponse resp = lReq.fuzznetResponse as FuzzNetClient.Localisation.Core.GetLocalisedStringsResponse;
                title.text = FindStringInResponse(resp, "UpdateAvailable_Title");
                content1.text = FindStringInResponse(resp, "UpdateAvailable_1");
                content2.text = FindStringInResponse(resp, "UpdateAvailable_2");
                content3.text = FindStringInResponse(resp, "UpdateAvailable_3");
                content4.text = FindStringInResponse(resp, "UpdateAvailable_4");
            },
        };
        // Send returns before the text arrives, so MessageSetup finishes with the labels blank and
        // relies on the manager checking ReadyToDisplayMessage again.
        SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(
            getReq,
            new FuzzNetClient.BasicFuzzNetter.Options() { networkErrorAsFuzzNetError = true  }
            );
    }

    // -------------------------------------------------------------------------
    public void OnMessageManagerWillShow() { }

    // -------------------------------------------------------------------------
    string FindStringInResponse(FuzzNetClient.Localisation.Core.GetLocalisedStringsResponse response, string stringName)
    {
        // StringNames and Values are read as parallel arrays; a name the response lacks gives an
        // empty string, so its label stays blank.
        for (int i = 0; i < response.StringNames.Length; i++)
        {
            if (response.StringNames[i] == stringName)
                return response.Values[i];
        }

        return string.Empty;
    }

    public bool ReadyToDisplayMessage()
    {
        // True only after the latest request succeeded; MessageSetup resets it for each new
        // request.
        return gotText;
    }

    bool MessageScreens.IMessage.IsScreenActive
    {
        get
        {
            return IsScreenActive;
        }
    }
}
