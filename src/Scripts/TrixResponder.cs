using UnityEngine;

public class TrixResponder : MonoBehaviour
{
    /// <summary>
    /// Public, so Unity serializes it and it can be set in the Inspector.
    /// </summary>
    public ScriptSystem2 System;

    void Start()
    {

    }

    void Update()
    {

    }
}
