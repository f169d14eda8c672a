/*
 * The server holds a flashlight on/off state, and the SyncVar copies it to all clients. The owner
 * toggles it with F through a server RPC. An in-hand copy turns its light off at start and, for
 * the owner, deactivates itself.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class FlashControl : NetworkBehaviour
{
    public GameObject Light;
    public bool inHand;
    public readonly SyncVar<bool> flashlightOn = new SyncVar<bool>();

    public override void OnStartClient()
    {
        base.OnStartClient();
        if (inHand) {
            Light.SetActive(false);
        }
    }

    void Update()
    {
        if (base.IsOwner) {
            if (Input.GetKeyDown(KeyCode.F)) {
                toggleFlashlight(); // server rpc
            }

            if (inHand) {
                gameObject.SetActive(false);
            }
        }

        // In-hand copies never follow the synced value.
        if (inHand) return;
        Light.SetActive(flashlightOn.Value);
    }

    [ServerRpc]
    private void toggleFlashlight()
    {
        flashlightOn.Value = !flashlightOn.Value;
    }
}
