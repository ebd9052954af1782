/*
 * On interaction, follows this object's backward RelatedTo links through same-named relations
 * until it reaches objects carrying an IsolationPoint for that relationship. It marks each one
 * found with a green Alerter, or puts a red "No Isolation Points" Alerter on this object if none
 * are found. Alerters are shown through the AlertOverlayCamera, which is added to DataCore if
 * missing. The object registers as escapable, and Escaped removes the alerters recorded for the
 * points it found. CyclePrevention is the visited list shared by the recursive search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShowIsolation : Interaction, EscapableAction {

    List<GameObject> CyclePrevention = new List<GameObject>();

    /// <summary>
    /// One found isolation point with its relationship name; its Identity is read once, when the
    /// entry is built.
    /// </summary>
    class IsoPointInfo
    {
        public GameObject G;
        public string Relationship;
        public Identity I;

        public IsoPointInfo(String Rel, GameObject GO)
        {
            G = GO;
            Relationship = Rel;
            I = GO.GetComponent<Identity>();
        }
    }

    List<ShowIsolation.IsoPointInfo> IsoPoints = new List<ShowIsolation.IsoPointInfo>();

    RelationshipDetails RD;

    public override void Interact(Interactor I)
    {
        RelatedTo[] RelatedTos = gameObject.GetComponents<RelatedTo>();

        List<String> Relationships = new List<string>();
        //Final isolation gob list
        for (int i = 0; i < RelatedTos.Length; i++)
        {
            if (!Relationships.Contains(RelatedTos[i].Relationship))
            {
                CyclePrevention.Clear();
                if (HasIsolationPoint(RelatedTos[i]))
                {
                    Relationships.Add(RelatedTos[i].Relationship);
                }
            }
        }

        Relationships.Sort();

        //Now find isolation points
        CyclePrevention.Clear();
        IsoPoints.Clear();

        // Only backward relations start a search.
        foreach (RelatedTo RT in RelatedTos)
        {
            if (!RT.Forwards)
            {
                FindIsoPoints(RT);
            }
        }

        AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();

        if(AOC == null)
        {
            AOC = DataCore.GetCore().gameObject.AddComponent<AlertOverlayCamera>();
        }

        Debug.Log("Located " + IsoPoints.Count + " Isolation Points!");

        // With no points found, the red Alerter goes on this object, which is not recorded in
        // IsoPoints.
        if(IsoPoints.Count == 0)
        {
            Alerter newMsg = this.gameObject.AddComponent<Alerter>();

            newMsg.Name = "No Isolation Points";

            newMsg.State = Alerter.AlertState.Active;
            newMsg.Colour = Color.red;
            newMsg.EvenWhenDisabled = true;
            AOC.AddAlerter(newMsg);
        }
        else
        {
            foreach (ShowIsolation.IsoPointInfo IP in IsoPoints)
            {
                Alerter newMsg = IP.G.AddComponent<Alerter>();

                newMsg.Name = IP.Relationship + " Isolation Point";

                newMsg.State = Alerter.AlertState.Active;
                newMsg.Colour = Color.green;
                newMsg.EvenWhenDisabled = true;
                AOC.AddAlerter(newMsg);
            }
        }
        Escapable.AddEscapable(this, true);
    }

    /// <summary>
    /// If the target has an IsolationPoint for this relationship, it is recorded once per target
    /// and relationship pair, and the search stops there. Otherwise the search continues through
    /// the target's backward relations with the same name. For example, with A linked backward to B
    /// and B backward to C, where C holds the point, starting from A records C.
    /// </summary>
    void FindIsoPoints(RelatedTo RI)
    {
        foreach(IsolationPoint IP in RI.Target.GetComponents<IsolationPoint>())
        {
            if(IP.Relationship == RI.Relationship)
            {
                //Isolation Point found!
                Boolean found = false;

                foreach(ShowIsolation.IsoPointInfo TT in IsoPoints)
                {
                    if(TT.G == RI.Target && TT.Relationship == RI.Relationship)
                    {
                        found = true;
                        break;
                    }
                }

                if(!found)
                    IsoPoints.Add(new ShowIsolation.IsoPointInfo(RI.Relationship, RI.Target));

                return;
            }
        }

        //Downwards drift, find even more.
        foreach(RelatedTo RRI in RI.Target.GetComponents<RelatedTo>())
        {
            if (RRI.Relationship != RI.Relationship)
                continue;

            if (RRI.Forwards)
                continue;

            // Each target is entered at most once per search, which stops cycles from recursing
            // forever.
            if (CyclePrevention.Contains(RRI.Target))
                continue;

            CyclePrevention.Add(RRI.Target);

            FindIsoPoints(RRI);
        }
    }

    /// <summary>
    /// Returns the Energy flag of the RelDetail with the relation's name, or false when none
    /// matches.
    /// </summary>
    Boolean HasIsolationPoint(RelatedTo RI)
    {
        if(RD == null)
        {
            RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        }

        foreach (RelDetail Det in RD.Relationships)
        {
            if (Det.Name == RI.Relationship)
            {
                return Det.Energy;
            }
        }
        return false;
    }

    private void ClearIsoPoints()
    {
        AlertOverlayCamera AOC = DataCore.GetCore().GetComponent<AlertOverlayCamera>();

        foreach (ShowIsolation.IsoPointInfo IPI in IsoPoints)
        {
            // Takes the first Alerter on each recorded object and removes it from the overlay when
            // one exists.
            Alerter A = IPI.G.GetComponent<Alerter>();
            if(AOC != null)
            {
                AOC.RemoveAlerter(A);
            }
            Destroy(A);
        }
        if(AOC != null)
        {
            AOC.Clear();
        }
        IsoPoints.Clear();
    }

    public void Escaped()
    {
        try
        {
            // Errors are swallowed so the escapable is still removed.
            ClearIsoPoints();
        }
        catch { }
        Escapable.RemoveEscapable(this);
    }
}
