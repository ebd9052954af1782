/*
 * Two instant steps: one switches the core DisplayModeBase to the named mode and clears its
 * sub-mode, and the other sets an IconToolbar option from a boolean string.
 */
using UnityEngine;
using static ScriptSystem2;

public class visionmode : ScriptStep {

  public string Name = "";
  DisplayModeBase Bs;


  public override void Begin () {
    Bs = DataCore.GetCore().GetComponent<DisplayModeBase>();
    Bs.ModeName = Name;
    Bs.SubModeName = "";
    Debug.Log("Changing Vision Mode To " + Name);
    Finished();
  }
}

public class scriptvisionoption : ScriptStep {
  public string Name = "alerts";
  public string Value = "true";
  public override void Begin () {
    IconToolbar.SetOption (Name, ParseBool(Value));
    Finished();
  }
  
  public override void Cleanup () {
  }
}
