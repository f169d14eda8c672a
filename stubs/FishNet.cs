// A plain stand-in for FishNet: server and clients in one process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Authenticating;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static ClientManager ClientManager => UnityEngine.Object.FindFirstObjectByType<NetworkManager>()?.ClientManager;
    }
}

namespace FishNet.Broadcast
{
    public interface IBroadcast { }
}

namespace FishNet.Transporting
{
    public enum Channel { Reliable }
    public enum LocalConnectionState { Stopped, Started }

    public struct ClientConnectionStateArgs { public LocalConnectionState ConnectionState; }
}

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        internal NetworkManager client, server;
        public int ClientId { get; internal set; }
        public bool IsAuthenticated { get; internal set; }

        public bool IsValid() => server.ServerManager.Clients.ContainsValue(this);

        /// <summary>
        /// The immediately flag is ignored: the connection leaves the server's list and the client
        /// reports Stopped at once.
        /// </summary>
        public void Disconnect(bool immediately)
        {
            server.ServerManager.Clients.Remove(ClientId);
            client.ClientManager.SetState(LocalConnectionState.Stopped);
        }
    }
}

namespace FishNet.Authenticating
{
    public abstract class Authenticator : MonoBehaviour
    {
        public abstract event Action<NetworkConnection, bool> OnAuthenticationResult;
        public NetworkManager NetworkManager => GetComponent<ServerManager>() != null ? GetComponent<NetworkManager>() : null;
    }
}

namespace FishNet.Managing
{
    public class NetworkManager : MonoBehaviour
    {
        internal readonly Queue<Action> inbox = new();
        public ServerManager ServerManager => GetComponent<ServerManager>();
        public ClientManager ClientManager => GetComponent<ClientManager>();
        public bool IsClientOnlyStarted => ServerManager == null && ClientManager.Started;

        /// <summary>
        /// Messages run in arrival order on this manager's next Update instead of travelling over a
        /// FishNet transport.
        /// </summary>
        private void Update()
        {
            while (inbox.Count > 0) inbox.Dequeue()();
        }
    }
}

namespace FishNet.Managing.Server
{
    public class ServerManager : MonoBehaviour
    {
        internal static ServerManager running;
        internal int nextId;
        private readonly List<(Delegate handler, bool requireAuthentication)> handlers = new();
        public readonly Dictionary<int, NetworkConnection> Clients = new();

        public void StartConnection()
        {
            running = this;
            // Unlike FishNet, this starts no transport; it only records the running server and
            // marks connections authenticated when the authenticator passes them.
            GetComponent<Authenticator>().OnAuthenticationResult += (conn, passed) => conn.IsAuthenticated = passed;
        }

        public void RegisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler, bool requireAuthentication = true) => handlers.Add((handler, requireAuthentication));
        public void UnregisterBroadcast<T>(Action<NetworkConnection, T, Channel> handler) => handlers.RemoveAll(h => h.handler.Equals(handler));

        internal void Receive<T>(NetworkConnection conn, T message)
        {
            foreach (var (handler, requireAuthentication) in handlers.ToList()) {
                if (handler is Action<NetworkConnection, T, Channel> h && (conn.IsAuthenticated || !requireAuthentication)) h(conn, message, Channel.Reliable);
            }
        }

        public void Broadcast<T>(T message) => ToClients(client => client.ClientManager.Receive(message));

        /// <summary>
        /// The scene argument is ignored, and only clients authenticated at this moment get a copy;
        /// FishNet also sends spawned objects to clients that join later.
        /// </summary>
        public void Spawn(NetworkObject nob, NetworkConnection owner, Scene scene)
        {
            foreach (NetworkObject n in nob.gameObject.Components(true).OfType<NetworkObject>()) n.Init(owner, GetComponent<NetworkManager>(), null);
            ToClients(nob.CloneInto);
        }

        private void ToClients(Action<NetworkManager> message)
        {
            foreach (NetworkManager client in Clients.Values.Where(c => c.IsAuthenticated).Select(c => c.client)) client.inbox.Enqueue(() => message(client));
        }
    }
}

namespace FishNet.Managing.Client
{
    public class ClientManager : MonoBehaviour
    {
        private readonly List<Delegate> handlers = new();
        public event Action<ClientConnectionStateArgs> OnClientConnectionState;
        public bool Started { get; private set; }
        public NetworkConnection Connection { get; private set; }

