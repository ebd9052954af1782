using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Static versions of ScriptStep helpers for code outside steps. ParsePosition here swaps y and z,
/// and ParseColour and ParseVector2 parse with the current culture.
/// </summary>
public static class ScriptStepUtils
{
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

        string[] S2 = (S.Split(new char[] { ',' }));

        try
        {
            if (S2.Length > 3)
            {
                return new Color(float.Parse(S2[0]),
                                float.Parse(S2[1]),
                                float.Parse(S2[2]),
                                float.Parse(S2[3]));
            }
            else
            {
                return new Color(float.Parse(S2[0]),
                                float.Parse(S2[1]),
                                float.Parse(S2[2]),
                                1.0f);
            }
        }
        catch
        {
        }

        return Color.white;
    }

    /// <summary>
    /// Catmull-Rom point between p1 (t = 0) and p2 (t = 1). p0 and p3 only shape the tangents.
    /// </summary>
    public static Vector3 GetCatmullRomPosition(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        // The coefficients of the cubic polynomial (except the 0.5f * which I added later for performance)
        Vector3 a = 2f * p1;
        Vector3 b = p2 - p0;
        Vector3 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
        Vector3 d = -p0 + 3f * p1 - 3f * p2 + p3;

        // The cubic polynomial: a + b * t + c * t^2 + d * t^3
        return 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));
    }

    /// <summary>
    /// Example: points 0,1,2,3 at t = 0.5 give c = d = 0 and 0.5 * (2 + 1) = 1.5.
    /// </summary>
    public static float GetCatmullRomFloat(float t, float p0, float p1, float p2, float p3)
    {
        // The coefficients of the cubic polynomial (except the 0.5f * which I added later for performance)
        float a = 2f * p1;
        float b = p2 - p0;
        float c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
        float d = -p0 + 3f * p1 - 3f * p2 + p3;

        // The cubic polynomial: a + b * t + c * t^2 + d * t^3
        return 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));

    }

    /// <summary>
    /// Splits on commas only, with no space fallback as in ScriptStep.ParseVector3.
    /// </summary>
    public static Vector3 ParseVector3(string S)            // Returns a vector 3 with no adjustment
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

    public static Vector2 ParseVector2(string S)        // Returns the vector 2 with NO position transformation, convert to ARDI if you need that.
    {
        try
        {
            string[] L = S.Split(new char[] { ',' });
            return new Vector3(float.Parse(L[0]), float.Parse(L[1]));

        }
        catch
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Returns (x, third, second), so "1,2,3" becomes (1,3,2), unlike ScriptStep.ParsePosition,
    /// which keeps the written order.
    /// </summary>
    public static Vector3 ParsePosition(string S)       // Returns the position with position tranformations, expect a change in orientation.
    {
        try
        {
            string[] L = S.Split(new char[] { ',' });
            return new Vector3(float.Parse(L[0], CultureInfo.InvariantCulture), float.Parse(L[2], CultureInfo.InvariantCulture), float.Parse(L[1], CultureInfo.InvariantCulture));
        }
        catch
        {
            return Vector3.zero;
        }
    }

}
