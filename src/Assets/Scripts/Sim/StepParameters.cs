/*
 * Builds an editing panel for one command of a LanguageTree definition and turns the entered
 * values into one self-closing tag string, such as <Name a="1" b="x"/>, written into the Result
 * object's input field. Refresh, given either a command or a label, clears earlier panels and
 * fills PropertyValues with values that need no editing. It then clones one template child of
 * Content per remaining parameter and records its input control in PropertyEditControls.
 * ShowResult reads those two dictionaries and Comm to build the tag, so it depends on a prior
 * Refresh. SecondaryContext, taken from a label, carries a property name into property-path values
 * and into prefilled Amount/Value fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StepParameters : MonoBehaviour
{
    /// <summary>
    /// Supplies the command list (Def.Commands) and ContextTarget, the object whose path fills
    /// context-bound parameters.
    /// </summary>
    public LanguageTree Language;
    /// <summary>
    /// Activated by ShowResult; its first child InputField receives the tag string.
    /// </summary>
    public GameObject Result;
    /// <summary>
    /// Command last passed to Refresh; ShowResult reads its name and parameters, so ShowResult
    /// needs a Refresh first.
    /// </summary>
    LanguageDefinition.Command Comm;
    /// <summary>
    /// Holds the parameter templates, matched by name to a parameter type, and the clones made from
    /// them; templates must stay inactive to survive Clearout.
    /// </summary>
    public GameObject Content;
    /// <summary>
    /// Ancestor at which GetRelativePath stops; its own name is left out of paths.
    /// </summary>
    public GameObject PathRoot;
    /// <summary>
    /// Text between the bold tags of the last label passed to Refresh(string); kept unchanged when
    /// a label has no closing bold tag.
    /// </summary>
    string SecondaryContext = "";
    /// <summary>
    /// Values fixed at refresh time, keyed by parameter name; ShowResult writes these even when
    /// they equal a default.
    /// </summary>
    Dictionary<string, string> PropertyValues = new Dictionary<string, string>();
    /// <summary>
    /// Editor control per parameter name; for vector types this is the X field, whose parent holds
    /// all three fields.
    /// </summary>
    Dictionary<string, GameObject> PropertyEditControls = new Dictionary<string, GameObject>();
    
    /// <summary>
    /// Sets the parent's Animator flag that shows the detail view; MakeInactive clears the same
    /// flag.
    /// </summary>
    public void MakeActive()
    {
        this.transform.parent.gameObject.GetComponent<Animator>().SetBool("ShowDetail", true);
    }

    /// <summary>
    /// Attributes follow the order of Comm.Parameters. A parameter with a preset value is always
    /// written, one with a control only when its value differs from the default, and one with
    /// neither is left out.
    /// </summary>
    public void ShowResult()
    {
        string s = "<" + Comm.Name; 

        if (Comm.Parameters != null)
        {
            foreach (LanguageDefinition.Parameter P in Comm.Parameters)
            {
                string val = "";
                string type = P.Type.ToLower();
                GameObject Obj = null;
                try
                {
                    // The indexer throws when the parameter has no control; the empty catch leaves
                    // Obj null so the parameter is skipped unless it has a preset value.
                    Obj = PropertyEditControls[P.Name];
                } catch { }
                
                if (PropertyValues.ContainsKey(P.Name))
                {
                    s += " " + P.Name + "=\"" + PropertyValues[P.Name] + "\"";
                }
                else if (Obj != null)
                {
                    val = "";
                    if (type == "enum")
                    {
                        // Uses the caption text rather than the selected index, so the written
                        // value is the option label.
                        val = Obj.gameObject.GetComponent<Dropdown>().captionText.text;
                    }
                    if (type == "axis")
                    {
                        //Next three edits are X, Y and Z
                        Vector3 V = Vector3.zero;

                        // Searches the whole panel, the X field's parent, so all three fields are
                        // found from the one stored control.
                        InputField[] fields = Obj.transform.parent.GetComponentsInChildren<InputField>();

                        foreach (InputField F in fields)
                        {
                            // Text that fails to parse, including an empty field, counts as 1.
                            // Example: X "2", Y "abc", Z "0.5" gives "2,1,0.5".
                            float fieldval = 1;
                            try
                            {
                                fieldval = float.Parse(F.text, System.Globalization.CultureInfo.InvariantCulture);
                            } catch { }
                            if (F.gameObject.name == "InputFieldX")
                            {
                                V.x = fieldval;
                            }
                            if (F.gameObject.name == "InputFieldY")
                            {
                                V.y = fieldval;
                            }
                            if (F.gameObject.name == "InputFieldZ")
                            {
                                V.z = fieldval;
                            }
                        }

                        // Invariant culture keeps the decimal mark a dot, so the comma stays a
                        // pure separator.
                        val = V.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + V.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + V.z.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // Parsed exactly like axis: the X, Y and Z fields map to x, y and z.
                    if (type == "colour")
                    {
                        //Next three edits are X, Y and Z
                        Vector3 V = Vector3.zero;

                        InputField[] fields = Obj.transform.parent.GetComponentsInChildren<InputField>();

                        foreach (InputField F in fields)
                        {
                            float fieldval = 1;
                            try
                            {
                                fieldval = float.Parse(F.text, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch { }
                            if (F.gameObject.name == "InputFieldX")
                            {
                                V.x = fieldval;
                            }
                            if (F.gameObject.name == "InputFieldY")
                            {
                                V.y = fieldval;
                            }
                            if (F.gameObject.name == "InputFieldZ")
                            {
                                V.z = fieldval;
                            }
                        }

                        val = V.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + V.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + V.z.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // axisf swaps the last two fields: the Y field goes to z and the Z field to y,
                    // so X=1, Y=2, Z=3 writes "1,3,2".
                    if (type == "axisf")
                    {
                        //Next three edits are X, Y and Z
                        Vector3 V = Vector3.zero;

                        InputField[] fields = Obj.transform.parent.GetComponentsInChildren<InputField>();

                        foreach (InputField F in fields)
                        {
                            float fieldval = 1;
                            try
                            {
                                fieldval = float.Parse(F.text, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch { }
                            if (F.gameObject.name == "InputFieldX")
                            {
                                V.x = fieldval;
                            }
                            if (F.gameObject.name == "InputFieldY")
                            {
                                V.z = fieldval;
                            }
                            if (F.gameObject.name == "InputFieldZ")
                            {
                                V.y = fieldval;
                            }
                        }

                        val = V.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + V.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + V.z.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    
                    // These three types write the raw field text; float is not parsed or checked
                    // here.
                    if (type == "text" || type == "largetext" || type == "float")
                    {
                        val = Obj.gameObject.GetComponent<InputField>().text;
                    }
                    if (type == "boolean")
                    {
                        Toggle T = Obj.gameObject.GetComponent<Toggle>();
                        string B = "yes";

                        if (!T.isOn)
                        {
                            B = "no";
                        }

                        // Normalises the stored default to yes/no so it can be compared with B;
                        // this changes the parameter definition itself. Example: default "True"
                        // becomes "yes", so a ticked toggle matches it and is omitted.
                        string defaultVal = P.Default.ToLower();
                        if (defaultVal == "1" || defaultVal == "yes" || defaultVal == "true" || defaultVal == "y")
                        {
                            P.Default = "yes";
                        } else
                        {
                            P.Default = "no";
                        }

                        val = B;
                    }

                    // Values equal to the default are omitted; for a type not handled above val
                    // stays empty, so it is written as an empty attribute unless the default is
                    // also empty.
                    if (val != P.Default)
                    {
                        s += " " + P.Name + "=\"" + val + "\"";
                    }
                }
            }
        }
        // The tag is closed and shown even when no attribute was added, giving for example
        // <Name/>.
        s += "/>";
        Result.SetActive(true);
        Result.GetComponentInChildren<InputField>().text = s;
    }

    public void MakeInactive()
    {
        this.transform.parent.gameObject.GetComponent<Animator>().SetBool("ShowDetail", false);
    }

    /// <summary>
    /// Destroys only active children of Content, so inactive templates survive while the clones,
    /// activated in Refresh, are removed; Unity defers the actual destruction to the end of the
    /// frame.
    /// </summary>
    void Clearout()
    {
        foreach (Transform t in Content.transform)
        {
            if (t.gameObject.activeSelf)
            {
                Destroy(t.gameObject);
            }
        }
    }

    /// <summary>
    /// Looks for the command whose FriendlyName equals the label with any bold prefix removed and
    /// returns that Refresh's result, or false when none matches.
    /// </summary>
    public bool Refresh(string S)
    {
        //See if we can remove the title of the command
        int Offset = S.IndexOf("</b>");
        string _Temp = S;
        if (Offset != -1)
        {
            //Found
            _Temp = S.Substring(Offset + 6).Trim();
            // Start index 3 assumes the label begins with the three-character "<b>" tag.
            SecondaryContext = S.Substring(3, Offset-3);
        }

        foreach (LanguageDefinition.Command C in Language.Def.Commands)
        {
            if (_Temp == C.FriendlyName)
            {
                return Refresh(C);
            }
        }

        return false;
    }
    
    /// <summary>
    /// Joins names from G upward, stopping below PathRoot; if PathRoot is not an ancestor it runs
    /// up to the scene's top-level object and includes it. Example: PathRoot/Arm/Hand gives
    /// "Arm/Hand", and PathRoot itself gives its own name.
    /// </summary>
    public string GetRelativePath(GameObject G)
    {
        string path = G.name;
        Transform t = G.transform;

        while (t.parent != null && t.parent != PathRoot.transform)
        {
            t = t.parent;
            path = t.gameObject.name + "/" + path;
        }
        return path;
    }

    /// <summary>
    /// Example: "MaxSpeed" gives "Max Speed": index 0 is copied unchecked, and 'S' gets a space
    /// because neither flag is set yet. Only A to Z count as capitals, existing spaces are copied
    /// and set LastCharWasSpace so no second space is added, and an empty string returns empty.
    /// </summary>
    public static string SplitCase(string S)
    {
        System.Text.StringBuilder SB = new System.Text.StringBuilder();
        bool Uppercase = false;
        bool LastCharWasSpace = false;
        bool LastCharWasUppercase = false;

        for (var i = 0; i < S.Length; i++)
        {
            if (i == 0)
            {
                SB.Append(S[0]);
                continue;
            }

            char c = S[i];

            if (c == ' ')
            {
                SB.Append(c);
                LastCharWasSpace = true;
                continue;
            }
            if (c >= 'A' && c <= 'Z')
            {
                Uppercase = true;
                if (!LastCharWasSpace && !LastCharWasUppercase)
                {
                    SB.Append(" "); //Add a space before a capital
                    
                }
            }
            SB.Append(c);
            LastCharWasSpace = false;
            LastCharWasUppercase = Uppercase;
        }

        return SB.ToString();
    }

    /// <summary>
    /// Returns true when an editing panel was built, and false when every parameter was resolved
    /// without one, in which case the result is shown and the detail view is closed at once.
    /// </summary>
    public bool Refresh(LanguageDefinition.Command Cmd)
    {
        Clearout();
        float yOffset = -5;

        Comm = Cmd;

        int paramCnt = 0;
        // Clearing both dictionaries keeps values from the previous command out of ShowResult.
        PropertyValues.Clear();
        PropertyEditControls.Clear();

        if (Cmd.Parameters != null)
        {
            // Dictionary.Add throws on a repeated key, so parameter names must be unique within a
            // command.
            foreach (LanguageDefinition.Parameter P in Cmd.Parameters)
            {
                if (P.Type.ToLower() == "fixed")
                {
                    //Doesn't need a control, just add it to the string
                    PropertyValues.Add(P.Name, P.Values);
                }
                else if (P.Type.ToLower() == "object" && P.Options.Contains("C") && Language.ContextTarget != null) //Special shortcut is applicabled
                {
                    // Option "C" with a context target set fills the value from the target's path
                    // instead of asking the user.
                    PropertyValues.Add(P.Name, GetRelativePath(Language.ContextTarget));
                }
                else if (P.Type.ToLower() == "propertypath" && P.Options.Contains("C") && Language.ContextTarget != null)
                {
                    // Example: target path "Arm/Hand" and SecondaryContext "Speed" give
                    // "@/Arm/Hand/Speed".
                    PropertyValues.Add(P.Name, "@/" + GetRelativePath(Language.ContextTarget) + "/" + SecondaryContext);
                }
                else
                {
                    // Counts parameters that still need an editing control.
                    paramCnt++;
                }
            }
        }

        // Also covers a null parameter list, so the loop below never sees null.
        if (paramCnt == 0)
        {
            ShowResult();
            MakeInactive();
            return false;
        }


        //Add Any Sub-Panels
        foreach (LanguageDefinition.Parameter Param in Cmd.Parameters)
        {
            GameObject Obj = null;

            string ParamTypeTidy = Param.Type.ToLower();
            // Takes the first Content child whose name equals the type, ignoring case; earlier
            // clones carry Instantiate's "(Clone)" suffix and do not match.
            foreach (Transform child in Content.transform)
            {
                if (child.gameObject.name.ToLower() == ParamTypeTidy)
                {
                    Obj = child.gameObject;
                    break;
                }
            }

            // Every parameter passes through this loop, including those already given preset
            // values; one whose type has no template is logged and skipped.
            if (Obj == null)
            {
                Debug.LogWarning("No Control Available for Type '" + ParamTypeTidy + "'");
                continue;
            }

            //Edits
            GameObject go = GameObject.Instantiate(Obj);
            // Passing false keeps the template's local layout values, so the clone sits in
            // Content's UI space instead of keeping its world position.
            go.transform.SetParent(Content.transform, false);
            
            //Set Position
            RectTransform R = go.GetComponent<RectTransform>();
            R.anchoredPosition = new Vector2(0, yOffset);

            // Stacks panels downward with a 5-unit gap. Example: the first sits at -5 with height
            // 30, so the next sits at -40.
            yOffset -= R.sizeDelta.y + 5; //Make space for the next element

            foreach (Transform child in go.transform)
            {
                if (child.gameObject.name == "Title")
                {
                    Text T = child.gameObject.GetComponent<Text>();
                    // Boolean titles omit the colon.
                    if (Param.Type.ToLower() == "boolean")
                    {
                        T.text = SplitCase(Param.FriendlyName); //No colon
                    }
                    else
                    {
                        T.text = SplitCase(Param.FriendlyName) + ": ";
                    }
                }
                if (child.gameObject.name == "Toggle")
                {
                    // ShowResult reads this toggle's isOn state.
                    PropertyEditControls.Add(Param.Name, child.gameObject);
                    //Set the default value of the toggle
                    Toggle T = child.gameObject.GetComponent<Toggle>();
                    
                    string defaultVal = Param.Default.ToLower();
                    // Uses the same truthy spellings as ShowResult's normalisation, so an
                    // untouched toggle reproduces the default and is left out of the tag.
                    if (defaultVal == "yes" || defaultVal == "true" || defaultVal == "1" || defaultVal == "y")
                    {
                        T.isOn = true;
                    }
                    else
                    {
                        T.isOn = false;
                    }
                }
                if (child.gameObject.name == "InputField")
                {
                    PropertyEditControls.Add(Param.Name, child.gameObject);
                    InputField T = child.gameObject.GetComponent<InputField>();
                    T.text = Param.Default;

                    // For property-context commands, an Amount or Value field is prefilled with
                    // the value of the SharedProperty on ContextTarget whose Name equals
                    // SecondaryContext, or left empty when none matches; this replaces the
                    // default.
                    if (Cmd.Context == LanguageDefinition.Command.ContextType.property)
                    {
                        if (Param.Name == "Amount" || Param.Name == "Value") {
                            string propertyVal = "";
                            SharedProperty[] Commands = Language.ContextTarget.GetComponents<SharedProperty>();
                            foreach (SharedProperty C in Commands)
                            {
                                if (C.Name == SecondaryContext)
                                {
                                    propertyVal = C.Value;
                                    break;
                                }
                            }
                            T.text = propertyVal;
                        }
                    }
                }
                if (child.gameObject.name == "InputFieldX")
                {
                    // Only the X field is registered; ShowResult reaches Y and Z through its
                    // parent.
                    PropertyEditControls.Add(Param.Name, child.gameObject);
                    InputField T = child.gameObject.GetComponent<InputField>();
                    // The default needs at least three comma-separated parts, since the Y and Z
                    // fields read indexes 1 and 2.
                    string[] Split = Param.Default.Split(',');
                    
                    T.text = Split[0];
                    
                }
                if (child.gameObject.name == "InputFieldY")
                {
                    child.gameObject.GetComponent<InputField>().text = Param.Default.Split(',')[1];
                }
                if (child.gameObject.name == "InputFieldZ")
                {
                    child.gameObject.GetComponent<InputField>().text = Param.Default.Split(',')[2];
                }
                if (child.gameObject.name == "Dropdown")
                {
                    // Options come from Values; the caption shows the default only if it exactly
                    // equals one of them, otherwise the first option.
                    string[] Split = Param.Values.Split(',');
                    Dropdown D = child.gameObject.GetComponent<Dropdown>();
                    D.options.Clear();
                    bool Match = false;

                    foreach (string S in Split)
                    {
                        if (Param.Default == S)
                        {
                            Match = true;
                        }

                        D.options.Add(new Dropdown.OptionData(S));
                    }

                    if (Match)
                    {
                        D.captionText.text = Param.Default;
                    }
                    else
                    {
                        D.captionText.text = Split[0];
                    }
                    
                    PropertyEditControls.Add(Param.Name, child.gameObject);
                }
            }

            // Activated so the clone is visible and is removed by the next Clearout.
            go.SetActive(true);
        }

        // Shows the tag for the default values straight away.
        ShowResult();
        
        return true;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
