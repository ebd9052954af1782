/*
 * Register adds a game object to the public list only if the list does not already hold it.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutoFocusRegister : MonoBehaviour {

    public List<GameObject> Objects = new List<GameObject>();

    public void Register(GameObject G)
    {
        if (!Objects.Contains(G))
        {
            Objects.Add(G);
        }
    }
}
