using FishNet.Managing;
using FishNet.Transporting;
using TMPro;
using UnityEngine;

public class CanvasConnect : MonoBehaviour
{
    /// <summary>
    /// Kept as the name when the input field is blank or only whitespace.
    /// </summary>
    private string _savedUsername = "player"; 
    public GameObject label;
    private NetworkManager _networkManager;

    private void Awake()
    {
        _networkManager = FindFirstObjectByType<NetworkManager>();
    }

    public void ConnectToClient()
    {
        TMP_InputField inputField = label.GetComponent<TMP_InputField>();
        
        if (inputField == null)
        {
            Debug.LogError("TMP_InputField component missing from label GameObject!");
            return;
        }
        
        if (_networkManager == null)
        {
            Debug.LogError("Couldn't find network manager in the scene.");
            return;
        }

        // add the name in case the person doesn't click on the input field
        if (!string.IsNullOrWhiteSpace(inputField.text))
        {
            _savedUsername = inputField.text;
        }
        // Subscribe before starting the connection so the Started state change is not missed.
        _networkManager.ClientManager.OnClientConnectionState += OnClientConnectionState;
        _networkManager.ClientManager.StartConnection();
        // Hiding this panel does not remove the handler, which stays subscribed until Started
        // arrives.
        gameObject.SetActive(false);
    }

    // the weird checks abt if we are connected then auth packet is because the client needs to wait till it IS connected to send a broadcast to it
    private void OnClientConnectionState(ClientConnectionStateArgs args)
    {
        if (args.ConnectionState == LocalConnectionState.Started)
        {
            // send username
            NameAuthBroadcast authMsg = new NameAuthBroadcast
            {
                username = _savedUsername
            };
            // The server rejects blank names, and this value is never blank, so the name check
            // passes.
            _networkManager.ClientManager.Broadcast(authMsg);
            // unbind the event so it doesn't trigger multiple times
            _networkManager.ClientManager.OnClientConnectionState -= OnClientConnectionState;
        }
    }
}
