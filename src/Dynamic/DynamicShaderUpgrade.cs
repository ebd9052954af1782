using UnityEngine;

// Re-binds the shaders of a model loaded from an asset bundle to this build's shaders of the same name
// (bundle shaders built for another platform otherwise draw wrongly).
public class DynamicShaderUpgrade : DynamicBehaviour
{
    public override Created Apply()
    {
        foreach (Renderer R in gameObject.GetComponentsInChildren<Renderer>(true))
        {
            foreach (Material M in R.sharedMaterials)
            {
                if (M == null || M.shader == null)
                {
                    continue;
                }
                Shader S = Shader.Find(M.shader.name);
                if (S != null)
                {
                    M.shader = S;
                }
            }
        }
        return base.Apply();
    }
}
