using System;
using System.Reflection;
using UnityEngine;

// Applies the behaviours a model carries inside its own file: a node named "Fan {Spin speed=30 axis=y}"
// gets the behaviour Spin (class DynamicSpin or Spin, as for the <behaviours> of the environment XML),
// its attributes copied to the behaviour's public fields and properties.
public class ModelInternalBehaviours
{
    OptimisedEnvBuild Builder;

    public ModelInternalBehaviours(OptimisedEnvBuild Builder)
    {
        this.Builder = Builder;
    }

    // StripNames: remove the behaviour text from the node names (not done by the builders, whose
    // binding paths were written against the node names as they are in the model).
    public void Apply(GameObject G, bool StripNames = true)
    {
        if (G == null)
        {
            return;
        }
        foreach (Transform T in G.GetComponentsInChildren<Transform>(true))
        {
            string Name = T.gameObject.name;
            int Open = Name.IndexOf('{');
            int Close = Name.LastIndexOf('}');
            if (Open < 0 || Close < Open)
            {
                continue;
            }
            foreach (string Spec in Name.Substring(Open + 1, Close - Open - 1).Split(';'))
            {
                ApplyOne(T.gameObject, Spec.Trim());
            }
            if (StripNames)
            {
                T.gameObject.name = Name.Substring(0, Open).Trim();
            }
        }
    }

    void ApplyOne(GameObject Target, string Spec)
    {
        if (Spec == "")
        {
            return;
        }
        string[] Parts = Spec.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string S = Parts[0];
        Type T = Type.GetType("Dynamic" + S) ?? Type.GetType(S) ?? Type.GetType("Dynamic" + S.Substring(0, 1).ToUpper() + S.Substring(1).ToLower());
        if (T == null || !typeof(DynamicBehaviour).IsAssignableFrom(T))
        {
            Debug.LogWarning("Model behaviour type not found: " + S + " on " + Target.name);
            return;
        }
        DynamicBehaviour db = (DynamicBehaviour)Activator.CreateInstance(T);
        db.Parent = Builder;
        db.gameObject = Target;
        Identity Id = Target.GetComponentInParent<Identity>();
        if (Id != null)
        {
            db.AssetID = Id.ARDIID;
        }

        for (int i = 1; i < Parts.Length; i++)
        {
            int Eq = Parts[i].IndexOf('=');
            if (Eq < 0)
            {
                continue;
            }
            string Key = Parts[i].Substring(0, Eq).ToLower();
            string Value = Parts[i].Substring(Eq + 1);
            foreach (FieldInfo F in T.GetFields())
            {
                if (F.Name.ToLower() == Key && F.FieldType == typeof(string))
                {
                    F.SetValue(db, Value);
                }
            }
            foreach (PropertyInfo P in T.GetProperties())
            {
                if (P.Name.ToLower() == Key && P.PropertyType == typeof(string) && P.CanWrite)
                {
                    P.SetValue(db, Value, null);
                }
            }
        }

        try
        {
            db.Apply();
        }
        catch (Exception e)
        {
            Debug.LogError("Problem applying model behaviour " + S + " to " + Target.name + " : " + e.Message);
        }
    }
}
