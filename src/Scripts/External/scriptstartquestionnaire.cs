/*
 * A blocking script step that registers its parent script with Questionnaire and copies three
 * string flags, parsed by ParseBool, into Questionnaire's settings. It then starts the test and
 * finishes on the first update where Questionnaire reports it is no longer running.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class scriptstartquestionnaire : ScriptStep
{
    public string ShuffleQuestions = "False";
    public string ShuffleAnswers = "False";
    public string ShowScore = "False";


    public override void Begin()
    {
        base.Begin();

        // Blocking keeps the step active until OnUpdate sees the questionnaire stop.
        State = StepStyle.blocking;

        Debug.Log("Starting Questionnaire");

        Questionnaire.SetActiveScript(Parent);

        if (ParseBool(ShuffleQuestions))
        {
            Questionnaire.ShuffleQuestions = true;
        }
        else
        {
            Questionnaire.ShuffleQuestions = false;
        }

        if (ParseBool(ShuffleAnswers))
        {
            Questionnaire.ShuffleAnswers = true;
        }
        else
        {
            Questionnaire.ShuffleAnswers = false;
        }

        if (ParseBool(ShowScore))
        {
            Questionnaire.ShowScore = true;
        }
        else
        {
            Questionnaire.ShowScore = false;
        }


        Questionnaire.BeginTest();

    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (!Questionnaire.Running)
        {
            Debug.Log("Stopping Questionnaire");
            Finished();
        }

    }

}
