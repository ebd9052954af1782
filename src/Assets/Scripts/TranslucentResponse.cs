/*
 * Makes an object translucent by swapping its renderer's own material copy to the TranslucentAsset
 * shader and setting _Tint to Colour, then restoring the earlier shader on disable. The first
 * shader seen is kept in an OriginalMaterial component, so later instances restore that shader
 * rather than one already swapped. While a DisplayModeBase on the data core is Active, enable and
 * disable do nothing.
 */
using UnityEngine;
using UnityEngine.Events;

//Visual response, makes an object translucent
public class TranslucentResponse : MonoBehaviour
{
    MeshRenderer MR;
    public Color Colour = new Color(1, 1, 1, 0.2f);
    Shader OriginalShader;
    Shader CustomShader;
    /// <summary>
    /// Unity calls OnEnable before Start, so unless display mode was active the shader is usually
    /// already the custom one here, and the recording branch is skipped.
    /// </summary>
    void Start()
    {
        Material M = (Material)Resources.Load("Materials/TranslucentAsset");
        CustomShader = M.shader;
        MR = gameObject.GetComponent<MeshRenderer>();
        if (MR.material.shader != M.shader)
        {
            OriginalShader = MR.material.shader;
            OriginalMaterial OM = gameObject.GetComponent<OriginalMaterial>();
            // An existing OriginalMaterial takes precedence over the current shader, because the
            // current one may already have been replaced.
            if (OM == null)
            {
                OM = gameObject.AddComponent<OriginalMaterial>();
                OM.OriginalShader = MR.material.shader;
            }
            else
                OriginalShader = OM.OriginalShader;
        }
        MR.material.shader = M.shader;
        LightOn();
    }
    //Makes us bypass any of these costly shader changes
    DisplayModeBase DMB;
    /// <summary>
    /// The lookup runs again on every call while DMB is null. The method returns true only when the
    /// component exists and is Active.
    /// </summary>
    bool DisplayModeActive()
    {
        if (DMB == null)
            DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (DMB == null)
            return false;
        if (DMB.Active == true)
            return true;
        return false;
    }
    void OnEnable()
    {
        //If display mode functions then bail,  the Base object will handle us instead 
        if (DisplayModeActive())
            return;

        if (MR == null)
            MR = gameObject.GetComponent<MeshRenderer>();
        if (OriginalShader == null)
        {
            OriginalShader = MR.material.shader;
            OriginalMaterial OM = gameObject.GetComponent<OriginalMaterial>();
            if (OM == null)
            {
                OM = gameObject.AddComponent<OriginalMaterial>();
                OM.OriginalShader = MR.material.shader;
                OriginalShader = MR.material.shader;
            }
            else
                OriginalShader = OM.OriginalShader;
        }
        if (CustomShader == null)
        {
            Material M = (Material)Resources.Load("Materials/TranslucentAsset");
            CustomShader = M.shader;
        }
        if (MR.material.shader != CustomShader)
            MR.material.shader = CustomShader;
        LightOn();
    }
    private void OnDisable()
    {
        //If display mode functions then bail,  the Base object will handle us instead 
        if (DisplayModeActive())
            return;
        // Restores only when an original was recorded; this MR is a fresh lookup that shadows the
        // field.
        if (OriginalShader != null)
        {
            MeshRenderer MR = gameObject.GetComponent<MeshRenderer>();
            MR.material.shader = OriginalShader;
        }

    }
    void LightOn()
    {
        gameObject.GetComponent<MeshRenderer>().material.SetColor("_Tint", new Color(Colour.r, Colour.g, Colour.b, Colour.a));
    }
    void LightOff()
    {
        gameObject.GetComponent<MeshRenderer>().material.SetColor("_Tint", new Color(Colour.r, Colour.g, Colour.b, Colour.a));
    }
    // Update is called once per frame
    void Update()
    {
        DisplayModeActive();
    }
}
