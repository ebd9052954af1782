/*
 * Tints the renderer's material with Colour through _TintColor, once at Start.
 */
using UnityEngine;

public class TrackTarget : MonoBehaviour {

    public string Name="";
    public Color Colour = Color.red;
    void Start()
    {
       
        GetComponent<Renderer>().material.SetColor("_TintColor", Colour);

    }

    void Update()
    {

    }
}
