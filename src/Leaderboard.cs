/*
 * Shows the end-of-game leaderboard text sent by the server and plays the music clip when it
 * arrives.
 */
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Transporting;
using TMPro;
using UnityEngine;

public class Leaderboard : MonoBehaviour
{
    private NetworkManager nm;
    private ClientManager cm;
    private TMP_Text text;
    public GameObject music;
    private AudioSource asrc;

    void Awake()
    {
        nm = FindFirstObjectByType<NetworkManager>();
        cm = nm.ClientManager;
        if (cm != null) {
            cm.RegisterBroadcast<LBBroadcast>(NewLB);
        }

        // The AudioSource is fetched only when the network manager has no server manager. NewLB
        // plays it on every leaderboard broadcast.
        if (nm.ServerManager == null) {
            asrc = music.GetComponent<AudioSource>();
        }
    }

    void Start()
    { 
        text = GetComponent<TMP_Text>();
    }
    
    private void NewLB(LBBroadcast d, Channel channel)
    {
        text.text = d.data;
        asrc.Play();
    }
}
