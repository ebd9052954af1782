/*
 * Spawns a floating 2D tag beside the object this behaviour sits on, and sends its edited
 * placement back to a server. Apply picks an indicator prefab by Style and parses the string
 * parameters into vectors. It hands the target, offset and facing to an EffectHandler, which does
 * the per-frame following, and returns the handler and the tag as a Created record. Unapply
 * destroys the tag. SavePlacement reads the handler's current offset, facing, scale and colours,
 * and posts only the values that differ from the defaults through ARDIServer.CallAPI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DynamicFlatIndicator : DynamicBehaviour
{
    private GameObject Targ;
    /// <summary>
    /// The spawned tag instance, kept so Unapply can destroy it.
    /// </summary>
    private GameObject Indicator;
    /// <summary>
    /// All parameters are strings parsed in Apply; vector ones are comma-separated triples such as
    /// "1,0,0".
    /// </summary>
    public string Text = "HERE";
    public string Offset = "1,0,0";
    public string Facing = "-1,0,0";
    public string Scale = "0.5";
    public string Style = "Large 2D";
    public string Colour = "0,1,0";
    public string LockToCamera = "1";
    public string TextColour = "0,0,0";
    public override Created Apply()
    {
        Targ = gameObject;
        string TargetPiece = "LargeIndicator";
        // Style is matched lowercased with spaces removed, so "Small Top 2D" and "smalltop" both
        // pick SmallIndicatorTop; any other style, including the default "Large 2D", keeps
        // LargeIndicator.
        switch (Style.ToLower().Replace(" ", ""))
        {
            case "smalltop2d":
            case "smalltop":
                TargetPiece = "SmallIndicatorTop";
                break;
            case "smallmid2d":
            case "smallmid":
                TargetPiece = "SmallIndicatorMid";
                break;
            case "speechmid":
                TargetPiece = "BubbleIndicatorBottom";
                break;
        }


        // The prefab is loaded by path under a Resources folder; if it is missing, the base Apply
        // result is returned and no tag is made.
        GameObject G = (GameObject)Resources.Load("ScriptSystem/Indicators/2D/" + TargetPiece);
        if (G == null)
        {
            Debug.LogError("Indicator object not found - please check your Resources folder");
            return base.Apply();

        }
        GameObject GI = Instantiate(G);
        Indicator = GI;
        EffectHandler EH = GI.AddComponent<EffectHandler>();

        // PARSE PARAMETERS

        string[] Params = Offset.Split(',');
        // Offset needs three numeric parts, otherwise float.Parse throws here.
        Vector3 Off = new Vector3(float.Parse(Params[0]), float.Parse(Params[1]), float.Parse(Params[2]));

        GameObject DynObjParent = GameObject.Find("Dynamic Object Base");
        // The tag is parented under "Dynamic Object Base" only when that object exists; otherwise
        // it stays at scene root.
        if (DynObjParent != null) GI.transform.SetParent(DynObjParent.transform);

        EH.TrackTarget = gameObject;
        // Offset and LocalOffset start equal; the handler places the tag at target plus
        // LocalOffset each frame.
        EH.Offset = Off;
        EH.LocalOffset = Off;

        Params = Facing.Split(',');
        Vector3 Angle = new Vector3(float.Parse(Params[0]), float.Parse(Params[1]), float.Parse(Params[2]));


        // SavedAngle holds the facing last persisted; SavePlacement refreshes it.
        EH.LocalAngle = Angle;
        EH.SavedAngle = Angle;

        GI.SetActive(true);

        // The prefab must have children named Background, Foreground and Text, since Find returns
        // null for a missing child and .gameObject then throws.
        GameObject Back = GI.transform.Find("Background").gameObject;
        GameObject Fore = GI.transform.Find("Foreground").gameObject;
        GameObject TextObj = GI.transform.Find("Text").gameObject;

        EH.Background = Back;
        EH.Foreground = Fore;
        EH.TextObject = TextObj;
        EH.Text = TextObj.GetComponent<UnityEngine.UI.Text>();
        EH.Name = Targ.name + " Tag";

        // A fixed-size collider offset to one side of the tag gives ray-based interaction
        // something to hit.
        BoxCollider BC = GI.AddComponent<BoxCollider>();
        BC.size = new Vector3(10, 8, 1);
        BC.center = new Vector3(-5, 0, 0);
        GI.layer = LayerMask.NameToLayer("Interactive"); // Set the indicator to the Interactive layer so it can be used for VR teleporting without affecting collision


        if (ParseBool(LockToCamera, "LockToCamera"))
        {
            EH.TrackCamera = true;
        }

        EH.Creator = this;
        // Initialize must come after the fields above are set, as it reads TrackTarget, Name,
        // TrackCamera and LocalAngle.
        EH.Initialize();

        // A SimpleFaceCamera already on the target is reported in the Created record along with
        // the handler.
        SimpleFaceCamera SFC = gameObject.GetComponent<SimpleFaceCamera>();
        if (SFC != null)
        {
            this.Internals.Add(SFC);
        }
        Internals.Add(EH);
        Bounds TargetBounds = new Bounds(Targ.transform.position, Vector3.zero);
        foreach (MeshRenderer R in Targ.GetComponentsInChildren<MeshRenderer>())
        {
            TargetBounds.Encapsulate(R.bounds);
        }
        // Scale falls back to 1 when it does not parse; "0.5" halves the tag on every axis.
        float scaleParam = 1.0f;
        try
        {
            scaleParam = float.Parse(Scale);
        }
        catch
        {
        }

        GI.transform.localScale = new Vector3(scaleParam, scaleParam, scaleParam);

        UnityEngine.UI.Text Txt = GI.GetComponentInChildren<UnityEngine.UI.Text>();
        Txt.text = Text;
        Txt.color = ParseColour(TextColour);

        try
        {
            Params = Colour.Split(',');
            Off = new Vector3(float.Parse(Params[0]), float.Parse(Params[1]), float.Parse(Params[2]));
        }
        catch
        {
        }
        // Colour is applied as RGB to the image on the child named Foreground, so "0,1,0" gives
        // green.
        foreach (UnityEngine.UI.Image I in GI.GetComponentsInChildren<UnityEngine.UI.Image>())
        {

            if (I.gameObject.name == "Foreground")
            {
                I.color = new Color(Off.x, Off.y, Off.z);
            }
        }

        return new Created(Internals.ToArray(), new GameObject[] { GI });
    }

    public override void Unapply()
    {
        if (Indicator != null)
            Destroy(Indicator);
    }
    /// <summary>
    /// G is the spawned tag carrying the EffectHandler, and its TrackTarget must carry an Identity
    /// whose ARDIID names the asset to update.
    /// </summary>
    public override void SavePlacement(GameObject G)
    {
        EffectHandler EH = G.GetComponent<EffectHandler>();
        // The defaults mirror the field initialisers; a value is sent only when its text form
        // differs from them.
        string DefOffset = "1,0,0";
        string DefAngle = "-1,0,0";
        string DefScale = "0.5";
        string DefStyle = "Large 2D";
        string DefColour = "0,1,0";
        string DefTextColour = "0,0,0";



        ARDIServer Ser = DataCore.GetCore().GetComponent<ARDIServer>();
        int ID = EH.TrackTarget.GetComponent<Identity>().ARDIID;

        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("id", ID.ToString());
        dict.Add("effect", "flatindicator");



        // The comparison uses the raw float text, while the sent value is rounded to three
        // decimals: facing -1,0,0 matches DefAngle and is omitted, while -0.99,0,0 is sent as
        // atr_facing.
        string CurAngle = EH.LocalAngle.x + "," + EH.LocalAngle.y + "," + EH.LocalAngle.z;
        EH.SavedAngle = EH.LocalAngle;
        if (CurAngle != DefAngle) dict.Add("atr_facing", Math.Round(EH.LocalAngle.x, 3) + "," + Math.Round(EH.LocalAngle.y, 3) + "," + Math.Round(EH.LocalAngle.z, 3));

        // Commits the edited offset into Offset as well as sending it.
        EH.Offset = EH.LocalOffset;
        CurAngle = EH.LocalOffset.x + "," + EH.LocalOffset.y + "," + EH.LocalOffset.z;
        if (CurAngle != DefOffset) dict.Add("atr_offset", Math.Round(EH.LocalOffset.x, 3) + "," + Math.Round(EH.LocalOffset.y, 3) + "," + Math.Round(EH.LocalOffset.z, 3));

        // Only the x scale is compared and sent, since Apply sets all three axes equal.
        CurAngle = G.transform.localScale.x.ToString();
        if (CurAngle != DefScale) dict.Add("atr_scale", Math.Round(G.transform.localScale.x, 3).ToString());

        UnityEngine.UI.Image Img = EH.Foreground.GetComponent<UnityEngine.UI.Image>();
        CurAngle = Img.color.r + "," + Img.color.g + "," + Img.color.b;
        // Colours are compared and sent unrounded.
        if (CurAngle != DefColour) dict.Add("atr_colour", Img.color.r + "," + Img.color.g + "," + Img.color.b);

        Color C = EH.Text.color;
        CurAngle = C.r + "," + C.g + "," + C.b;
        if (CurAngle != DefTextColour) dict.Add("atr_textcolour", C.r + "," + C.g + "," + C.b);

        // Style is sent from this component's field, not read back from the tag.
        if (Style != DefStyle) dict.Add("atr_style", Style);
        Ser.CallAPI("asset/effects", dict, Callback);
        base.SavePlacement(G);
    }

    private void Callback(string S)
    {
        Debug.LogError("CallBack: " + S);
    }
}
