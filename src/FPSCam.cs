/*
 * On the owning client, this object's camera joins the main camera's URP camera stack; on every
 * other client the object is deactivated.
 */
using FishNet.Object;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class FPSCam : NetworkBehaviour
{
    public override void OnStartClient()
    {
        base.OnStartClient();
        if (!base.IsOwner) {
            this.gameObject.SetActive(false);
            return;
        }

        Camera.main.GetUniversalAdditionalCameraData().cameraStack.Add(this.GetComponent<Camera>());
    }
}
