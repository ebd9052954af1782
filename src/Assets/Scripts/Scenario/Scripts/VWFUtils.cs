/*
 * Resolves asset names or slash-separated paths to GameObjects, and provides script steps that
 * drive values over time. setdata and animatedata find an asset ID through OptimisedEnvBuild,
 * falling back to Identity components under "Dynamic Object Base". They write to
 * DynamicServerSource under a key of the form "assetID:propertyID:node". animateproperty instead
 * drives a SharedProperty that it finds by name. The two animating steps record a start value in
 * Begin, then interpolate along a smoothstep curve in OnUpdate until Duration seconds have passed.
 */
using System.Collections.Generic;
using UnityEngine;
using static ScriptSystem2;

public class VEAssetHierarchy {

  /// <summary>
  /// Breadth-first search that compares names case-insensitively. G itself is checked first, then
  /// each level of descendants in turn; the first match in that order is returned, or null if there
  /// is none.
  /// </summary>
  public static GameObject SearchForInChildren (string name, GameObject G) {
    name = name.ToLower();
    List<GameObject> res = new List<GameObject>();
    res.Add(G);
    int i = 0;
    for (i=0;i<res.Count;i++) {
      if (res[i].name.ToLower()==name) {
        return res[i];
      }
      foreach (Transform T in res[i].transform) {
        res.Add (T.gameObject);
      }
    }
    return null;

  }

  /// <summary>
  /// Tries a direct name lookup first. After that, "" or ".." returns RelativeTo when it is given,
  /// and otherwise the string is walked as a path. A leading "#n" starts at the object with ID n,
  /// and a leading "/" starts at "Dynamic Object Base". Within the path, ".." moves to the parent,
  /// "*name" runs a deep search, and any other segment must match a direct child.
  /// </summary>
  public static GameObject Find(string S, GameObject RelativeTo=null) {
    OptimisedEnvBuild OEB = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();

    GameObject Res = OEB.GetObjectByName(S);

    

    if (Res!=null) {
      return Res;
    }

    bool DoAll = S.ToLower()=="all";
    if (S=="" || S=="..") {
      if (RelativeTo!=null) {
        return RelativeTo;
      }
    }
    GameObject GOFind = RelativeTo;
    if (S=="") return GOFind;
    string[] components = S.Split ('/');
	try{
    int idx = 0;
    // For example, "#42/pump" starts from GetObjectForID(42) and then looks for a child named
    // "pump".
    if (components[0]!="" && components[0][0]=='#') {
      int ObjID = int.Parse(components[0].Substring(1));
      GOFind = OEB.GetObjectForID(ObjID);
      idx++;
    }
    // "/Plant/Pump" splits into ["", "Plant", "Pump"], so the empty first part is skipped and the
    // search starts from "Dynamic Object Base" below.
    if (components[0]=="") {
      RelativeTo=null;
      GOFind=null;
      idx++;
    }
    if (GOFind==null) {
      GOFind = GameObject.Find("Dynamic Object Base");
    }
Debug.Log("Searching For " + S);
    while (idx < components.Length) {
      string Searcher = components [idx].ToLower();
      if (components[idx]=="..") {
        if (GOFind!=null && GOFind.transform.parent!=null) {
          GOFind = GOFind.transform.parent.gameObject;
        }
      }
      else if (components[idx][0]=='*') {
        GOFind = SearchForInChildren(components[idx].Substring(1), GOFind);
      }
      else {
        Debug.Log("Searching " + GOFind.name + " for " + Searcher);
bool found = false;
foreach (Transform child in GOFind.transform) {
  if (child.gameObject.name.ToLower()==Searcher) {
    GOFind = child.gameObject;
    found = true;
    break;
  }
}
// When no child matches, the lowercased segment is looked up by name on OptimisedEnvBuild.Bob. A
// hit is returned at once and any later path segments are ignored.
if (!found) {
  GameObject Result = OptimisedEnvBuild.Bob.GetObjectByName(Searcher);
  if (Result!=null) {
    return Result;
  }
}
        if (!found) {
            return null;
        }
      }
      idx++;
    }
    return GOFind;
	} 
	catch {
		return null;
	}
  }
}

public class setdata : ScriptStep {
  public string Asset;
  public string Property;
  public string Node="measurement";
  public string Value;
  DynamicServerSource DSS;

  public override void Begin () {
    OptimisedEnvBuild OEB = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
    int ARDIAssetID = OEB.GetIDForName(Asset);
    // No break here, so when several Identity names match, the last one wins.
    if (ARDIAssetID==-1) {
      Identity[] OEBHooks = GameObject.Find("Dynamic Object Base").GetComponentsInChildren<Identity>();
      string ShortName = Asset.ToLower();
      foreach (Identity OBI in OEBHooks) {
        if (OBI.Name.ToLower()==ShortName) {
          ARDIAssetID = OBI.ARDIID;
        }
      }
    }
    if (ARDIAssetID==-1) {
      Debug.LogWarning ("Unable to locate an asset for " + Asset);
      Finished();
      return;
    }
    // Stays 0 when no ARDI property has a matching name, and the value is then injected under
    // property 0.
    int ARDIPropertyID = 0;
    foreach (ARDIServer.Prop prop in DataCore.GetCore().GetComponent<ARDIServer>().ARDIProperties) {
      if (prop.Name==Property) {
        ARDIPropertyID = prop.ID;
        // A node type is picked from the property type only when Node has been set to empty;
        // otherwise the default "measurement" or a supplied node is kept.
        if (Node=="") {
          if (prop.Type=="STATUS") Node = "state";
          if (prop.Type=="ENUM") Node = "value";
          if (prop.Type=="LOOKUP") Node = "value";
          if (prop.Type=="LOCATION") Node = "position";
        }
        break;
      }
    }
    DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
    // For example, asset 12, property 3 and node "state" give the key "12:3:state".
    string Translation = ARDIAssetID + ":" + ARDIPropertyID + ":" + Node;
    DSS.Inject (Translation, Value);
    Finished();
  }
}

