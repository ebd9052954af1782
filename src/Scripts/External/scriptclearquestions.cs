/*
 * A script step that tells Questionnaire to clear its questions, then finishes at once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class scriptclearquestions : ScriptStep
{
    public override void Begin()
    {
        base.Begin();

        Questionnaire.ClearQuestions();

        Finished();
    }
}
