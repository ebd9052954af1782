/*
 * Turns the string settings of a dynamic behaviour into Unity values such as floats, colours,
 * vectors and booleans. A value in square brackets is not read as a constant: the parser adds a
 * binding component to a GameObject that tracks the named property, stores that component in
 * Internals, and returns a placeholder. Numeric property and relationship IDs are turned into
 * names by searching the ARDIServer lists on the DataCore object. Apply, Unapply and SavePlacement
 * are virtual hooks, and Apply reports whatever Internals holds when it is called, so the Parse
 * calls that create bindings must run before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DynamicBehaviour : IComparable<DynamicBehaviour>
{
    /// <summary>
    /// The object that ParseBool attaches its boolean binding to, whatever component is passed in.
    /// </summary>
    public GameObject gameObject;
    public Dictionary<string, string> other = new Dictionary<string, string>();
    public int AssetID;
    /// <summary>
    /// The default "1" is not bracketed, so OnlyActiveWhenEnabled adds nothing; a bracketed
    /// expression makes the behaviour depend on a property.
    /// </summary>
    public string EnabledValue = "1";
    /// <summary>
    /// Binding and enable components created by the Parse methods and OnlyActiveWhenEnabled, in
    /// creation order, returned by Apply.
    /// </summary>
    protected List<MonoBehaviour> Internals = new List<MonoBehaviour>();
    /// <summary>
    /// Higher values sort first in CompareTo; AssetID breaks ties.
    /// </summary>
    public int Priority;
    public OptimisedEnvBuild Parent;

    /// <summary>
    /// Returns null unless S is bracketed. Path is joined on before the split on ':', so only the
    /// text before the first colon names the property; for example, "[12:x]" with an empty Path
    /// asks the InteractionSystem for property 12 by its name.
    /// </summary>
    public SharedProperty GetPropertyFromString(string S, GameObject G, string Path = "")
    {
        if (S[0] == '[')
        {
            string P;
            Path = Path + S.Substring(1, S.Length - 2);
            string[] paths = Path.Split(':');
            P = paths[0];
            P = TranslatePropIDToName(P);


            return DataCore.GetCore().GetComponent<InteractionSystem>().GetProperty(P, G);
        }
        return null;
    }

    /// <summary>
    /// The arguments are swapped on Priority to give a descending order: with priorities 5 and 2,
    /// A.CompareTo(B) is 2.CompareTo(5) = -1, so A sorts before B. Equal priorities fall back to
    /// ascending AssetID.
    /// </summary>
    public int CompareTo(DynamicBehaviour other)
    {
        int overallPower = other.Priority.CompareTo(Priority);

        if (overallPower == 0)
        {
            return AssetID.CompareTo(other.AssetID);
        }

        return overallPower;
    }

    /// <summary>
    /// Result of Apply: the components created, plus an optional set of GameObjects that stays null
    /// unless a caller supplies it.
    /// </summary>
    public class Created
    {
        public MonoBehaviour[] Behaviours;
        public GameObject[] Objects;
        public Created(MonoBehaviour[] B, GameObject[] G = null)
        {
            Objects = G;
            Behaviours = B;
        }



    }
    public virtual void Unapply()
    {

    }
    /// <summary>
    /// The base version creates nothing new and only reports a snapshot of Internals, so components
    /// added after this call are not included.
    /// </summary>
    public virtual Created Apply()
    {
        return new Created(Internals.ToArray());





    }

    protected static T Instantiate<T>(T Original) where T : UnityEngine.Object
    {
        return UnityEngine.Object.Instantiate(Original);
    }

    protected static void Destroy(UnityEngine.Object O)
    {
        UnityEngine.Object.Destroy(O);
    }

    /// <summary>
    /// Searches every active Identity in the scene on each call and returns the first one that
    /// matches the ID and is not marked Secondary. Returns null when none matches.
    /// </summary>
    public static GameObject GetObjectByARDIID(int id)
    {
        Identity[] Identities = UnityEngine.Object.FindObjectsOfType<Identity>();
        for (int i = 0; i < Identities.Length; i++)
        {
            if (Identities[i].ARDIID == id && !Identities[i].Secondary)
            {
                return Identities[i].gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Any parse failure, such as null, empty, non-numeric or overflowing text, yields Default
    /// rather than an exception.
    /// </summary>
    public int ParseInt(string S, int Default = 0)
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
    /// Only a positive integer that matches a relationship ID is replaced by that relationship's
    /// name. Zero, negatives, unknown IDs and non-numeric text all return S unchanged.
    /// </summary>
    public string ParseRelationship(string S)
    {
        try
        {
            int Val = int.Parse(S);
            if (Val > 0)
            {
                ARDIServer Ardi = DataCore.GetCore().GetComponent<ARDIServer>();
                foreach (ARDIServer.Rel Rel in Ardi.ARDIRelationships)
                {
                    if (Rel.ID == Val)
                    {
                        return Rel.Name;
                    }
                }
            }
        }
        catch
        {
            
        }
        return S;
    }
    /// <summary>
    /// Brackets and any "|"-separated suffix are dropped before the lookup, so "[7|2]" becomes "7"
    /// and then the name of property 7. When no property matches, the stripped text is returned,
    /// not the original.
    /// </summary>
    public string ParseProperty(string S)
    {
        if (S[0] == '[')
        {
            S = S.Substring(1, S.Length - 2);
        }

        string[] parts = S.Split('|');
        if (parts.Length > 1)
        {
            S = parts[0];
        }

        try
        {
            int Val = int.Parse(S);
            if (Val > 0)
            {
                ARDIServer Ardi = DataCore.GetCore().GetComponent<ARDIServer>();
                foreach (ARDIServer.Prop P in Ardi.ARDIProperties)
                {
                    if (P.ID == Val)
                    {
                        return P.Name;
                    }
                }
            }
        }
        catch
        {

        }
        return S;
    }

    public float ParseFloat(string S, string BindPoint = "", MonoBehaviour MB = null, string Path = "")
    {
        // Empty input returns 0 before S[0] is read.
        if (S == "")
        {
            return 0;
        }
        if (S[0] == '[')
        {

            // "[?" opens an enum binding. For "[?12:0-3=1:5=2]" the parts are "12", "0-3=1" and
            // "5=2", which give ranges 0..3 mapped to 1 and 5..5 mapped to 2 on the property named
            // by ID 12. MB must be non-null, because the component is added to its GameObject.
            if(S[1] == '?')
            {
                BindingEnumResponse BR = MB.gameObject.AddComponent<BindingEnumResponse>();
                BR.ComponentProperty = BindPoint;
                BR.Comp = MB;
                string[] parts = S.Substring(2, S.Length - 3).Split(':');


                BR.IncomingProperty = parts[0];


                // There is one slot for each segment after the first, and it is filled only for
                // segments that contain '='.
                BindingEnumResponse.BindInfo[] SubBindings = new BindingEnumResponse.BindInfo[parts.Length - 1];
                int i = 0;
                foreach (string b in parts)
                {
                    string[] bits = b.Split('=');
                    if (bits.Length >= 2)
                    {
                        float from = 0;
                        float to = 0;

                        // A leading '-' is removed before splitting on '-' so that it is not read
                        // as the range separator, and then it is put back on "from" only. For
                        // example, "-5-3" gives from -5 and to 3, and "-2" gives -2 for both ends.
                        bool WasNegative = false;
                        if (bits[0][0] == '-')
                        {
                            WasNegative = true;
                            bits[0] = bits[0].Substring(1);
                        }
                        
                        
                        string[] nums = bits[0].Split('-');
                        if(nums.Length == 2)
                        {
                            from = float.Parse(nums[0]);
                            to = float.Parse(nums[1]);
                            if (WasNegative)
                            {
                                from = -from;
                            }
                        }
                        else
                        {
                            from = float.Parse(bits[0]);
                            if (WasNegative)
                            {
                                from = -from;
                            }
                            to = from;
                        }

                        float val = float.Parse(bits[1]);
                        // Range ends are truncated to int when the BindInfo is built, so 2.7
                        // becomes 2.
                        SubBindings[i] = new BindingEnumResponse.BindInfo((int)from, (int)to, val);
                        i++;
                    }
                }
                

                BR.IncomingProperty = parts[0];
                BR.IncomingProperty = TranslatePropIDToName(BR.IncomingProperty);
                BR.Bindings = SubBindings;
                Internals.Add(BR);

                // The real value comes later from the binding component, so 0 is only a
                // placeholder.
                return 0;
            }
            else
            {


                // A plain binding defaults to copy mode with Alpha 0 and Beta 1. Path is prefixed
                // before the ':' split, so it ends up in the property name.
                BindingResponse BR = MB.gameObject.AddComponent<BindingResponse>();
                BR.ComponentProperty = BindPoint;
                BR.Comp = MB;
                BR.IncomingProperty = Path + S.Substring(1, S.Length - 2);
                BR.Mode = BindingResponse.BindingMode.copy;
                BR.Alpha = 0;
                BR.Beta = 1;
                // The second ':' field chooses the mode: "*" is direct and "%" is range, each
                // taking Alpha and Beta from fields 3 and 4, while "^" is error with Alpha only.
                // When TryParse fails, the value becomes 0. For example, "[4:%:0:10]" gives range
                // mode with Alpha 0 and Beta 10 on property 4.
                string[] Stuff = BR.IncomingProperty.Split(':');
                if (Stuff.Length > 1)
                {
                    if (Stuff[1] == "*")
                    {
                        BR.Mode = BindingResponse.BindingMode.direct;
                        float.TryParse(Stuff[2], out float any);
                        BR.Alpha = any;
                        float.TryParse(Stuff[3], out any);
                        BR.Beta = any;
                    }
                    else
                    {
                        if (Stuff[1] == "^")
                        {
                            BR.Mode = BindingResponse.BindingMode.error;
                            float.TryParse(Stuff[2], out float any);
                            BR.Alpha = any;
                        }
                        else if (Stuff[1] == "%")
                        {
                            BR.Mode = BindingResponse.BindingMode.range;
                            float.TryParse(Stuff[2], out float any);
                            BR.Alpha = any;
                            float.TryParse(Stuff[3], out any);
                            BR.Beta = any;
                        }
                        else
                        {
                            // An unknown mode symbol removes the new component and skips adding it
                            // to Internals, so no binding is left behind.
                            UnityEngine.Object.Destroy(BR);
                            return 0;
                        }
                    }
                }
                BR.IncomingProperty = Stuff[0];
                BR.IncomingProperty = TranslatePropIDToName(BR.IncomingProperty);

                Internals.Add(BR);
                return 0;
            }
        }
        try
        {
            // Unbracketed text is parsed as a constant, and any failure returns 0.
            return float.Parse(S);
        }
        catch
        {
            return 0;
        }
    }

   /// <summary>
   /// Only text that starts with a digit is looked up. Text like "12abc" fails int.Parse and comes
   /// back unchanged, as does an ID that matches no property.
   /// </summary>
   public string TranslatePropIDToName(string S)
    {
        if(!char.IsDigit(S[0]))
        {
            return S;
        }
        try
        {
            int Val = int.Parse(S);
            foreach (ARDIServer.Prop P in DataCore.GetCore().GetComponent<ARDIServer>().ARDIProperties)
            {
                if (P.ID == Val)
                {
                    return P.Name;
                }
            }
            return S;
        }
        catch
        {
            return S;
        }
    }

    /// <summary>
    /// A bracketed value becomes a formatted copy binding, and "" is returned. Unlike ParseFloat,
    /// the text is not split on ':' for modes. MB must be non-null.
    /// </summary>
    public string ParseString(string S, string BindPoint = "", MonoBehaviour MB = null, string Path = "")
    {
        if (S != "" && S[0] == '[')
        {
            BindingResponse BR = MB.gameObject.AddComponent<BindingResponse>();
            BR.ComponentProperty = BindPoint;
            BR.Comp = MB;
            string BindingValue = S.Substring(1, S.Length - 2);
            // Only a value that is wholly numeric is turned into a property name; any other text
            // is kept as written.
            try
            {
                int test = int.Parse(BindingValue);
                BindingValue = TranslatePropIDToName(BindingValue);
            }
            catch (Exception E)
            {

            }

            // A value that starts with '\' or '/' is used as given, and Path is ignored.
            if (BindingValue[0] == '\\' || BindingValue[0] == '/')
            {
                BR.IncomingProperty = BindingValue;
            }
            else
            {
                BR.IncomingProperty = Path + BindingValue;
            }
            BR.Mode = BindingResponse.BindingMode.copy;
            BR.Formatted = true;
            Internals.Add(BR);
            return "";
        }
        return S;
    }

    public Color ParseColour(string S, string BindPoint = "", MonoBehaviour MB = null)
    {
        // Empty input means opaque black.
        if(S == "")
        {
            S = "0,0,0,1";
        }
        if(S[0] == '#')
        {
            int test = Convert.ToInt32(S.Substring(1,2), 16);
            float t = (float)test / 255f;
            string r = t.ToString();
            Color HexColour;
            // A '#' value is parsed as an HTML colour. If that fails, control falls through to the
            // comma parser, which cannot parse it and returns white.
            if (ColorUtility.TryParseHtmlString(S, out HexColour))
            {
                return HexColour;
            }
        }
        // Components use Unity's 0..1 float range. With four or more, the first four are RGBA, and
        // "1,0.5,0" gives (1, 0.5, 0, 1) with alpha 1. Fewer than three components, or any bad
        // number, returns white.
        string[] colourvs = S.Split(',');
        try
        {
            if (colourvs.Length > 3)
            {
                return new Color(float.Parse(colourvs[0]), float.Parse(colourvs[1]), float.Parse(colourvs[2]), float.Parse(colourvs[3]));
            }
            return new Color(float.Parse(colourvs[0]), float.Parse(colourvs[1]), float.Parse(colourvs[2]), 1);
        }
        catch
        {

        }
        return Color.white;
    }

    /// <summary>
    /// Parses EnabledValue into a BehaviourEnabledResponse on Parent, or on GO's own object when
    /// Parent is null, which toggles GO. For example, "[!5&gt;=3|7]" gives Invert, property 5,
    /// comparison geq and the values "3" and "7".
    /// </summary>
    public void OnlyActiveWhenEnabled(MonoBehaviour GO, GameObject Parent = null)
    {
        if (EnabledValue[0] == '[')
        {
            if(Parent == null)
            {
                Parent = GO.gameObject;
            }
            BehaviourEnabledResponse BER = Parent.AddComponent<BehaviourEnabledResponse>();
            BER.ToEnable = GO;
            string[] parts = EnabledValue.Substring(1, EnabledValue.Length - 2).Split('|');
            string val = "1";
            string Prop = "";
            string Operator = "";
            int dd =0;
            if(parts[0] != "")
            {
                // A leading '!' sets Invert and is removed before the operator scan, so it is
                // never mistaken for "!=".
                if (parts[0][0] == '!')
                {
                    BER.Invert = true;
                    parts[0] = parts[0].Substring(1);
                }
                try
                {
                    // The first operator character found splits the text into property and value,
                    // and two-character forms are checked before one-character ones. An operator
                    // as the last character reads past the end of the string. The exception is
                    // logged, Operator stays empty, and the whole text falls back to the
                    // no-operator case.
                    for (int i = 0; i < parts[0].Length; i++)
                    {

                        dd = i;
                        if (parts[0][i] == '>')
                        {
                            if (parts[0][i + 1] == '=')
                            {
                                Prop = parts[0].Substring(0, i);
                                val = parts[0].Substring(i+2);
                                Operator = ">=";
                                break;
                            }
                            Prop = parts[0].Substring(0, i);
                            val = parts[0].Substring(i + 1);
                            Operator = ">";
                            break;
                        }
                        if (parts[0][i] == '<')
                        {
                            if (parts[0][i + 1] == '=')
                            {
                                Prop = parts[0].Substring(0, i);
                                val = parts[0].Substring(i + 2);
                                Operator = "<=";
                                break;
                            }
                            Prop = parts[0].Substring(0, i);
                            val = parts[0].Substring(i + 1);
                            Operator = "<";
                            break;
                        }
                        if (parts[0][i] == '!' && parts[0][i + 1] == '=')
                        {
                            Prop = parts[0].Substring(0, i);
                            val = parts[0].Substring(i + 2);
                            Operator = "!=";
                            break;
                        }
                        if (parts[0][i] == '=')
                        {
                            Prop = parts[0].Substring(0, i);
                            val = parts[0].Substring(i + 1);
                            Operator = "=";
                            break;
                        }
                    }
                }
                catch (Exception E)
                {
                    Debug.LogError("Error within for loop: " + dd +" Prop:" + Prop+" Value:" +val + " Bits:" + parts[0]);
                }
                
            }

           

            // With no operator, the whole first part is the property and the comparison is
            // equality. "[12]" enables on the value "1", while "[12|2|3]" adds no default, so only
            // "2" and "3" count.
            if (Operator == "")
            {
                Prop = parts[0];
                Operator = "=";
                if (parts.Length == 1)
                {
                    val="1";
                }
                else
                {
                    val = "";
                }
            }

            BER.Property = Prop;

            if (val != "")
            {
                BER.EnableValues.Add(val);
            }

            // Every "|"-separated part after the first is added as another accepted value, in
            // order.
            for (int i = 1; i < parts.Length; i++)
            {
                BER.EnableValues.Add(parts[i]);
            }

            switch(Operator)
            {
                case "=":
                    BER.Compare = BehaviourEnabledResponse.ComparisonType.equal;
                    break;
                case "!=":
                    BER.Compare = BehaviourEnabledResponse.ComparisonType.notequal;
                    break;
                case ">":
                    BER.Compare = BehaviourEnabledResponse.ComparisonType.greater;
                    break;
                case ">=":
                    BER.Compare = BehaviourEnabledResponse.ComparisonType.geq;
                    break;
                case "<":
                    BER.Compare = BehaviourEnabledResponse.ComparisonType.less;
                    break;
                case "<=":
                    BER.Compare = BehaviourEnabledResponse.ComparisonType.leq;
                    break;
            }

            // The ID is translated only after the operator parse, so the numeric ID is split out
            // first.
            BER.Property = TranslatePropIDToName(BER.Property);
            Internals.Add(BER);
        }
    }

    /// <summary>
    /// An optional "order;values" prefix sets each axis's index to the position of its letter. For
    /// "zxy;1,2,3", x=1, y=2 and z=0, which gives (2, 3, 1). Letters must therefore sit at
    /// positions 0 to 2 of the prefix.
    /// </summary>
    public Vector3 ParseVector3(string S)
    {
        string S2 = S;
        int x=0;
        int y=1;
        int z=2;


        if(S.Contains(";"))
        {
            string[] parts = S.Split(';');
            for (int i = 0; i < parts[0].Length; i++)
            {
                if(parts[0][i] == 'x' || parts[0][i] == 'X')
                {
                    x = i;
                }
                if (parts[0][i] == 'y' || parts[0][i] == 'Y')
                {
                    y = i;
                }
                if (parts[0][i] == 'z' || parts[0][i] == 'Z')
                {
                    z = i;
                }
            }
            Debug.Log("Parsing Vector3 with custom arrangement as: " + parts[0]);
            S2 = parts[1];
        }

        try
        {
            // Values are separated by commas, or by spaces when the text has no comma. Any missing
            // or bad component gives Vector3.zero.
            string[] parts = S2.Split(',');
            if(parts.Length == 1)
            {
                parts = S2.Split(' ');
            }
            return new Vector3(float.Parse(parts[x]), float.Parse(parts[y]), float.Parse(parts[z]));
        }
        catch
        {

        }
        return Vector3.zero;
    }


    /// <summary>
    /// The same as ParseVector3 but for two axes, with commas only and no space fallback.
    /// </summary>
    public Vector2 ParseVector2(string S)
    {
        string S2 = S;
        int x = 0;
        int y = 1;


        if (S.Contains(";"))
        {
            string[] parts = S.Split(';');
            for (int i = 0; i < parts[0].Length; i++)
            {
                if (parts[0][i] == 'x' || parts[0][i] == 'X')
                {
                    x = i;
                }
                if (parts[0][i] == 'y' || parts[0][i] == 'Y')
                {
                    y = i;
                }
          
            }
            Debug.Log("Parsing Vector3 with custom arrangement as: " + parts[0]);
            S2 = parts[1];
        }

        try
        {
            string[] parts = S2.Split(',');        
            // The Vector3 has z set to 0 and is converted implicitly to Vector2, which drops z.
            return new Vector3(float.Parse(parts[x]), float.Parse(parts[y]));
        }
        catch
        {

        }
        return Vector3.zero;
    }

    /// <summary>
    /// Strict "x,y,z" with no reordering and no space separator. Extra components are ignored, and
    /// any failure gives Vector3.zero.
    /// </summary>
    public Vector3 ParsePosition(string S)
    {
        try
        {
            string[] parts = S.Split(',');
            return new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
        }
        catch
        {

        }
        return Vector3.zero;
    }

  


    /// <summary>
    /// Does nothing by default.
    /// </summary>
    public virtual void SavePlacement(GameObject G)
    {

    }

    public bool ParseBool(string S, string BindPoint = "", MonoBehaviour MB = null)
    {
        if (S == "")
        {
            return false;
        }
        // A bracketed value adds a BooleanBindingResponse to this behaviour's gameObject field,
        // not to MB's object. The property text is not translated from an ID here. "[8|2|x|3]"
        // accepts 2 and 3, because the non-integer "x" is skipped, and with no "|" the only
        // accepted value is 1.
        if (S[0] == '[')
        {
            BooleanBindingResponse BBR = gameObject.AddComponent<BooleanBindingResponse>();
            BBR.ComponentProperty = BindPoint;
            BBR.IncomingProperty = S.Substring(1, S.Length - 2);
            BBR.Comp = MB;

            string[] parts = BBR.IncomingProperty.Split('|');
            List<int> Vals = new List<int>();
            if (parts.Length > 1)
            {
                BBR.IncomingProperty = parts[0];

                for (int i = 1; i < parts.Length; i++)
                {
                    try
                    {
                        Vals.Add(int.Parse(parts[i]));
                    }
                    catch
                    {

                    }
                }
            }
            else
            {
                Vals.Add(1);
            }
            BBR.AcceptedValues = Vals.ToArray();


            Internals.Add(BBR);
            return false;
        }

        // Only "1", "yes" and "true" are true, in any letter case; everything else is false.
        string value = S.ToLower();
        if (value == "1")
        {
            return true;
        }
        if(value == "yes")
        {
            return true;
        }
        if (value == "true")
        {
            return true;
        }
        return false;
    }
}
