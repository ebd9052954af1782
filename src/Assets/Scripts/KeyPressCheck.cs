/*
 * Watches a list of keys each frame and, on the chosen press, release or hold condition, reports
 * the named action to the Scenario, then disables itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyPressCheck : MonoBehaviour {

    public enum KeyPressType
    {
        OnPress,
        OnRelease,
        Hold
    }
    public List<KeyCode> WaitForKey;
    public string ActionComplete;
    public KeyPressType CheckType;
    /// <summary>
    /// Seconds a key must be held; it is never reset, and holding two listed keys drains it twice
    /// as fast.
    /// </summary>
    public float Hold = 1;

    private void Update()
    {
        foreach(KeyCode KC in WaitForKey)
        {
            switch (CheckType)
            {
                case KeyPressType.OnPress:
                    if (Input.GetKeyDown(KC) == true)
                    {
                        if (Scenario.Instance != null)
                            Scenario.ActionComplete(ActionComplete);
                        // Disabling stops checks from the next frame; keys later in the list are
                        // still tested this frame.
                        enabled = false;
                    }
                    break;
                case KeyPressType.OnRelease:
                    if (Input.GetKeyUp(KC) == true)
                    {
                        if (Scenario.Instance != null)
                            Scenario.ActionComplete(ActionComplete);
                        enabled = false;
                    }
                    break;
                case KeyPressType.Hold:
                    if (Input.GetKey(KC) == true)
                    {
                        // With Hold 1 at 60 frames per second, completion comes after about 60
                        // held frames.
                        Hold -= Time.deltaTime;
                        if(Hold <= 0)
                        {
                            if (Scenario.Instance != null)
                                Scenario.ActionComplete(ActionComplete);
                            enabled = false;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
