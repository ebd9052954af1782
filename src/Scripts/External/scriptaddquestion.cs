using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class scriptaddquestion : ScriptStep
{
    public string Image;

    public string Question = "";
    public string Answers = "";
    public string CorrectAnswer = "0";
    public string Index = "NULL";

    ScriptSystem2.ScriptResource TextureResource;
    Material mat;

    int CorrectAnswerNum;

    public override void Begin()
    {
        base.Begin();

        // With Image set, the question is added in OnUpdate once the resource resolves. Without
        // it, the question is added and the step finishes here in Begin.
        if (Image != null)      // If our picture is not null
        {
            Debug.Log("Image found, trying to add it");
            TextureResource = Parent.GetExternalResource(Image);            // Try to get the image
        }
        else
        {
            // Answers are split on commas, so one answer cannot contain a comma. For example,
            // "Red,Green,Blue" gives three answers.
            string[] AnswerList = Answers.Split(',');
            CorrectAnswerNum = int.Parse(CorrectAnswer);
            Questionnaire.AddQuestion(Question, AnswerList, CorrectAnswerNum, Index);
            Finished();
        }


    }

    public override void OnUpdate()
    {
        // This is polled until the download reaches failed or success. Any other state leaves the
        // step running with no question added.
        if (TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.failed)
        {
            // The image could not be found or downloaded, so add the question without it
            string[] AnswerList = Answers.Split(',');
            CorrectAnswerNum = ParseInt(CorrectAnswer, 0);
            Questionnaire.AddQuestion(Question, AnswerList, CorrectAnswerNum, Index);
            Finished();
            return;
        }

        if (TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.success)            // If the image successfuly was downloaded
        {
            Debug.Log("Succeeded in finding image");

            // Put the new image into memory and save it as a texture
            Texture2D texture1 = new Texture2D(TextureResource.Content.texture.width, TextureResource.Content.texture.height);
            TextureResource.Content.LoadImageIntoTexture(texture1);

            string[] AnswerList = Answers.Split(',');
            CorrectAnswerNum = ParseInt(CorrectAnswer, 0);
            Questionnaire.AddQuestion(Question, AnswerList, CorrectAnswerNum, texture1, Index);
            Finished();
        }
    }
}
