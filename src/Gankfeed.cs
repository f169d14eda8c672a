/*
 * Shows a feed of kill messages from the server, each visible for five seconds. Every broadcast
 * starts its own coroutine. The coroutine adds the message to the queue and redraws the text, then
 * waits, removes a message and redraws again.
 */
using System.Collections;
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Object;
using FishNet.Transporting;
using TMPro;
using UnityEngine;

public class Gankfeed : MonoBehaviour
{

    private readonly Queue<string> _messages = new Queue<string>();
    private NetworkManager nm; 
    private ClientManager cm;
    private TMP_Text text;

    void Awake()
    {
        nm = FindFirstObjectByType<NetworkManager>();
        cm = nm.ClientManager;
        if (cm != null) {
            cm.RegisterBroadcast<GankBroadcast>(NewKB);
        }
    }

    void Start()
    {
        text = GetComponent<TMP_Text>();
    }

    private void NewKB(GankBroadcast d, Channel channel)
    {
        StartCoroutine(AddRemove(d.data));
    }

    IEnumerator AddRemove(string data)
    {
        _messages.Enqueue(data);
        text.text = QueueToText();
        // Every message waits the same 5 seconds, so earlier coroutines resume first and Dequeue
        // drops messages in arrival order.
        yield return new WaitForSeconds(5f);
        _messages.Dequeue();
        text.text = QueueToText();
    }

    private string QueueToText() => string.Join("\n", _messages.ToArray());
}
