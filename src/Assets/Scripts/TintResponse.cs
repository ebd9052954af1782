/*
 * Tints every mesh part of an object through ShaderHistory, optionally flashing between two
 * colours. On enable, Standard-shader parts keep their shader and use _Color, while other parts
 * get the shader of the Tinted resource material; then ColourA is registered at this component's
 * Priority. Disabling unassigns this component's colour.
 */
using UnityEngine;

//Visual response, tints an object. Useful for highlighting an item
public class TintResponse : MonoBehaviour
{
    string ActiveColor="_Tint";
    bool Replaced = true;
    MeshRenderer MR;
    /// <summary>
    /// Static, so the Tinted material is loaded once and shared by all instances.
    /// </summary>
    static Material TintedMaterial;
    public float FlashRate = 0;
    public Color ColourA = Color.red;
    public Color ColourB = Color.green;
    public int Priority = 1;
    float LastChange=-1;
    bool LastState;
    ShaderHistory SH;
    void Start()
    {
    }
    void OnEnable()
    {
        LastChange = -1;
        foreach (GameObject G in ShaderHistory.FindParts(gameObject, true))
        {
            MR = G.GetComponent<MeshRenderer>();
            if (MR != null)
            {
                //If standard, then we don't need any new shaders
                if (MR.sharedMaterial.shader.name.Contains("Standard"))
                {
                    // The Standard shader already exposes _Color, so no shader swap is needed.
                    ActiveColor = "_Color";
                    Replaced = false;
                }
                else
                {
                    //Else, change the shader out and apply whatever colouring we need
                    Shader TintShader = null;
                    if (TintShader == null)
                    {
                        if (TintedMaterial == null)
                            TintedMaterial = (Material)Resources.Load("Materials/Tinted");
                        TintShader = TintedMaterial.shader;
                        MR.sharedMaterial.enableInstancing = true;
                    }
                    // The guard skips a second UpdateBaseShader call when the tint shader is
                    // already in the stack, for example on re-enable.
                    if (!ShaderHistory.ShaderInStack(gameObject, TintShader))
                        ShaderHistory.UpdateBaseShader(gameObject, TintShader, true);
                }
            }
        }
        LightOn();
    }
    private void OnDisable()
    {
        LastChange = -1;
        ShaderHistory.Unassign(gameObject, this, true);
    }
    private void OnDestroy()
    {
        ColourB = Color.white;
        OnDisable();
    }
    /// <summary>
    /// Registers ColourA again and restarts the flash timing.
    /// </summary>
    public void Reapply()
    {
        LightOn();
    }
    void LightOn()
    {
        LastState = true;
        LastChange = Time.time;
        ShaderHistory.AssignColour(gameObject, ColourA, this, Priority, true);
    }
    void LightOff()
    {
        LastState = false;
        LastChange = Time.time;
        ShaderHistory.AssignColour(gameObject, ColourB, this, Priority, true);
    }
    // Update is called once per frame
    void Update()
    {
        // Toggles once per 1/FlashRate seconds: with FlashRate 2, a switch happens once more than
        // 0.5 s have passed, since 0.51 * 2 > 1. A FlashRate of 0 or less turns flashing off.
        if (FlashRate > 0 && (Time.time - LastChange) * FlashRate > 1)
        {
            if (LastState)
                LightOff();
            else
                LightOn();
        }
    }
}
