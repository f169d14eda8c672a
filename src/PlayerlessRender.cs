using FishNet.Object;
using UnityEngine;
using UnityEngine.Rendering;

// yknow how players can see their own shadow and how annoying it is in some games like CoD and Valorant and such
public class PlayerlessRender : NetworkBehaviour
{
    public override void OnStartClient()
    {
        base.OnStartClient();
        print("connected");
        if (base.IsOwner) {
            print("closing");
            // ShadowsOnly hides the owner's own mesh but keeps its shadow.
            GetComponent<SkinnedMeshRenderer>().shadowCastingMode = ShadowCastingMode.ShadowsOnly;
        }
    }
}
