/*
 * Apply turns the asset id into a GameObject and adds a ShowPropertyInMode on this object, bound
 * to that GameObject and to its SharedVariable whose Name matches the translated property. It
 * returns the result wrapped in Created, or null when no object is found.
 */
using UnityEngine;

public class DynamicShowProperty : DynamicBehaviour {
    public string asset = "";
    public string property = "";
    public GameObject GO;

    public override Created Apply() {
        GameObject GO = GetObjectByARDIID(ParseInt(asset));
        string Property = TranslatePropIDToName(property);

        if (GO != null) {
            ShowPropertyInMode NewComp = gameObject.AddComponent<ShowPropertyInMode>();
            NewComp.Obj = GO;

            // The first match wins; if none matches, Property stays null but the component is
            // still added and returned.
            foreach( SharedVariable S in GO.GetComponents<SharedVariable>() ) {
                if( S.Name == Property ) {
                    NewComp.Property = S;
                    break;
                }
            }
            Internals.Add(NewComp);

            OnlyActiveWhenEnabled(NewComp);
            return new Created(Internals.ToArray());
        }

        return null;
    }
}
