using System;
using System.Collections;
using TMPro;
using UnityEngine;

public class FPS : MonoBehaviour
{
    private float count;
    private TMP_Text text;

    private IEnumerator Start()
    {
        text = GetComponent<TMP_Text>();
        GUI.depth = 2;
        while (true)
        {
            // A frame that took 0.02 seconds gives 50.
            count = 1f / Time.unscaledDeltaTime;
            yield return new WaitForSeconds(0.1f);
        }
    }
    private void Update()
    {
        // The text redraws every frame but only changes when the 0.1-second loop takes a new
        // sample.
        text.text = "FPS: " + Math.Round(count);
    }
}
