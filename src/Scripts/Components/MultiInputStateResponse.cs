/*
 * Derives one state string from several shared properties and writes it to another property. Each
 * entry is compared with its own target value. Start binds the entries as readers, and Update
 * keeps binding them until all resolve, so later changes re-run the derivation.
 */
using UnityEngine;
using System;

public class MultiInputStateResponse : MonoBehaviour, ISharedPropertyUser
{
    [Serializable]
    public class MultiInputProperty
    {
        public string Property = "";
        public string TargetValue= "";
        public string State = "";
        [HideInInspector]
        public SharedProperty Prop;
    }
    public MultiInputProperty[] Properties;
    public string DefaultPropertyValue = "Offline";
    public string WriteProperty = "";
    bool AllDone=false;

    void Start()
    {
        AllDone = true;
        for (int i = 0; i < Properties.Length; i++)
        {
            Properties[i].Prop=InteractionSystem.Depend(gameObject, this, Properties[i].Property);
            // A null result leaves AllDone false, so Update keeps retrying the binding each frame.
            if (Properties[i].Prop==null) AllDone = false;
        }
        PropertyUpdated();
    }

    void Update()
    {
        if (!AllDone)
        {
            AllDone = true;
            for (int i = 0; i < Properties.Length; i++)
            {
                Properties[i].Prop = InteractionSystem.Depend(gameObject, this, Properties[i].Property);
                if (Properties[i].Prop == null) AllDone = false;
            }
        }
    }

    public void PropertyUpdated()
    {
        string Val = DefaultPropertyValue;
        for (int i=0;i<Properties.Length;i++)
        {
            // Later entries override earlier ones: if entries 0 and 2 both match, entry 2's State
            // is written; if none match, DefaultPropertyValue is written.
            if (Properties[i].Prop!=null && Properties[i].Prop.Value==Properties[i].TargetValue)
            {
                Val=Properties[i].State;
            }
        }
        InteractionSystem.SetValue(WriteProperty,Val);
    }
}
