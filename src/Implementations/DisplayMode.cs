/*
 * Unity component that, at Start, stores its MeshRenderer's materials in Normal and, when Visible
 * is alternateonly or vmodeonly and BehavioursOnly is off, passes its GameObject and itself to
 * ShaderHistory.Hide.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class DisplayMode : MonoBehaviour {
    public Material Mat;
    public Material Differential;
    public bool ShowShadows;
    public Visibility Visible;

    public MonoBehaviour[] ActiveBehaviours;

    public string Name = "Thermal";

    public bool IncludeChildren;
    public bool BehavioursOnly;

    public enum Visibility {
        always,
        alternateonly,
        normalonly,
        vmodeonly
    }

    [HideInInspector]
    public Material[] Normal;

    void Start() {
        MeshRenderer MR = gameObject.GetComponent<MeshRenderer>();
        if (MR == null) {
            // Without a MeshRenderer only this log line is written; Normal is not assigned and
            // Hide is not called.
            Debug.Log("Display Mode has been placed on " + gameObject.name + " with no renderer!");
            
        } else {
            Normal = MR.materials;
            if (Visible == Visibility.alternateonly || Visible == Visibility.vmodeonly) {
                if (!BehavioursOnly) {
                    ShaderHistory.Hide(gameObject, this);
                }
            }
        }
    }
}
