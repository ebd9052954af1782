/*
 * Highlights an object while Active is set: when it turns on, it swaps one material's shader and
 * blends in an animation; when it turns off, it restores the original shader and stops the
 * animation.
 */
using UnityEngine;

public class ObjectiveObject : MonoBehaviour {

    public AnimationClip Anim;
    public Shader ReplacementShader;
    public int MaterialIndex;
    public bool Active;
    bool WasActive;
    public float Scale = 1.1f;
    public Color Colour;
    Shader BackupShader;
    [HideInInspector] public Alerter Alert;

	// Use this for initialization
	void Start () {
        // Kept once at start so it can be put back when Active clears; MaterialIndex must be a
        // valid index into the renderer's materials.
        BackupShader = this.gameObject.GetComponent<Renderer>().materials[MaterialIndex].shader;
	}
	
	// Update is called once per frame
	void Update () {
		if(Active){
            if (!WasActive){
                if(ReplacementShader!=null){
                    this.gameObject.GetComponent<Renderer>().materials[MaterialIndex].shader = ReplacementShader;
                }
                if(Anim!=null){
                    this.gameObject.GetComponent<Animation>().Blend(Anim.name);
                }
                WasActive = true;
            }
            // Set every frame while active, so changes to Colour or Scale take effect at once.
            this.gameObject.GetComponent<Renderer>().materials[MaterialIndex].SetColor("_AlertColor", Colour);
            this.gameObject.GetComponent<Renderer>().materials[MaterialIndex].SetFloat("_Amount", Scale);
            }
        else{
            if(WasActive){
                if(Anim!=null){
                    this.gameObject.GetComponent<Animation>().Stop(Anim.name);
                }
                this.gameObject.GetComponent<Renderer>().materials[MaterialIndex].shader = BackupShader;
            }
            WasActive = false;
        }
	}
}
