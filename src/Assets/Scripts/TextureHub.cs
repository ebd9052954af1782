/*
 * Caches textures by URL and downloads them with at most SimDownloads requests running at once.
 * GetTexture returns a Request wrapping the shared TextureBank for a URL, creating it unloaded and
 * flagging Update on first sight; callers then poll its Loaded status and Tex. Update launches
 * downloads for unloaded entries until the limit is hit, and GrabTexture resolves the address,
 * fetches it with WWW and reports to DownloadSuccess or DownloadFailed, which free the slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TextureHub : MonoBehaviour {
    int currentDownloads = 0;
    public int SimDownloads = 2;

    public class Request
    {
        public string Name;
        public TextureBank Texture;
        public Request(string N, TextureBank B) { Name = N; Texture = B; }
    }

    /// <summary>
    /// Keyed by the URL as the caller gave it, which is also the name passed to the download
    /// callbacks, so lookups still match after GrabTexture rewrites the address.
    /// </summary>
    private Dictionary<string, TextureBank> Bank = new Dictionary<string, TextureBank>();

    public class TextureBank
    {
        public enum TexStatus
        {
            unloaded, loading, loaded, failed
        }
        public Texture2D Tex;
        public TexStatus Loaded;
    }

    IEnumerator GrabTexture(string UR)
    {
        string ur = UR;

        // Paths starting with / are resolved against the server's FullURL, e.g. "/img/a.png"
        // becomes FullURL plus "/img/a.png".
        if (ur[0] == '/')
        {
            var ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
            string[] Parts = ur.Split('/');

            if (Parts[0] == "s")
            {
                ur = "";
                for (int i = 2; i < Parts.Length; i++)
                {
                    ur += "/";
                    ur += Parts[i];
                }
            }

            // Drops the first three segments, so "/s/x/a.png" becomes FullURL plus "/a.png".
            if (Parts[0] == "" && Parts[1] == "s")
            {
                ur = "";
                for (int i = 3; i < Parts.Length; i++)
                {
                    ur += "/";
                    ur += Parts[i];
                }
            }

            ur= ARDI.FullURL + ur;
        }

        ur = ur.Replace(" ", "+");
        Debug.Log("Hub is loading texture " + ur);
        if (ur.Contains("http") == false)
        {
            // Addresses without http get the server's protocol prefixed.
            ur = DataCore.GetCore().GetComponent<ARDIServer>().GetProtocol() + "://" + ur;
        }
        Debug.Log("Requesting: " + ur);
        WWW Request = new WWW(ur);
        // The coroutine resumes once the WWW request has finished.
        yield return Request;

        if (!string.IsNullOrEmpty(Request.error))
        {
            // Callbacks receive the original URL so they find the Bank entry.
            DownloadFailed(UR, Request.error);
        }
        else
        {
            DownloadSuccess(UR, Request.texture);
        }
    }

    public void CacheTexture(string URL)
    {
        GetTexture(URL);
    }

    /// <summary>
    /// Repeated calls for one URL share a single TextureBank, so every caller sees the result of
    /// one download.
    /// </summary>
    public Request GetTexture(string URL)
    {
        if (Bank.ContainsKey(URL))
            return new Request(URL, Bank[URL]);
        TextureBank B = new TextureBank();
        Bank.Add(URL, B);
        // Tells Update there is at least one entry to scan for.
        Unloaded = true;
        return new Request(URL, B);
    }

    void DownloadFailed(string Name, string Message)
    {
        Debug.LogWarning("Download Failed for " + Name + " - " + Message);
        try
        {
            Bank[Name].Loaded = TextureBank.TexStatus.failed;
        }
        catch (System.Exception E)
        {
            Debug.LogError(E.Message + " / " + E.StackTrace);
        }
        // Frees the download slot whether or not the Bank update worked.
        currentDownloads--;
    }

    void DownloadSuccess(string Name, Texture T)
    {
        try
        {
            Bank[Name].Loaded = TextureBank.TexStatus.loaded;
            Bank[Name].Tex = (Texture2D)T;
        }
        catch (System.Exception E)
        {
            Debug.LogError(E.Message + " / " + E.StackTrace);
        }
        currentDownloads--;
    }

    void LaunchDownload(string Name, TextureBank B)
    {
        currentDownloads++;
        // Marked loading before the coroutine starts so later scans skip this entry.
        B.Loaded = TextureBank.TexStatus.loading;
        StartCoroutine(GrabTexture(Name));
    }

    bool Unloaded = false;

    void Update () {
        if (Unloaded)
        {
            // At the limit Unloaded stays set, so the scan is retried on a later frame.
            if (currentDownloads >= SimDownloads) return;

            if (currentDownloads < SimDownloads)
            {
                foreach (KeyValuePair<string, TextureBank> P in Bank)
                {
                    if (P.Value.Loaded == TextureBank.TexStatus.unloaded)
                    {
                        LaunchDownload(P.Key, Bank[P.Key]);
                        // Returns with Unloaded still set; remaining unloaded entries are picked
                        // up on later frames.
                        if (currentDownloads >= SimDownloads) return;
                    }
                }
            }

            // Cleared only after a full pass found no unloaded entry left to start.
            Unloaded = false;
        }
    }
}
