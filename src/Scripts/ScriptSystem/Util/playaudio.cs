/*
 * Script step that plays a clip from Resources on an AudioSource it adds to the main camera, and
 * finishes when playback stops. Created records that this step added the source, so Skip, OnUpdate
 * and Cleanup destroy only that source.
 */
using UnityEngine;

public class playaudio : ScriptStep
{
    public string FileName;

	private AudioSource Src;

	private bool Created = false;

    public override void Begin()
    {

		if (Src == null && Src == null)
		{
            Src = Camera.main.gameObject.AddComponent<AudioSource>();
			
            Src.loop = false;
            Src.bypassEffects = true;

			Created = true;
        }
			
        try
        {
            string PathToUse = FileName;
            // A leading slash means a path from the Resources root and is stripped; otherwise the
            // script folder is prefixed, so 'intro' in folder 'Lesson1' becomes 'Lesson1/intro'.
            if (PathToUse[0] != '/')
            {
                if (Parent.Folder != "")
                {
                    PathToUse = Parent.Folder + "/" + PathToUse;
                }
            }
            else
            {
                PathToUse = PathToUse.Substring(1);
            }

            
            Src.clip = (AudioClip)Resources.Load(PathToUse, typeof(AudioClip));

            if (Src.clip == null)
            {
                Debug.LogError("Unable To Play " + PathToUse);
            }

            Src.Play();
        }
        catch
        {
            // Any exception while loading, such as one from an empty FileName, ends the step.
            Finished();
        }
        base.Begin();
    }
	
	public override void Skip()
	{
        Src.Stop();

		if (Created)
		{
			Destroy(Src);
        }

		Created = false;
		 
        base.Skip();
    }

    public override void OnUpdate()
    {
        if (!Src.isPlaying)
        {
            if (Created)
			{
				Destroy(Src);
            }

            Created = false;
            Finished();
        }
    }

    public override void Cleanup()
	{
		if (Created)
		{
			Destroy(Src);
        }

		Created = false;
    }
}
