/*
 * Points the shared RelationshipDetails at this object, loads its detail, then marks the
 * interaction finished.
 */
using UnityEngine;

public class ShowRelated : Interaction {

    public override void Interact(Interactor I)
    {
        RelationshipDetails RelDeets = DataCore.GetCore().GetComponent<RelationshipDetails>();

        RelDeets.Target = this.gameObject;

        RelDeets.LoadDetail();

        Running = false;
    }
}
