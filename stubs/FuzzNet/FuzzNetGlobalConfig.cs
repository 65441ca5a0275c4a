// Stand-in for the FuzzNet client SDK: the remote key/value configuration behind the game's global config.
using System.Collections.Generic;
using FuzzNetClient;
using FuzzNetClient.Core;
using UnityEngine;

/// <summary>
/// Fetches the config key/values each time the connection comes up. ConfigKeyValues stays null until the
/// first answer.
/// </summary>
public class FuzzNetGlobalConfig<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
{
    Dictionary<string, object> m_ConfigKeyValues;

    protected virtual Dictionary<string, object> ConfigKeyValues
    {
        get { return m_ConfigKeyValues; }
        set { m_ConfigKeyValues = value; }
    }

    protected virtual void OnConfigKeyValuesUpdated()
    {
    }

    public override void Awake()
    {
        base.Awake();
        ConnectivityMonitor.Primary.OnConnectionUp += RequestConfig;
    }

    void RequestConfig(AuthenticatedFuzzNetter lFuzzNetter)
    {
        GetGlobalConfig lRequest = new GetGlobalConfig();
        lFuzzNetter.Send(lRequest);
        lRequest.fuzznetRequestCompleteCallback = OnConfigReceived;
    }

    void OnConfigReceived(FuzzNetRequest lRequest)
    {
        if (lRequest.fuzznetError != null)
        {
            Debug.LogWarning("[GlobalConfig] Could not get the config: " + lRequest.fuzznetError.message);
            return;
        }
        ConfigKeyValues = ((GetGlobalConfigResponse)lRequest.fuzznetResponse).KeyValues;
        Debug.Log("[GlobalConfig] " + ConfigKeyValues.Count + " key-values from the server");
        OnConfigKeyValuesUpdated();
    }
}
