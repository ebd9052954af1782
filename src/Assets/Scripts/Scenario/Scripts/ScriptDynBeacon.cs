/*
 * Attaches InteractionBeacon components that use the "Materials/HoverHighlight" material, either
 * to this object alone or to each active descendant that has a mesh. Each beacon is set active,
 * tinted with the chosen colour, added to Internals and passed to OnlyActiveWhenEnabled. All of
 * them are returned in a Created.
 */
using static ScriptSystem2;
using UnityEngine;

public class DynamicBeacon : DynamicBehaviour {

	public string Target;

  public string Children = "True";
  public string Color = "";
  public string Remain = "False";
  Material HighlightMaterial;
  Color C;

  public override Created Apply() {
    HighlightMaterial = Resources.Load("Materials/HoverHighlight") as Material;
    // A Color string is used only when it has exactly three comma-separated parts. For example,
    // "1,0.5,0" gives r=1, g=0.5, b=0 and is also written into the material's _Color. Any other
    // count of parts leaves C at its default value.
    if (Color!="") {
      string[] parts = Color.Split(',');
      if (parts.Length==3) {
        C = new Color();
        C.r = ParseFloat (parts[0]);
        C.g = ParseFloat (parts[1]);
        C.b = ParseFloat (parts[2]);
        HighlightMaterial.SetColor("_Color",C);
      }
    }
    else {
      C = new Color(255f, 185f, 0f);
    }
    if (HighlightMaterial==null) {
      Debug.Log("Highlight Material NOT Found");
    }

    GameObject parent = gameObject;
    // When Children is true, GetComponentsInChildren also returns a MeshFilter on this object
    // itself, so the root gets a beacon too if it has a mesh.
    bool children = ParseBool (Children);

    if (parent!=null) {
      if (children) {
	      MeshFilter[] MFs = parent.GetComponentsInChildren<MeshFilter>();
	      for (int i=0;i<MFs.Length;i++) {
	        GameObject GO = MFs[i].gameObject;
	        if (GO.activeSelf) {
	          InteractionBeacon IB = GO.AddComponent<InteractionBeacon>();
	          IB.Highlight = HighlightMaterial;
	          IB.Active = true;
	          IB.SetColor(C);
	          Internals.Add(IB);
	          OnlyActiveWhenEnabled (IB, null);
	        }
	      }
      }
      else {
	      InteractionBeacon IB = parent.gameObject.AddComponent<InteractionBeacon>();
	      IB.Highlight = HighlightMaterial;
	      IB.Active = true;
	      IB.SetColor(C);
         Internals.Add(IB);
  			OnlyActiveWhenEnabled (IB, null);
      }
    }
    else {
      Debug.Log("Could not find object - " + Target);
      AlarmManager.AddError ("Unable to locate asset: " + Target, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
    }
    return new Created (Internals.ToArray());
  }
}
