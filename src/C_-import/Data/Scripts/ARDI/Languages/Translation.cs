/*
 * Loads a language-specific text table of titles and descriptions and fetches a matching audio
 * clip for each entry. On start the language code is taken from the current culture, and a
 * coroutine downloads "translation.txt" from the folder for that language, falling back to the
 * default language folder if the download fails. LoadText parses the text into TranslatedItem
 * entries and starts one audio download per entry, each through a ClipLoad that the caller can
 * poll. URLBase is shared state: both coroutines fill in and normalise it, and the audio downloads
 * run after the table load, so they reuse the base it chose.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Globalization;

public class Translation: MonoBehaviour {

    /// <summary>
    /// Handle for one asynchronous clip download; State starts at downloading (the enum's first
    /// value) and moves to complete or failed when DownloadAudio finishes.
    /// </summary>
    public class ClipLoad
    {
        public enum ClipState
        {
            downloading,
            failed,
            complete
        };

        public ClipState State;
        public AudioClip Clip;
        public string Name;

    }

    public class TranslatedItem
    {
        public Translation Parent;
        public string Name;
        public string Title;
        public string Description;

        /// <summary>
        /// Returns at once with a ClipLoad still in the downloading state; Clip stays null until
        /// State becomes complete.
        /// </summary>
        public ClipLoad GetAudioClip()
        {
            ClipLoad CL = new ClipLoad();
            CL.Name = Name;
            Parent.FetchAudioClip(CL);
            return CL;
        }
    }

    /// <summary>
    /// Holds every ClipLoad passed to FetchAudioClip.
    /// </summary>
    private List<ClipLoad> AwaitingAudio = new List<ClipLoad>();
    public string CountryCode = "en";
    public string DefaultCountryCode = "en";
    public string URLBase = "";

    [HideInInspector]
    public Dictionary<string, TranslatedItem> Translations = new Dictionary<string, TranslatedItem>();

    public bool LoadingComplete = false;


    IEnumerator DownloadAudio( ClipLoad CL)
    {
        if (URLBase == "")
        {
            URLBase = "file:///" + Application.streamingAssetsPath + "/ARDI"; 
        }
        if (URLBase[URLBase.Length - 1] == '/')
        {
            URLBase = URLBase.Substring(0, URLBase.Length - 1);
        }
        if (!URLBase.Contains("://"))
        {
            URLBase = "file:///" + URLBase;
        }
        string FileLocation = URLBase + "/" + CountryCode + "/" + CL.Name + ".ogg";
        WWW Request = new WWW(FileLocation);
        yield return Request;
        if (String.IsNullOrEmpty(Request.error))
        {
            CL.State = ClipLoad.ClipState.complete;
            CL.Clip = Request.GetAudioClip();
            CL.Clip.name = (CL.Name + ".ogg");
            
        }
        else
        {
            FileLocation = URLBase + "/" + CountryCode + "/" + CL.Name + ".mp3";
            Request = new WWW(FileLocation);
            yield return Request;
            if (String.IsNullOrEmpty(Request.error))
            {
                CL.State = ClipLoad.ClipState.complete;
                CL.Clip = Request.GetAudioClip();
                CL.Clip.name = (CL.Name + ".mp3");
            }
            else
            {
                FileLocation = URLBase + "/" + CountryCode + "/" + CL.Name + ".wav";
                Request = new WWW(FileLocation);
                yield return Request;
                if (String.IsNullOrEmpty(Request.error))
                {
                    CL.Clip = Request.GetAudioClip();
                    CL.State = ClipLoad.ClipState.complete;
                    CL.Clip.name = (CL.Name + ".wav");
                }
                else
                {
                    // Reached only when all three extensions fail; Clip stays null.
                    CL.State = ClipLoad.ClipState.failed;
                }

            }
        }





    }

    public bool FetchAudioClip(ClipLoad CL)
    {
        AwaitingAudio.Add(CL);
        StartCoroutine(DownloadAudio(CL));
        return true;
    }

    // Use this for initialization
    void Start () {
        // Replaces the inspector value with the two-letter language of the current culture, e.g.
        // "de".
        CountryCode = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        LoadTranslation();
	}

    public void LoadTranslation()
    {
        StartCoroutine(LoadTranslationCoRoutine());
    }

    public IEnumerator LoadTranslationCoRoutine()
    {
        if (URLBase == "")
        {
            URLBase = Application.streamingAssetsPath +"/ARDI";
        }
        if (URLBase[URLBase.Length - 1] == '/')
        {
            URLBase = URLBase.Substring(0, URLBase.Length - 1);
            Debug.Log("Loading: " + URLBase);
        }
        string FileLocation = URLBase + "/" + CountryCode + "/translation.txt";
        if (!FileLocation.Contains("://"))
        {
            FileLocation = "file:///" + FileLocation;
        }
        

        WWW Request = new WWW(FileLocation);
        yield return Request;
        if (String.IsNullOrEmpty(Request.error))
        {
            LoadText(Request.text);
        }
        else
        {
            Debug.Log("Error loading file or couldnt find file: "+FileLocation +" Error: "+ Request.error);
            // Overwrites CountryCode, so the audio downloads started by LoadText also look in the
            // default language's folder.
            CountryCode = DefaultCountryCode;
            FileLocation = URLBase + "/" + CountryCode + "/translation.txt";
            if (!FileLocation.Contains("://"))
            {
                FileLocation = "file:///" + FileLocation;
            }
            Request = new WWW(FileLocation);
            yield return Request;
            if (String.IsNullOrEmpty(Request.error))
            {
                LoadText(Request.text);
            }
            else
            {
                Debug.Log("Error loading file or couldnt find file: " + FileLocation + " Error: " + Request.error);
            }
        }
    }

    public TranslatedItem Get(string S)
    {
        if (Translations.ContainsKey(S)) { return Translations[S]; }
        return null;
    }

    public void LoadText( string text)
    {
        // Windows line endings are normalised first, so "\r\n" yields one break rather than an
        // extra empty line.
        string[] Lines = text.Replace("\r\n", "\n").Split( new string[]{ "\n", "\r" }, StringSplitOptions.None);
        for(int i = 0; i < Lines.Length; i++)
        {
            // An entry is a line starting with ':' that holds the key, followed by a title line
            // and a description line. For example ":Pump", "Pump 1", "Feeds tank" gives key
            // "Pump".
            if(i < Lines.Length && Lines[i].Length > 0 && Lines[i][0] == ':')
            {
                TranslatedItem TI = new TranslatedItem();
                TI.Parent = this;
                string Act = Lines[i].Substring(1);
                TI.Name = Act;
                // Starts the audio download for this key; the returned ClipLoad is not stored
                // here.
                TI.GetAudioClip();
                i++;
                TI.Title = Lines[i];
                i++;
                TI.Description = Lines[i];
                // Together with the loop's own increment, this skips past the line after the
                // description, which is treated as a separator.
                i++;

                // Dictionary.Add throws on a key that is already present, so each key may appear
                // only once across every LoadText call.
                Translations.Add(TI.Name, TI);
            }
        }
        // Set even when no entries were found; it only marks that parsing has run.
        LoadingComplete = true;
        
    }



}
