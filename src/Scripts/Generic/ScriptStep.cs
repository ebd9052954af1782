/*
 * Base type for script commands run by a ScriptSystem2: subclasses keep attribute values as
 * strings, override Begin and, when work spans frames, OnUpdate, then call Finished, as
 * scriptaddquestion and scriptrunscript do. Begin moves State from stopped to running and Finished
 * sets it back to stopped, while a subclass may set other states such as blocking. The static
 * helpers turn attribute strings into ints, floats, bools, colours, vectors and ARDI names, and
 * most return a fallback value instead of throwing on bad input.
 */
using System;
using System.Globalization;
using UnityEngine;


public class ScriptStep
{
    public enum StepStyle { running, stopped, blocking, persistent, finished, pending};      // The state of the script step
    /// <summary>
    /// The owning script; subclasses read Parent.Folder and fetch external resources through it.
    /// </summary>
    public ScriptSystem2 Parent;
    public StepStyle State = StepStyle.stopped;

    /// <summary>
    /// Only a stopped step is switched to running, so a state set before calling base.Begin is
    /// kept; subclasses call this first and may then change State, as scriptrunscript does to
    /// block.
    /// </summary>
    public virtual void Begin()
    {
        if (State == StepStyle.stopped)
        {
            State = StepStyle.running;
        }
    }
    public virtual bool AllowChildren()
    {
        return true;
    }

    public virtual void OnFinish()
    {

    }

    public virtual void Skip()
    {
    }

    public virtual void Cleanup()
    {
    }

    public virtual void OnUpdate()
    {
    }

    /// <summary>
    /// ScriptStep is not a UnityEngine.Object, so these wrappers give subclasses the same short
    /// Destroy and Instantiate calls that MonoBehaviour code has.
    /// </summary>
    protected static void Destroy(UnityEngine.Object O, float T = 0f)
    {
        UnityEngine.Object.Destroy(O, T);
    }

    protected static T Instantiate<T>(T Original) where T : UnityEngine.Object
    {
        return UnityEngine.Object.Instantiate(Original);
    }

    /// <summary>
    /// State is reset before OnFinish runs, so an OnFinish override already sees the step as
    /// stopped.
    /// </summary>
    protected void Finished()           // Starts the script again by forcing the state to stopped.
    {
        State = StepStyle.stopped;
        OnFinish();
    }