        /// <summary>
        /// Connects synchronously and reports Started at once, whereas FishNet reports it after the
        /// transport connects.
        /// </summary>
        public void StartConnection()
        {
            ServerManager server = ServerManager.running;
            Connection = new NetworkConnection { ClientId = server.nextId++, client = GetComponent<NetworkManager>(), server = server.GetComponent<NetworkManager>() };
            server.Clients.Add(Connection.ClientId, Connection);
            SetState(LocalConnectionState.Started);
        }

        internal void SetState(LocalConnectionState state)
        {
            Started = state == LocalConnectionState.Started;
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs { ConnectionState = state });
        }

        public void RegisterBroadcast<T>(Action<T, Channel> handler) => handlers.Add(handler);
        public void UnregisterBroadcast<T>(Action<T, Channel> handler) => handlers.Remove(handler);

        internal void Receive<T>(T message)
        {
            foreach (Action<T, Channel> h in handlers.OfType<Action<T, Channel>>().ToList()) h(message, Channel.Reliable);
        }

        public void Broadcast<T>(T message)
        {
            NetworkConnection conn = Connection;
            conn.server.inbox.Enqueue(() => conn.server.ServerManager.Receive(conn, message));
        }
    }
}

namespace FishNet.Object
{
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }

    public class ServerAttribute : Attribute { }

    public class NetworkObject : MonoBehaviour
    {
        private NetworkObject server;
        private readonly List<NetworkObject> clones = new();
        internal NetworkManager manager;
        public NetworkConnection Owner { get; private set; }
        public int OwnerId => Owner?.ClientId ?? -1;
        internal bool IsOwner => Owner != null && Owner == manager.ClientManager.Connection;

        internal void Init(NetworkConnection owner, NetworkManager manager, NetworkObject server)
        {
            (Owner, this.manager, this.server) = (owner, manager, server);
            server?.clones.Add(this);
        }

        internal void CloneInto(NetworkManager client)
        {
            NetworkObject clone = Instantiate(this);
            List<Component> ours = gameObject.Components(true).ToList(), theirs = clone.gameObject.Components(true).ToList();
            for (int i = 0; i < ours.Count; i++) {
                if (theirs[i] is NetworkObject n) n.Init(Owner, client, (NetworkObject)ours[i]);
                if (theirs[i] is NetworkBehaviour b) b.server = (NetworkBehaviour)ours[i];
                // Clients get the server's own SyncVar instances, so changes show at once, unlike
                // FishNet, which sends changes over the network.
                foreach (FieldInfo f in ours[i].GetType().GetFields().Where(f => f.FieldType.Name == "SyncVar`1")) f.SetValue(theirs[i], f.GetValue(ours[i]));
            }
            foreach (NetworkBehaviour b in theirs.OfType<NetworkBehaviour>()) b.OnStartClient();
        }

        public void Despawn()
        {
            Destroy(gameObject);
            foreach (NetworkObject c in clones) c.manager.inbox.Enqueue(() => Destroy(c.gameObject));
        }

        private void Update()
        {
            if (server == null) return;
            Transform from = IsOwner ? transform : server.transform, to = IsOwner ? server.transform : transform;
            // NetworkObject itself syncs position here, a job FishNet leaves to NetworkTransform:
            // owner copies push their local position to the server, and other copies pull it.
            to.localPosition = from.localPosition;
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        internal NetworkBehaviour server;

        public virtual void OnStartClient() { }

        internal NetworkObject NetworkObject => GetComponent<NetworkObject>() ?? transform.parent.GetComponent<NetworkObject>();

        public NetworkManager NetworkManager => NetworkObject.manager;
        public bool IsOwner => NetworkObject.IsOwner;
        public bool IsServerOnlyInitialized => NetworkManager?.ServerManager != null;
        public NetworkConnection Owner => NetworkObject.Owner;
        public int OwnerId => NetworkObject.OwnerId;
        public ServerManager ServerManager => NetworkManager.ServerManager;

        // Run first by each woven [ServerRpc]: a client's clone sends the call to the server's.
        internal bool RpcToServer(string method, object[] args)
        {
            server?.NetworkManager.inbox.Enqueue(() => server.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, args));
            return server != null;
        }
    }
}

namespace FishNet.Object.Synchronizing
{
    public class SyncVar<T>
    {
        public T Value { get; set; }
    }
}
