/*
 * Script step for movie playback: Begin fetches the ScriptSystemNewUI from the main camera.
 * OnUpdate finishes the step once CurrentMovie is null or no longer playing.
 */
using UnityEngine;

public class playvideo : ScriptStep
{
    public string FileName;
    

    private bool MovieTexturePlaying;

    ScriptSystemNewUI SSUI;

    MovieTexture CurrentMovie;

    public override void Begin()
    {
        

        SSUI = Camera.main.GetComponent<ScriptSystemNewUI>();

        string Path = FileName;

        

        

        

        base.Begin();
    }

    public override void Skip()
    {
        // Stops and clears the movie only while it plays; a stopped movie keeps its reference.
        if (CurrentMovie != null)
        {
            if (CurrentMovie.isPlaying)
            {
                CurrentMovie.Stop();
                CurrentMovie = null;
                MovieTexturePlaying = false;
            }
        }
        base.Skip();
    }
    

    public override void OnUpdate()
    {
        if (CurrentMovie == null) { Debug.Log("Movie Complete!"); Finished(); return; }
        if (!CurrentMovie.isPlaying)
        {
            Debug.Log("Movie Complete!");
            Finished();
            return;
        }
    }

    public override void Cleanup()
    {

    }
}
