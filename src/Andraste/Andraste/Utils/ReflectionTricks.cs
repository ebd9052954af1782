/*
 * Reads and writes an object's members by name, converting between text and the member's type.
 * BindingReflectionOptions.Get follows a dotted path through public fields and properties. It
 * keeps the last member found together with the object that owns it, so GetValue and SetValue act
 * on that owner. BindingDetail finds one name on a Component on its first SetValue and caches the
 * member for later calls. Both classes convert text through BindingDetail.GetCompatibleObject.
 */
using System;
using UnityEngine;
using System.Reflection;

public class BindingReflectionOptions {

    /// <summary>
    /// A result returned by Get has exactly one of Field and Property set, and Parent is the object
    /// holding that member rather than the object first passed to Get.
    /// </summary>
    public FieldInfo Field;
    public PropertyInfo Property;
    public object Parent;

    /// <summary>
    /// Splits Value at its first dot, looks up the head among Obj's public fields and then its
    /// public properties, and recurses on the head's current value with the rest of the path. For
    /// "a.b.c" the calls look up a, then b, then c, and the result has b's value as Parent. Returns
    /// null as soon as a step finds no match.
    /// </summary>
    public static BindingReflectionOptions Get(object Obj, string Value)
    {
        BindingReflectionOptions x = new BindingReflectionOptions();
        x.Parent = Obj;

        Type myType = Obj.GetType();

        //Parse for limitless child objects..
        string SubValue = "";
        int mapping = Value.IndexOf(".");
        if (mapping > -1)
        {
            SubValue = Value.Substring(mapping + 1);
            Value = Value.Substring(0, mapping);
            Debug.LogWarning("Attempting To Locate Member " + Value + " With Children " + SubValue);
        }

        //Try and find fields in here...
        FieldInfo[] myFieldInfo = myType.GetFields();
        foreach (FieldInfo f in myFieldInfo)
        {
            if (f.Name == Value)
            {
                x.Field = f;
                break;
            }
        }

        //If we still can't find it, maybe its a property...
        if (x.Field == null)
        {
            PropertyInfo[] myPropertyInfo = myType.GetProperties();
            foreach (PropertyInfo p in myPropertyInfo)
            {
                if (p.Name == Value)
                {
                    x.Property = p;
                    break;
                }
            }
        }

        if (x.Field == null && x.Property == null)
        {
            return null;
        }

        // A trailing dot such as "a." also leaves SubValue empty, so it ends the path here.
        if (SubValue != "")
        {
            if (x.Field != null)
            {
                return BindingReflectionOptions.Get(x.Field.GetValue(Obj), SubValue);
            } else
            {
                return BindingReflectionOptions.Get(x.Property.GetValue(Obj, null), SubValue);
            }
        }

        return x; //Return where we are
    }

    public static object GetCompatibleObject(Type T, string S)
    {
        return BindingDetail.GetCompatibleObject(T, S);
    }

    /// <summary>
    /// Converts the current value with ToString, so a null member value throws here.
    /// </summary>
    public string GetValue()
    {
        if (Field != null)
        {
            return Field.GetValue(Parent).ToString();
        } else
        {
            return Property.GetValue(Parent, null).ToString();
        }

    }

    public void SetValue(string S)
    {
        if (Field != null)
        {
            Field.SetValue(Parent, GetCompatibleObject(Field.FieldType, S));
        }
        else
        {
            Property.SetValue(Parent, GetCompatibleObject(Property.PropertyType, S), null);
        }
    }
}

[System.Serializable]
public class BindingDetail {
    public MonoBehaviour Parent;
    public Component Target;
    public string Property;
    public FieldInfo TargetField;
    public PropertyInfo TargetProperty;
    /// <summary>
    /// Holds the member's value, as text, from before the first write through this binding; it is
    /// captured only while still empty.
    /// </summary>
    public string ErrorValue = "";

    /// <summary>
    /// Strings pass through unchanged. A float or int that fails to parse becomes 0. A short that
    /// fails to parse falls to the outer catch and becomes the empty string. Types not listed here
    /// get S unchanged.
    /// </summary>
    public static object GetCompatibleObject(Type T, string S)
    {
        try
        {
            if (T == typeof(String))
            {
                return S;
            }

            if (T == typeof(float))
            {
                try
                {
                    return float.Parse(S);
                } catch
                {
                    return 0f;
                }
            }

            if (T == typeof(int))
            {
                try
                {
                    return int.Parse(S);
                } catch
                {
                    return 0;
                }
            }

            if (T == typeof(short))
            {
                return Int16.Parse(S);
            }

            // Case is ignored and only "yes", "on" or "1" give true, so "True" yields false.
            if (T == typeof(bool))
            {
                bool Q = false;
                S = S.ToLower();
                if (S == "yes" || S == "on" || S == "1")
                {
                    Q = true;
                }

                return Q;
            }

            return S;
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// While nothing is cached, this searches Target's public fields and then its public properties
    /// for Property, caching each match and writing S through it. Later calls skip the search and
    /// write through the cached member, using the property when both are set.
    /// </summary>
    public void SetValue(string S)
    {
        if (TargetField == null && TargetProperty == null)
        {
            Type myType = Target.GetType();

            FieldInfo[] myFieldInfo = myType.GetFields();
            bool Located = false;
            foreach (FieldInfo f in myFieldInfo)
            {
                if (f.Name == Property)
                {
                    //Located!
                    Located = true;
                    TargetField = f;
                    
                    if (ErrorValue == "") {
                        ErrorValue = f.GetValue(Target).ToString();
                    }
                    
                    f.SetValue(Target, GetCompatibleObject(f.FieldType, S));
                    
                    

                    break;
                }
            }

            PropertyInfo[] myPropertyInfo = myType.GetProperties();
            foreach (PropertyInfo p in myPropertyInfo)
            {
                if (p.Name == Property)
                {
                    //Located!
                    Located = true;
                    TargetProperty = p;

                    if (ErrorValue == "")
                    {
                        ErrorValue = p.GetValue(Target, null).ToString();
                    }

                    p.SetValue(Target, GetCompatibleObject(p.PropertyType,S), null);



                    break;
                }
            }

            if (!Located)
            {
                //If we can't find this thing- then don't worry about the field anymore
                //Otherwise this error's gonna to be spammed a lot
                Parent.enabled = false;

                // Joins every public field name and then every property name, one per line, so the
                // log lists all names that could have matched.
                string C = "";
                foreach (FieldInfo f in myFieldInfo)
                {
                    if (C != "") C += "\n";
                    C += f.Name;
                }

                foreach (PropertyInfo p in myPropertyInfo)
                {
                    if (C != "") C += "\n";
                    C += p.Name;
                }

                Debug.Log("Unable To Find Matching Property - Can't Find " + Property + " on " + Parent.gameObject.name);
                Debug.Log("Candidates Are: " + C);
            }
        } else
        {
            if (TargetProperty != null)
            {
                TargetProperty.SetValue(Target, GetCompatibleObject(TargetProperty.PropertyType, S), null);
            }
            else
            {
                TargetField.SetValue(Target, GetCompatibleObject(TargetField.FieldType, S));
            }
        }
    }
}
