/*
 * When the player object starts on its owning client, the UI switches: a canvas's second child is
 * hidden and its third child is shown.
 */
using FishNet.Object;
using UnityEngine;

public class Playerctl : NetworkBehaviour
{
    public override void OnStartClient()
    {
        base.OnStartClient();
        if (!base.IsOwner) return;

        GameObject canvas = FindAnyObjectByType<Canvas>().gameObject;
        print(canvas.name);
        canvas.transform.GetChild(1).gameObject.SetActive(false);
        canvas.transform.GetChild(2).gameObject.SetActive(true);
    }
}
