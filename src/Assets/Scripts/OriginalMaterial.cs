using UnityEngine;

//Remembers the shader an object had before a response swapped it, so it can be put back
public class OriginalMaterial : MonoBehaviour
{
    public Shader OriginalShader;
}
