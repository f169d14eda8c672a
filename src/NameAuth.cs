using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Authenticating;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

// fella handles all da name packets
// server side we need to send out new connections to everyone
public class NameAuth : Authenticator // is a inheritable-bro from Authenticator class
{
    public override event Action<NetworkConnection, bool> OnAuthenticationResult; // tell list server it can add new client
    /// <summary>
    /// Maps client id to trimmed name and is read by Spawner and PlayerMovement. Entries are
    /// written on approval and never removed here.
    /// </summary>
    public static readonly Dictionary<int, string> CachedClientNames = new();

    private void Awake()
    {
        if (base.NetworkManager != null) {
            // The name packet is what authenticates the client. Without requireAuthentication
            // false it would be dropped before approval.
            base.NetworkManager.ServerManager.RegisterBroadcast<NameAuthBroadcast>(OnServerNameAuthBroadcast, requireAuthentication: false); // listen to clients, make sure it can bypass auth
            base.NetworkManager.ClientManager.RegisterBroadcast<NameAuthBroadcast>(OnClientNameAuthBroadcast); // listen to server (also register other clients)
        }
    }

    private void OnDestroy()
    {
        if (base.NetworkManager != null) {
            base.NetworkManager.ServerManager.UnregisterBroadcast<NameAuthBroadcast>(OnServerNameAuthBroadcast);
            base.NetworkManager.ClientManager.UnregisterBroadcast<NameAuthBroadcast>(OnClientNameAuthBroadcast);
        }
    }

    private void OnServerNameAuthBroadcast(NetworkConnection conn, NameAuthBroadcast msg, Channel channel)
    {
        // Null, empty and whitespace-only names are rejected before anything is cached.
        if (string.IsNullOrWhiteSpace(msg.username)) {
            RejectClient(conn, "Name was blank.");
            return;
        }
        
        string name = msg.username.Trim();
        // The name is stored before approval is raised, so the id already has a name when spawning
        // happens. A repeated id overwrites the old name.
        CachedClientNames[conn.ClientId] = name;
        Debug.Log($"[Server Authenticator] APPROVED Connection ID {conn.ClientId} as '{name}'");
        OnAuthenticationResult?.Invoke(conn, true);
    }
    
    // handler for when client is rejected
    private void RejectClient(NetworkConnection conn, string reason)
    {
        Debug.LogWarning($"[Server Authenticator] REJECTED Connection ID {conn.ClientId}: {reason}");
        // The failure is reported first, then the connection is dropped.
        OnAuthenticationResult?.Invoke(conn, false);
        conn.Disconnect(false); // kick them
    }

    
    // de list
    private void OnClientNameAuthBroadcast(NameAuthBroadcast msg, Channel channel)
    {
    }

}
