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

        var camData = Camera.main.GetUniversalAdditionalCameraData();
        camData.cameraStack.Add(this.GetComponent<Camera>());
    }
}
