/*
 * Highlights a named scene asset with InteractionBeacon components while the step runs. It can
 * also move the asset onto the "Unfaded" layer and have TrixBehaviour point at it. Begin saves
 * each object's original layer before changing it, using parallel lists. Cleanup restores those
 * layers and, unless Remain is set, removes the beacons.
 */
using UnityEngine;
using static ScriptSystem2;
using System.Collections.Generic;

public class scripthighlight : ScriptStep {

	public string Target;
  public string Children = "True";
  public string Color = "";
  public string Unfaded = "True";
  public string Remain = "False";
  Material HighlightMaterial;
  bool inclChildren = true;
  Color C;
  GameObject Obj;
  int OldLayer;
  List<GameObject> LayeredChildren = new List<GameObject>();
  List<int> ChildOldLayers = new List<int>();

  public override void Begin () {
    HighlightMaterial = Resources.Load("Materials/HoverHighlight") as Material;
    // Color takes the form "r,g,b" and is read with ParseFloat. A string with any other number of
    // parts leaves C at its default value. An empty string uses the fixed colour in the else
    // branch.
    if (Color!="") {
      string[] parts = Color.Split(',');
      if (parts.Length==3) {
        C = new Color();
        C.r = ScriptStep.ParseFloat (parts[0]);
        C.g = ScriptStep.ParseFloat (parts[1]);
        C.b = ScriptStep.ParseFloat (parts[2]);
        HighlightMaterial.SetColor("_Color",C);
      }
    }
    else {
      C = new Color(255f, 185f, 0f);
    }
    if (HighlightMaterial==null) {
      Debug.Log("Highlight Material NOT Found");
    }

    base.Begin();
    Obj = VEAssetHierarchy.Find(Target);
    inclChildren = ScriptStep.BoolActive (Children);

    if (Obj!=null) {
      OldLayer = Obj.layer;
      if (ScriptStep.ParseBool(Unfaded)) {
        OldLayer = Obj.layer;
        Obj.layer = LayerMask.NameToLayer("Unfaded");
      }
      // With children included, every active MeshFilter object under the target except those
      // tagged Waypoint gets its own beacon. Otherwise only the target itself gets one.
      if (inclChildren) {
	      MeshFilter[] MFs = Obj.GetComponentsInChildren<MeshFilter>();
	      for (int i=0;i<MFs.Length;i++) {
	        GameObject GO = MFs[i].gameObject;
	        if (GO.activeSelf && GO.tag!="Waypoint") {
		        InteractionBeacon IB = GO.AddComponent<InteractionBeacon>();
		        IB.Highlight = HighlightMaterial;
		        IB.Active = true;
	          IB.SetColor(C);
             if (ScriptStep.ParseBool(Unfaded)) {
               // The two lists are filled together, so index i in LayeredChildren matches index i
               // in ChildOldLayers when Cleanup restores them.
               LayeredChildren.Add(GO);
               ChildOldLayers.Add(GO.layer);
               GO.layer = LayerMask.NameToLayer("Unfaded");
             }
	        }
	      }
      }
      else {
	      InteractionBeacon IB = Obj.gameObject.AddComponent<InteractionBeacon>();
	      IB.Highlight = HighlightMaterial;
	      IB.Active = true;
	      IB.SetColor(C);
      }
      if (TrixBehaviour.Instance!=null && TrixBehaviour.Instance.gameObject.activeSelf) {
        Vector3 ObjPos = Obj.transform.position;
        ObjPos.y += 40f;
        ObjPos.x += 30f;
        TrixBehaviour.Instance.ArmsAway();
        TrixBehaviour.Instance.PointRightAngled (Obj,30f,50f);
        TrixBehaviour.Instance.PointLaserAt (Obj);
        TrixBehaviour.Instance.LookAtCam();
      }
    }
    else {
      Debug.Log("Could not find object - " + Target);
      AlarmManager.AddError ("Unable to locate asset: " + Target, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorCritical);
    }

    // When Remain is false the step stays persistent until Cleanup removes the beacons. When
    // Remain is true the step finishes now and Cleanup leaves the beacons in place.
    if (!ScriptStep.ParseBool (Remain)) {
      State = StepStyle.persistent;
    }
    else {
      Finished();
    }
  }

  public override void Cleanup () {
    // Child layers are restored before the target's own layer. Children destroyed since Begin are
    // skipped.
    for (int i=LayeredChildren.Count-1;i>=0;i--) {
      if (LayeredChildren[i]!=null) {
        LayeredChildren[i].layer = ChildOldLayers[i];
      }
    }
    LayeredChildren.Clear();
    ChildOldLayers.Clear();
    if (Obj!=null && ScriptStep.ParseBool(Unfaded)) {
      Obj.layer = OldLayer;
    }
    if (!ScriptStep.ParseBool (Remain)) {
	    // The target is looked up again by name, and every InteractionBeacon under it is
	    // destroyed, including any this step did not add.
	    GameObject GO = VEAssetHierarchy.Find(Target);
	    if (GO!=null) {
	      InteractionBeacon[] IBs = GO.GetComponentsInChildren<InteractionBeacon>();
	      for (int i=0;i<IBs.Length;i++) {
	        Object.Destroy (IBs[i]);
	      }
	    }
    }
  }
}
