using UnityEngine;

// A shader that FaderSystemOld swaps in to fade materials of the named shader, and the colour property that holds their alpha.
[System.Serializable]
public class ShaderSwapOld
{
    public string OriginalShaderName;
    public Shader TargetShader;
    public string AlphaColour;
}