public class animatedata : ScriptStep {
  public string Asset;
  public string Property;
  public string Duration = "2";
  public string Value;

  float Timing = 2f;
  float StartTime = -1f;
  DynamicServerSource DSS;
  string Translation;
  float ToValue = 100f;
  float FromValue;

  public override void Begin () {
    OptimisedEnvBuild OEB = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
    int ARDIAssetID = OEB.GetIDForName(Asset);
    if (ARDIAssetID==-1) {
      Identity[] OEBHooks = GameObject.Find("Dynamic Object Base").GetComponentsInChildren<Identity>();
      string ShortName = Asset.ToLower();
      foreach (Identity OBI in OEBHooks) {
        if (OBI.Name.ToLower()==ShortName) {
          ARDIAssetID = OBI.ARDIID;
        }
      }
    }
    if (ARDIAssetID==-1) {
      Debug.LogWarning ("Unable to locate an asset for " + Asset);
      Finished();
      return;
    }
    // Unlike setdata, the node here is always derived: only STATUS and ENUM change it, and every
    // other type uses "measurement".
    string Node="measurement";
    int ARDIPropertyID = 0;
    foreach (ARDIServer.Prop prop in DataCore.GetCore().GetComponent<ARDIServer>().ARDIProperties) {
      if (prop.Name==Property) {
        ARDIPropertyID = prop.ID;
        if (prop.Type=="STATUS") Node = "state";
        if (prop.Type=="ENUM") Node = "value";
        break;
      }
    }
    DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
    Translation = ARDIAssetID + ":" + ARDIPropertyID + ":" + Node;
    // The parses run in order, so a failure keeps the defaults for that field and every later one.
    // An unparsable Duration, for instance, leaves Timing 2, ToValue 100 and FromValue 0.
    try {
      Timing = float.Parse (Duration);
      ToValue = float.Parse (Value);
      FromValue = DSS.GetAsFloat(Translation);
      if (float.IsNaN(FromValue)) {
        FromValue = 0f;
      }
    }
    catch {
    }
    StartTime = Time.time;
  }

  public override void OnUpdate () {
    // SmoothStep clamps its input to 0..1. With Timing 2, one second in gives 0.5, so the injected
    // value is halfway between FromValue and ToValue.
    float Elapsed = Mathf.SmoothStep (0f,1f,(Time.time-StartTime) / Timing);
    if (Elapsed>=1f) {
      // On completion the exact target is injected, so no interpolation error is left behind.
      DSS.Inject (Translation, ToValue);
      Finished();
      return;
    }
    DSS.Inject (Translation, Mathf.Lerp (FromValue, ToValue, Elapsed));
  }

}

public class animateproperty : ScriptStep {
  public string Target;
  public string Value = "-1";
  public string Amount = "-1";
  public string Duration = "2";
  public string Within = "";

  float Timing = 2f;
  float StartTime = -1f;
  SharedProperty Prop;
  float ToValue = 100f;
  float FromValue;

  public override void Begin () {
    // Value takes precedence; Amount is used only while Value is still "-1".
    string WantedValue = Value;
    if (WantedValue=="-1") {
      WantedValue = Amount;
    }
    // Components on the Within asset itself are checked first, and the last one whose name matches
    // wins. Descendants are searched only if none matched there. If two or more descendants share
    // the name, Prop is cleared and the global lookup below is used instead.
    if (Within!="") {
      GameObject SearchAsset = VEAssetHierarchy.Find (Within);
      if (SearchAsset==null) {
        Debug.Log ("Unable to locate asset");
        AlarmManager.AddError ("Unable to locate asset: " + Within, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
        Finished();
        return;
      }
      SharedProperty[] Props = SearchAsset.GetComponents<SharedProperty>();
      foreach (SharedProperty SP in Props) {
        if (SP.Name==Target) {
          Prop = SP;
        }
      }
      if (Prop==null) {
        SharedProperty[] SPs = SearchAsset.GetComponentsInChildren<SharedProperty>();
        foreach (SharedProperty SP in SPs) {
          if (SP.Name==Target) {
            if (Prop==null) { Prop = SP; }
            else {
              Prop = null;
              break;
            }
          }
        }
      }
    }
    if (Prop==null) {
      Prop = InteractionSystem.GetProp(Target);
    }
    if (Prop==null) {
      Debug.Log ("Unable to animate - couldn't find property " + Target);
      Finished();
      return;
    }
    try {
      Timing = float.Parse (Duration);
      ToValue = float.Parse (WantedValue);
      // A non-numeric current value leaves FromValue at 0, so the animation starts from zero.
      FromValue = float.Parse (Prop.Value);
    }
    catch {
    }
    StartTime = Time.time;
  }

  public override void OnUpdate () {
    float Elapsed = Mathf.SmoothStep (0f,1f,(Time.time-StartTime) / Timing);
    // At this point Elapsed is 1, so the Lerp yields exactly ToValue as the final value.
    if (Elapsed>=1f) {
      Prop.Set (Mathf.Lerp (FromValue, ToValue, Elapsed).ToString(), true);
      Finished();
      return;
    }
    Prop.Set (Mathf.Lerp (FromValue, ToValue, Elapsed).ToString(), true);
  }

}
