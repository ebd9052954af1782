/*
 * Fades the screen to black and back when interacted with, optionally setting a shared property
 * while the screen is fully black. OnGUI advances Step from 1 (fade in over one second) to 2 (one
 * frame of solid black, where the property is set) to 3 (fade out over one second) and back to 0,
 * which draws nothing.
 */
using UnityEngine;

public class ScreenFade : Interaction
{
    public string VariableName = "";
    public string VariableValue = "";
    public bool AndBackAgain = true;
    int Step = 0;
    public Texture2D Black;
    float Timing = -1;
    SharedProperty Prop;

    void Start()
    {
		if (VariableName != "")
		{
        	// The property is connected only when a name is given; without one the fade runs
        	// without setting anything.
        	Prop = InteractionSystem.Connect(gameObject, VariableName);
        }
        base.Start();
        
    }

    public override void Interact(Interactor I)
    {
        Timing = Time.time;
        Step = 1;
    }

    private void OnGUI()
    {
        if (Step == 3)
        {
            float Age = Time.time - Timing;
            if (Age >= 1f)
            {
                Timing = Time.time;
                Age = 1f;
                Step = 0;
            }
            // Inverting the elapsed time makes alpha fall from 1 to 0, e.g. 0.25 s into the
            // fade-out draws at alpha 0.75.
            Age = 1f - Age;
            GUI.color = new Color(1,1, 1, Age);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Black);
            GUI.color = Color.white;
        }
		else
		if (Step == 2)
		{
			Step = 3;
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Black);
			if (Prop!=null)
			{	
				Prop.Set(VariableValue);
			}
		}
        else
            if (Step == 1)
            {
                float Age = Time.time - Timing;
                if (Age >= 1f)
                {
                    Step = 2;
                    Timing = Time.time;
                    Age = 1f;
                }
                GUI.color = new Color(1,1, 1, Age);
                GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Black);
                GUI.color = Color.white;
            }
        
    }

}
