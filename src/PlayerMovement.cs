using System;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class PlayerMovement : NetworkBehaviour
{
    public float MoveSpeed = 5f;   // movement speed
    private CharacterController cc; // contr0oolllllll
    private Animator anim; // anim
    public RuntimeAnimatorController idle; // idle
    public RuntimeAnimatorController run; // run
    private AudioSource asource;
    private float gravity = 0; // fall
    public readonly SyncVar<bool> walking = new SyncVar<bool>();

    public GameObject cam; // spinny
    private float formerH;
    private float formerV;
    
    public void Start()
    {
        cc = GetComponent<CharacterController>();
        anim = GetComponent<Animator>();
        asource = GetComponent<AudioSource>();
    }

    public void Update()
    {
        // we just handle server side animation garbage & dropping on falling off mep
        if (base.IsServerOnlyInitialized) {
            if (base.transform.position.y < 100) {
                // The owner must already have a cached name from NameAuth.
                ServerManager.Broadcast(new GankBroadcast {data = NameAuth.CachedClientNames[OwnerId] + " fell off the map :/"});
                // Despawns the NetworkObject two parents up, so this script must sit two levels
                // below the player root.
                transform.parent.parent.GetComponent<NetworkObject>().Despawn();
                Vector3 coords = Spawner.getRandomTransform().position;
                NetworkObject nob = Instantiate(Spawner._player);
                nob.transform.position = coords;
                ServerManager.Spawn(nob,Owner,gameObject.scene);
                int usIndex = Spawner.players.FindIndex(t => t.id == OwnerId);
                // Player is a struct, so the list entry is replaced with a copy that holds the new
                // object.
                Spawner.players[usIndex] = Spawner.players[usIndex] with { obj = nob };
            }
            return;
        }
                
        // Runs on every client, so remote copies animate from the synced flag too.
        anim.runtimeAnimatorController = walking.Value ? run : idle;

        if (!base.IsOwner) {
            // Remote footsteps play only while that player's walking flag is true.
            asource.mute = !walking.Value;
            return;
        }
        
        Debug.DrawRay(cam.transform.position, cam.transform.forward * 50f); // shoot line that shows where ur pointing
        if (Input.GetMouseButtonDown(0))
        {
            sendShot(cam.transform.forward); // sends ray to server so can detect where u shot
        }

        // Apply rotation to player so we face same way as camera
        transform.localEulerAngles = new Vector3(0,Camera.main.transform.eulerAngles.y,0);
        
        // Get input axis
        var x = Input.GetAxisRaw("Horizontal");
        var y = Input.GetAxisRaw("Vertical");
        var movement = new Vector3(x, 0, y);
        
        // normalize movement vector so we never go faster when going diag; move if the raw input doesnt equal to what it was before
        if (movement.magnitude > 1f) {
            // Only vectors longer than 1 are scaled. Diagonal (1,0,1) has length 1.414 and becomes
            // about (0.707,0,0.707).
            movement.Normalize();
        }
        

        // next we need to make the character go the direction it's facing
        // so we need to transform the movement vector to the local space of the player so that its changed instead of world space
        // this also works with directions that arent straight
        if (formerH != x || formerV != y) { // only send walk if the walking state changed
            // Sent only when raw input changes. Any non-zero input counts as walking.
            sendWalk(movement.magnitude > 0);
        }
        
        // Turns input into the player's facing. At speed 5 and 0.02 s this moves 0.1 units.
        cc.Move(MoveSpeed * Time.deltaTime * transform.TransformDirection(movement));

        // jumping
        if (Input.GetKeyDown(KeyCode.Space) && cc.isGrounded) {
            // The jump boost is scaled by frame time. At 0.02 s, gravity gains 0.15.
            gravity += 7.5f * Time.deltaTime; // increase the speed of the character going up, so when in the air and 0 it goes down
        }
        
        // gravity again
        gravity -= 0.25f * Time.deltaTime; // subtract 0.25 cuz gravity
        // gravity is used as a per-frame displacement and is not multiplied by deltaTime again.
        cc.Move(new Vector3(0, gravity, 0));

        // too many forces at once resetter, thru the player
        if (cc.isGrounded) {
            // Zeroing after the move keeps downward speed from piling up while standing.
            gravity = 0;
        }

        formerH = x;
        formerV = y;
    }
    
    [ServerRpc]
    private void sendShot(Vector3 dir)
    {
        NetworkConnection conn = Owner; // the server's own shooter and origin
        Vector3 pos = cam.transform.position;
        print("sent by " + conn.ClientId);
        // RaycastAll returns hits in no fixed order, so they are sorted below.
        RaycastHit[] hits = Physics.RaycastAll(pos, dir);
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance)); // nearest first
        foreach (RaycastHit hit in hits)
        {
            print("not yet:"+hit.transform.gameObject.name);
            if (hit.transform.gameObject.TryGetComponent<NetworkObject>(out NetworkObject nob))
            {
                // The first hit owned by someone else counts as a gank. The shooter's own objects
                // are passed over.
                if (nob.OwnerId != conn.ClientId)
                {
                    ServerManager.Broadcast(new GankBroadcast {data = NameAuth.CachedClientNames[nob.OwnerId]+" was ganked by "+NameAuth.CachedClientNames[conn.ClientId]});
                    print(nob.name);
                    // The victim's root is despawned, then the same owner is respawned at a random
                    // spawn point.
                    nob.transform.parent.parent.GetComponent<NetworkObject>().Despawn();
                    Vector3 coords = Spawner.getRandomTransform().position;
                    print(coords);
                    print(nob.OwnerId);
                    print(conn.ClientId);
                    NetworkObject nob2 = Instantiate(Spawner._player);
                    nob2.transform.position = coords;
                    ServerManager.Spawn(nob2,nob.Owner,gameObject.scene);
                    int themIndex = Spawner.players.FindIndex(t => t.id == nob.OwnerId);
                    Spawner.players[themIndex] = Spawner.players[themIndex] with { obj = nob2 };

                    int usIndex = Spawner.players.FindIndex(t => t.id == conn.ClientId);
                    Spawner.Player us = Spawner.players[usIndex];
                    // Edits a struct copy, which is written back below. Changing us alone would
                    // leave the list untouched.
                    us.ganks += 1;
                    Spawner.players[usIndex] = us;

                }
            }
            if (nob == null || nob.OwnerId != conn.ClientId) break; // the nearest other thing stops the shot
        }

    }

    /// <summary>
    /// Only the owning client can set this player's walking flag.
    /// </summary>
    [ServerRpc(RequireOwnership=true)]
    private void sendWalk(bool walk)
    {
        walking.Value = walk;
    }
}
