/*
 * Sets the InteractionSystem value named by target to amount, then finishes immediately.
 */
using UnityEngine;
using static ScriptSystem2;

public class setproperty : ScriptStep {

  public string target;
  public string amount;
  
  public override void Begin () {
    InteractionSystem.SetValue(target,amount);
    Finished();
  }
}
