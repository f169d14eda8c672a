using System;
using System.Collections.Generic;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    private ServerManager sm;
    public NetworkObject player; // prefab
    /// <summary>
    /// Static copies, set in Start, let static getRandomTransform and PlayerMovement reach the
    /// prefab and spawn points.
    /// </summary>
    public static NetworkObject _player; // prefab
    public Transform[] spawns; // spawnpoints
    private static Transform[] _spawns;
    private bool gamerun;
    
    /// <summary>
    /// Static list of players by client id. Player is a struct, so changes must be written back by
    /// index.
    /// </summary>
    public static List<Player> players = new();
    public DateTime endTime = DateTime.MaxValue;
    private static readonly List<int> noName = new();

    /// <summary>
    /// Struct for a player connection
    /// </summary>
    public struct Player
    {
        public int id;
        public string name;
        public bool spec; /// spectator
        public int ganks;
        public NetworkObject obj;
    }

    /// <summary>
    /// handle the diff for server and clients here
    /// </summary>
    private NetworkManager nm;
    private void Awake()
    {
        nm = GetComponent<NetworkManager>();
        
        // we add here
        sm = GetComponent<ServerManager>();
        if (sm != null) {
            sm.RegisterBroadcast<RequestSpawnBroadcast>(OnRequestSpawnBroadcast); // require auth otherwise bots can request spawn
        }
    }

    private void OnDestroy()
    {
        if (sm != null) { sm.UnregisterBroadcast<RequestSpawnBroadcast>(OnRequestSpawnBroadcast); }
    }

    /// <summary>
    /// so client-only players don't run spawnpoint stuff, and put the array stuff to the actual static objects
    /// </summary>
    private void Start()
    {
        if (nm.IsClientOnlyStarted) {
            // Client-only instances stop Update, so the round timer runs only on the server.
            enabled = false;
        }

        _spawns = spawns;
        _player = player;
    }

    /// <summary>
    /// server received a broadcast saying they wanna be added
    /// </summary>
    private void OnRequestSpawnBroadcast(NetworkConnection conn, RequestSpawnBroadcast msg, Channel channel)
    {
        if (!conn.IsAuthenticated) return; // i don't think this is even needed but just in case
        Spawn(); // add them
    }

    // we want to run this function on server
    [Server]
    public void Spawn()
    {
        // this debug should not show but just incase cuz if this shows we got problems
        if (player == null) {
            print("No prefab selected, bad");
            return;
        }
        
        var i = 0;
        foreach (NetworkConnection conn in sm.Clients.Values) {
            // Already-spawned clients still advance i, so spawn slots follow connection order.
            if (players.Exists(p => p.id == conn.ClientId)) { i++; continue; } // already spawned
            // Every listed connection must already have a name cached by NameAuth.
            string name = NameAuth.CachedClientNames[conn.ClientId];
            NetworkObject nob = Instantiate(player);
            // Spawn points wrap around. With 3 points, the fourth client reuses point 0.
            nob.transform.position = spawns[i % spawns.Length].position;
            sm.Spawn(nob,conn,gameObject.scene);
            players.Add(new Player {id = conn.ClientId, name = name, spec = false, ganks = 0, obj = nob});
            i++;
        }
        // Any spawn request starts the round, or keeps it running.
        gamerun = true;
    }

    [Server]
    public static Transform getRandomTransform()
    {
        // Any spawn point can be picked, including one in use.
        return _spawns[new System.Random().Next(_spawns.Length)];
    }

    public void Update()
    {
        if (gamerun) {
            // The first Update after gamerun is set starts a five-minute round. MaxValue means no
            // timer is running.
            if (endTime == DateTime.MaxValue) {
                endTime = DateTime.Now.AddMinutes(5);
            }
            else {
                if (DateTime.Now >= endTime) {
                    // output leaderboard
                    // also running unfinished game time out
                    string output = "";
                    foreach (Player user in players) {
                        // Disconnected players are left off the board, and their objects are not
                        // despawned here.
                        if (sm.Clients.TryGetValue(user.id, out NetworkConnection conn) && conn.IsValid()) { // list only the players still connected
                            output += $"{user.name} had {user.ganks} ganks\n";
                            user.obj.Despawn();
                        }
                    }

                    output += "(refresh + restart server to play again)";
                    sm.Broadcast(new LBBroadcast { data = output });
                    // Both are reset to end the round. players stays filled, so later Spawn calls
                    // skip those ids.
                    gamerun = false;
                    endTime = DateTime.MaxValue;
                }
            }
        }
    }
}
