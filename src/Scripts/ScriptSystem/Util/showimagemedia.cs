/*
 * Blocking script step that shows the script UI with a caption and waits for the Next button.
 * Begin readies the button. OnUpdate finishes once Next is pressed and reports that to any running
 * Scenario. OnFinish hides the button.
 */
using UnityEngine;

public class showimagemedia: ScriptStep
{
    public string File = "";

    /// <summary>
    /// Set when Begin turned the UI on, so OnFinish hides the UI only in that case and leaves a UI
    /// that was already open still shown.
    /// </summary>
    bool IEnabledIt = false;

    

    public string Caption = "";

    

    public override void Begin()
    {
        State = StepStyle.blocking;


        ScriptSystemNewUI SSNU = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        Parent.UI.ActiveScript = Parent;
        if (!SSNU.UI.activeSelf)
        {
            SSNU.UI.SetActive(true);
            IEnabledIt = true;
        }

        SSNU.Caption.text = Caption;

        
        Parent.UI.ReadyButton(true);
    }

    public override void OnUpdate()
    {
        if (Parent.UI.NextPressed)
        {
            Parent.UI.ReadyButton(false);
            Finished();

            if (Scenario.Instance != null)
            {
                Scenario.ActionComplete("NextPressed");
            }
        }
    }

    public override void OnFinish()
    {
        ScriptSystemNewUI SSNU = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        SSNU.Next.SetActive(false);

        if (IEnabledIt)
        {
            SSNU.UI.SetActive(false);
        }
        

        base.OnFinish();
    }
}
