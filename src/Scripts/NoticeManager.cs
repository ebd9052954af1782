/*
 * Keeps a grid of clickable notice icons on a UI canvas, each a clone of the hidden Basis
 * template, plus a tooltip showing a notice's name. Other code reaches the instance stored by
 * Start through the static Add and Remove calls, and later refers to each notice by the integer ID
 * that Add returns. Adding or removing only sets a flag, and Update redoes the layout on the next
 * frame, as it also does when DisplayModeScale or NameBar change visibility. Icons come from
 * PreloadedTextures or TextureHub, with pending loads polled each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NoticeManager : MonoBehaviour {

    /// <summary>
    /// Matched against a notice's IconURL, ignoring case, before any TextureHub request is made.
    /// </summary>
    public List<NoticeManager.Prebuilt> PreloadedTextures = new List<NoticeManager.Prebuilt>();

    List<Notice> Notices = new List<Notice>();

    public GameObject Basis;
    public GameObject Tooltip;
    /// <summary>
    /// ID of the notice the tooltip was last shown for; HideTooltip closes the tooltip only when
    /// called with this same ID.
    /// </summary>
    int TooltipInstance;
    public GameObject DisplayModeScale;
    public GameObject NameBar;
    public static NoticeManager Instance;
    /// <summary>
    /// Next ID to hand out; AddNotice increments it, and removing by ID resets it to one past the
    /// largest remaining ID.
    /// </summary>
    int HighestNoticeID;
    public float Spacing = 80f;
    public TextureHub Hub;
    bool Reorg;
    List<LoadingIcon> Icons = new List<LoadingIcon>();

    /// <summary>
    /// Visibility of DisplayModeScale (A) and NameBar (B) as of the last layout, so Update can tell
    /// when either has changed.
    /// </summary>
    bool WasHiddenA = false;
    bool WasHiddenB = false;

    [System.Serializable]
    public class Prebuilt{
        public string Name;
        public Texture2D Texture;
    }
	
	
	public void ShowTooltip(int Inst){
        Notice SelectedItem = null;

        foreach (Notice n in Notices){
            if (n.InstanceID == Inst){
                SelectedItem = n;
                break;
            }

        }

        if(SelectedItem==null){
            Debug.Log("Instance "+Inst+" Not Found!");
            return;
        }

        RectTransform TTP = Tooltip.GetComponent<RectTransform>();
        Tooltip.SetActive(true);
        // The tooltip sits 80 units to the right of the notice's anchored position.
        TTP.anchoredPosition = SelectedItem.Obj.GetComponent<RectTransform>().anchoredPosition + new Vector2(80, 0);
        Tooltip.GetComponentInChildren<Text>().text = SelectedItem.Name;
        TooltipInstance = Inst;
    }

    public void HideTooltip(int Inst){
        // Hide requests from other notices are ignored, so leaving one icon does not close a
        // tooltip already opened for another.
        if (TooltipInstance == Inst){
            Tooltip.SetActive(false);
        }
    }

    void Start(){
        Instance = this;
     
        Tooltip.SetActive(false);
        // Basis serves only as the template AddNotice clones; each clone is switched on by itself.
        Basis.SetActive(false);
    }

    public static int Add(string Name, string IconURL, string Script){
        return Instance.AddNotice(Name, IconURL, Script);
    }

    public static void Remove(string Name){
        Instance.RemoveNotice(Name);
    }

    public static void Remove(int ID){
        Instance.RemoveNotice(ID);
    }

    public class Notice{
        public string Name = "";
        public string IconURL = "";
        public string ClickScript = "";
        public GameObject Obj;
        public Sprite Icon;
        public int InstanceID;


        public Notice(string Nm, string Icn){
            Name = Nm;
            IconURL = Icn;
        }
    }

    private class LoadingIcon{
        public TextureHub.Request Req;
        public int InstanceID;

        public LoadingIcon(ref TextureHub.Request req, int Inst){
            Req = req;
            InstanceID = Inst;
        }
    }

    public int AddNotice(string Name, string IconURL, string ClickScript=""){

        //Already exists?
        for(int i=0;i<Notices.Count;i++){
            // Names are unique: a name already present creates nothing and returns the existing
            // notice's ID, and the new icon and script are ignored.
            if(Notices[i].Name==Name){
                return Notices[i].InstanceID;
            }
        }

        Notice No = new Notice(Name, IconURL);
        No.ClickScript = ClickScript;
        No.Obj = Instantiate(Basis);
        No.Obj.SetActive(true);
        NoticeItem NI = No.Obj.GetComponent<NoticeItem>();
        NI.Instance = HighestNoticeID;
        No.InstanceID = HighestNoticeID;


        No.Obj.name = Name;
        No.Obj.transform.localScale = Vector3.one; //turns out that the RawImage's scaling is utterly borked.

        Debug.Log("Added Notice " + Name + " ID " + NI.Instance);
        Reorg = true;

        //Loading the Texture.
        Texture2D PreTex = null;
        foreach (Prebuilt p in PreloadedTextures){
            if (p.Name.ToLower() == IconURL.ToLower()){
                PreTex = p.Texture;
                break;
            }
        }
        // A preloaded texture wins over TextureHub; if the request's texture is neither loaded nor
        // loading, the clone keeps the texture it had from Basis.
        if (PreTex != null){
            No.Obj.GetComponent<RawImage>().texture = PreTex;
        }
        else{
            TextureHub.Request Req = Hub.GetTexture(IconURL);

            if (Req.Texture != null && Req.Texture.Loaded == TextureHub.TextureBank.TexStatus.loaded){
                No.Obj.GetComponent<RawImage>().texture = Req.Texture.Tex;
            }
            else if (Req.Texture != null && Req.Texture.Loaded == TextureHub.TextureBank.TexStatus.loading){
                // Loading textures are queued with the notice's ID and assigned in Update once
                // they finish.
                LoadingIcon L = new LoadingIcon(ref Req, No.InstanceID);
                Icons.Add(L);
            }
        }


        Notices.Add(No);

        HighestNoticeID++;

        return No.InstanceID;
    }

    public void RemoveNotice(int i){
        for(int j=0;j<Notices.Count;j++){
            if(Notices[j].InstanceID==i){
                Destroy(Notices[j].Obj);
                Notices.RemoveAt(j);
                Reorg = true;

                //Make sure we're not reusing an ID...
                HighestNoticeID = 0;

                foreach(Notice n in Notices){
                    if (n.InstanceID >= HighestNoticeID){
                        HighestNoticeID = n.InstanceID + 1;
                    }
                }
                return;
            }
        }
    }

    public void RemoveNotice(string S){
        for (int i = 0; i < Notices.Count; i++){
            if (Notices[i].Name == S){
                if (Notices[i].InstanceID == TooltipInstance){
                    HideTooltip(TooltipInstance);
                }
                Destroy(Notices[i].Obj);
                Notices.RemoveAt(i);
                Reorg = true;
                return;
            }
        }
    }

    void Reorganise(){
        Reorg = false;
        float x = 10;
        float y = 10;

        // Layout starts at 10,10; a hidden DisplayModeScale moves the start to y = -50, a hidden
        // NameBar moves it to x = -50, and when both are hidden only x moves.
        if(DisplayModeScale.activeSelf){
            WasHiddenA = false;
        }
        else{
            WasHiddenA = true;
        }

        if(NameBar.activeSelf){
            WasHiddenB = false;
        }
        else{
            WasHiddenB = true;
        }

        if(WasHiddenA && WasHiddenB){
            x = -50; y = 10;
        }
        else if(WasHiddenA){
            y = -50;
        }
        else if(WasHiddenB){
            x = -50;
        }

        float FromX = x;
        float FromY = y;

        // Notices stack along y, Spacing apart, starting a new column once y passes 400: with
        // Spacing 80 from y = 10 a column holds 10, 90, 170, 250 and 330, and the sixth notice
        // starts the next column.
        foreach(Notice n in Notices){
            RectTransform rt = n.Obj.GetComponent<RectTransform>();
            rt.SetParent(Basis.transform.parent);
            rt.anchoredPosition = new Vector2(FromX, FromY);

            FromY += Spacing;

            if (FromY > 400f){
                FromX += Spacing;
                FromY = y;
            }
        }

        // Any open tooltip is closed on every layout.
        Tooltip.SetActive(false);
    }

    void Update(){
        if (Reorg){
            Reorganise();
        }

        if(Icons.Count>0){
            for(int i=0;i<Icons.Count;i++){
                // Entries are removed once loaded or failed, and i steps back so the next entry is
                // not skipped; a loaded texture whose notice is already gone is simply dropped.
                if(Icons[i].Req.Texture.Loaded==TextureHub.TextureBank.TexStatus.loaded){
                    foreach(Notice n in Notices){
                        if(n.InstanceID==Icons[i].InstanceID){
                            Texture2D Tx = Icons[i].Req.Texture.Tex;
                            Tx.filterMode = FilterMode.Trilinear;
                            n.Obj.GetComponent<RawImage>().texture = Tx;
                            break;
                        }
                    }
                    Icons.RemoveAt(i);
                    i--;
                }
                else if (Icons[i].Req.Texture.Loaded == TextureHub.TextureBank.TexStatus.failed){
                    Icons.RemoveAt(i);
                    i--;
                }
            }
        }



        //Check if Reorganisation is required
        if (DisplayModeScale.activeSelf){
            // Shown now but hidden at the last layout, or the reverse, means the start position is
            // out of date; Reorganise records the new state.
            if (WasHiddenA)
                Reorganise();
        }
        else{
            if (!WasHiddenA)
                Reorganise();
        }

        if (NameBar.activeSelf){
            if (WasHiddenB){
                Reorganise();
            }
        }
        else{
            if (!WasHiddenB){
                Reorganise();
            }
        }
        
    }

    public void Execute(int InstanceID){
        for (int i = 0; i < Notices.Count; i++){
            if (Notices[i].InstanceID == InstanceID){
                // Any non-empty script cancels the orbital first; the script is split on ':' and
                // only VISIONMODE acts, setting both the mode and sub-mode to the second term, so
                // VISIONMODE:X sets both to X.
                if (Notices[i].ClickScript!=""){
                    OrbitalAttract.CancelOrbital();
                    Debug.Log("Executing: " + Notices[i].ClickScript);
                    string[] Term = Notices[i].ClickScript.Split(':');
                    if (Term[0] == "VISIONMODE"){
                        DisplayModeBase D = DataCore.GetCore().GetComponent<DisplayModeBase>();
                        D.ModeName = Term[1];
                        D.SubModeName = Term[1];
                    }
                }
                break;
            }
        }

        // The tooltip for this ID is hidden whether or not a notice or script matched.
        HideTooltip(InstanceID);
    }
}
