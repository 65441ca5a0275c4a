using FuzzNetClient;
using UnityEngine;

/// <summary>
/// Base of the social pages. Showing the page shows the loading indicator, then OnConnected runs
/// once the player is signed in to Facebook (again when the connection comes back while the page
/// is open); otherwise the error text shows.
/// </summary>
public class SocialPageBase : UIScreen
{
    public FFGrid m_FFGrid;
    public GameObject m_ListTemplate;
    public GameObject m_DragControll;
    public UITable m_ItemTable;
    public GameObject m_LoadingIndicator;
    public UILabel m_ErrorLabel;

    public override void Start()
    {
        base.Start();
        ConnectivityMonitor.Primary.OnConnectionUp += (lFuzzNetter) =>
        {
            if (IsScreenActive)
            {
                _TryConnect();
            }
        };
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        _TryConnect();
    }

    void _TryConnect()
    {
        m_LoadingIndicator.SetActive(true);
        m_DragControll.SetActive(false);
        m_ErrorLabel.gameObject.SetActive(false);

        if (FacebookLoginManager.Instance.IsLoggedIn())
        {
            OnConnected();
        }
        else
        {
            _DisplayError(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Facebook));
        }
    }

    protected virtual void OnConnected()
    {
    }

    public void _DisplayError(string lMessage)
    {
        m_LoadingIndicator.SetActive(false);
        m_ErrorLabel.gameObject.SetActive(true);
        m_ErrorLabel.text = lMessage;
    }
}
