/*
 * Keeps the mouse cursor locked for the owning client and hides this object on every other client.
 * Holding C frees the cursor.
 */
using FishNet.Object;
using UnityEngine;

public class CamManage : NetworkBehaviour
{
    public override void OnStartClient()
    {
        if (!base.IsOwner) {
            this.gameObject.SetActive(false);
        }
    }
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0)) {
            Cursor.lockState = CursorLockMode.Locked;
        }

        // Releasing C locks the cursor again, and so does a left mouse click, so C works as a
        // hold-to-free key.
        if (Input.GetKeyUp(KeyCode.C)) {
            Cursor.lockState = CursorLockMode.Locked;
        }

        if (Input.GetKeyDown(KeyCode.C)) {
            Cursor.lockState = CursorLockMode.None;
        }  
    }
}
