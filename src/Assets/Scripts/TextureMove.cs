/*
 * Scrolls a named texture's offset along a direction at speed units per second. OnDestroy writes
 * back BaseOffset, which Init records from the shared material.
 */
using UnityEngine;

public class TextureMove : MonoBehaviour {
    public float speed = 1.0f;
    public Vector2 direction = new Vector3(0.0f, 1.0f);
    public string texname = "_MainTex";
    MeshRenderer MR;
    public Vector2 BaseOffset;
    public void Init()
    {
    if (MR == null)
            MR = gameObject.GetComponent<MeshRenderer>();
        BaseOffset = MR.sharedMaterial.GetTextureOffset(texname);
    }
	void Update()
    {
        // A NaN speed skips scrolling entirely and leaves the offset where it is.
        if (float.IsNaN(speed))
            return;
        if (MR == null)
            MR = gameObject.GetComponent<MeshRenderer>();

        MR.sharedMaterial.SetTextureOffset(texname, MR.material.GetTextureOffset(texname)+direction*speed*Time.deltaTime);
    }
    void OnDestroy()
    {
        if (MR == null)
            MR = gameObject.GetComponent<MeshRenderer>();
        MR.sharedMaterial.SetTextureOffset(texname, BaseOffset);
    }
}