    /// <summary>
    /// Case-insensitive and accepts y, 1, yes, true and on, which is wider than ParseBool, so "on"
    /// is true here but false there.
    /// </summary>
    public static bool BoolActive(string S)
    {
        string b = S.ToLower();

        if ((b == "y") || (b == "1") || (b == "yes") || (b == "true") || (b == "on"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Scans every active Identity in the scene on each call and returns the first one whose ARDIID
    /// matches and is not Secondary, or null when none does.
    /// </summary>
    public static GameObject GetObjectByARDIID(int id)
    {
        
        foreach (Identity I in GameObject.FindObjectsOfType<Identity>()) {
            if (I.ARDIID == id && !I.Secondary)
            {
                return I.gameObject;
            }
        }
            return null;
    }

    /// <summary>
    /// Parses with the current culture; any failure, including null or text such as "abc", returns
    /// Default.
    /// </summary>
    public static int ParseInt(string S, int Default)
    {
        try
        {
            return int.Parse(S);
        }
        catch
        {
            return Default;
        }
    }

    /// <summary>
    /// Positive numeric strings are replaced by the name of the relationship with that ID; "0",
    /// negatives, unmatched IDs and non-numeric text such as "abc" come back unchanged.
    /// </summary>
    public static string ParseRelationship(string S)
    {
        try
        {
            int I = int.Parse(S);
            if (I > 0)          // If the number is greater than 0
            {
                // Find and replace it with the ID of the relationship
                ARDIServer ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>();
                foreach(ARDIServer.Rel R in ARDIServer.ARDIRelationships)
                {
                    if (R.ID == I)
                    {
                        return R.Name;
                    }
                }
            }
            return S;                       // Otherwise do nothing.
        }
        catch
        {
            return S;                   // Can't interpret at all, so return inputted string
        }
    }

    /// <summary>
    /// Same lookup against ARDIProperties: "7" becomes the name of property 7 if one exists,
    /// otherwise the input is returned.
    /// </summary>
    public static string ParseProperty(string S)
    {
        try
        {
            int I = int.Parse(S);
            if (I > 0)          // If the number is greater than 0
            {
                // Find and replace it with the ID of the property
                ARDIServer ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>();
                foreach (ARDIServer.Prop R in ARDIServer.ARDIProperties)
                {
                    if (R.ID == I)
                    {
                        return R.Name;
                    }
                }
            }
            return S;                       // Otherwise do nothing.
        }
        catch
        {
            return S;                   // Can't interpret at all, so return inputted string
        }
    }

    /// <summary>
    /// Empty and malformed strings give 0; the invariant culture makes "0.4" parse as 0.4 whatever
    /// the device locale.
    /// </summary>
    public static float ParseFloat(string S, string BindPoint="", MonoBehaviour MB = null, string Path = "")     // Converts string to floati  
    {
        if (S == "")
        {
            return 0.0f;
        }

        try
        {
            return float.Parse(S, CultureInfo.InvariantCulture);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Unlike ParseProperty there is no positive check, so "0" and negative IDs are also looked up
    /// before falling back to the input.
    /// </summary>
    public static string TranslatePropIDToName(string S)
    {
        try
        {
            int I = int.Parse(S);
            // Find and replace it with the ID of the property
            ARDIServer ARDIServer = DataCore.GetCore().GetComponent<ARDIServer>();
            foreach (ARDIServer.Prop R in ARDIServer.ARDIProperties)
            {
                if (R.ID == I)
                {
                    return R.Name;
                }
            }
            return S;                       // Otherwise do nothing.
        }
        catch
        {
            return S;
        }

    }

    public static string ParseString(string S)          // Returns the string (probably, need checks)
    {
        return S;
    }

    /// <summary>
    /// Empty input becomes opaque black; a leading '#' is first tried as an HTML colour string.
    /// </summary>
    public static Color ParseColour(string S, string BindPoint = "", MonoBehaviour MB = null)
    {
        if (S == "")
        {
            S = "0,0,0,1";
        }
        if (S[0] == '#')
        {
            float Scale = System.Convert.ToInt32(S.Substring(1, 2), 16) / 255f;
            string ScaleS = Scale.ToString();
            Color HexColour;
            if (ColorUtility.TryParseHtmlString(S, out HexColour))
            {
                return HexColour;
            }
        }

        // Reached for non-hex input or hex that failed to parse; four or more components give
        // RGBA, three give RGB with alpha 1, so "1,0.5,0" becomes (1, 0.5, 0, 1); fewer parts or
        // bad numbers fall through to white.
        string[] S2 = (S.Split(new char[] { ',' }));

        try
        {
            if (S2.Length > 3)
            {
                return new Color(float.Parse(S2[0], CultureInfo.InvariantCulture),
                                float.Parse(S2[1], CultureInfo.InvariantCulture),
                                float.Parse(S2[2], CultureInfo.InvariantCulture),
                                float.Parse(S2[3], CultureInfo.InvariantCulture));
            }
            else
            {
                return new Color(float.Parse(S2[0], CultureInfo.InvariantCulture),
                                float.Parse(S2[1], CultureInfo.InvariantCulture),
                                float.Parse(S2[2], CultureInfo.InvariantCulture),
                                1.0f);
            }
        }
        catch
        {
        }

        return Color.white;
    }

    /// <summary>
    /// Splits on commas, or on spaces when no comma is present, and expects x, y, z, w in that
    /// order; failure returns new Quaternion(), whose components are all zero rather than the
    /// identity.
    /// </summary>
    public static Quaternion ParseQuaternion(string S)
    {
        try
        {
            string[] L = S.Split(new char[] { ',' });

            if (L.Length == 1)
            {
                L = S.Split(new char[] { ' ' });
            }

            return new Quaternion(float.Parse(L[0], CultureInfo.InvariantCulture), float.Parse(L[1], CultureInfo.InvariantCulture), float.Parse(L[2], CultureInfo.InvariantCulture), float.Parse(L[3], CultureInfo.InvariantCulture));
        }
        catch
        {
        }
        return new Quaternion();
    }

    /// <summary>
    /// Uses the same comma-then-space split as ParseQuaternion, so "1 2 3" and "1,2,3" both give
    /// (1, 2, 3); failure gives zero.
    /// </summary>
    public static Vector3 ParseVector3(string S)            // Returns a vector 3 with no adjustment
    {
        try
        {
            string[] L = S.Split(new char[] { ',' });
            if (L.Length == 1)
            {
                L = S.Split(new char[] { ' ' });
            }

            return new Vector3(float.Parse(L[0], CultureInfo.InvariantCulture), float.Parse(L[1], CultureInfo.InvariantCulture), float.Parse(L[2], CultureInfo.InvariantCulture));

        }
        catch
        {
            return Vector3.zero;
        }
    }

    public static Vector2 ParseVector2(string S)        // Returns the vector 2 with NO position transformation, convert to ARDI if you need that.
    {
        try
        {
            string[] L = S.Split(new char[] { ',' });
            return new Vector3(float.Parse(L[0], CultureInfo.InvariantCulture), float.Parse(L[1], CultureInfo.InvariantCulture));

        }
        catch
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Splits only on commas, so "1 2 3" yields Vector3.zero; scriptshow360 passes this result to
    /// ARDIToUnity for conversion.
    /// </summary>
    public static Vector3 ParsePosition(string S)       // Returns the position in the order it was written.
    {
        try
        {
            string[] L = S.Split(new char[] { ',' });
            return new Vector3(float.Parse(L[0], CultureInfo.InvariantCulture), float.Parse(L[1], CultureInfo.InvariantCulture), float.Parse(L[2], CultureInfo.InvariantCulture));
        }
        catch
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Accepts only 1, yes and true, ignoring case; anything else, including "on" or "y", is false.
    /// </summary>
    public static bool ParseBool(string S)
    {
        string B = S.ToLower();
        if (B == "1")
        {
            return true;
        }
        if (B=="yes")
        {
            return true;
        }
        if (B == "true")
        {
            return true;
        }
        return false;
    }
}
