/*
 * A UI button handler asks the server to spawn players by sending an empty request broadcast. It
 * only sends once the client connection has started.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Transporting;
using UnityEngine;

public class CanvasSpawnTrigger : MonoBehaviour
{
    public void ClickedSpawnButton()
    {
        if (InstanceFinder.ClientManager != null && InstanceFinder.ClientManager.Started)
        {
            InstanceFinder.ClientManager.Broadcast(new RequestSpawnBroadcast());
            Debug.Log("Spawn request broadcast sent to server successfully!");
        }
        else
        {
            Debug.LogWarning("Cannot request spawn: Client is not currently connected to a server.");
        }
    }
}
