/*
 * Logs the GameObject's name each time this component is enabled or disabled.
 */
using UnityEngine;

public class EnableMonitor : MonoBehaviour
{
    public void OnEnable()
    {
        Debug.Log(gameObject.name + " has been enabled");
    }

    public void OnDisable()
    {
        Debug.Log(gameObject.name + " has been disabled");
    }
}
