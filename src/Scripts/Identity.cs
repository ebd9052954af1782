/*
 * Tags a game object as a named, described entity and offers static helpers over its transform
 * hierarchy. Get and Follow chase Redirect links from Identity to Identity until one has none, so
 * callers land on the final target. GetObjectsUnder hands off to GetObjectsKnownBy when an
 * Identity is in play on the object or an ancestor, and otherwise returns the whole subtree.
 * GetFullGamePath builds an "@"-rooted slash path from object names.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Identity : MonoBehaviour
{
    public string Name;
    public string Description;
    public string TagName;
    public GameObject Redirect;
    public int ARDIID;
    public bool Secondary = false;
    public Vector3 ViewOffset = Vector3.zero;
    public bool Searchable = true;

    /// <summary>
    /// Static loop counters shared by every GetObjectsUnder call.
    /// </summary>
    static int iter = 0;
    static int mx = 0;

    /// <summary>
    /// Breadth-first walk from I's object. An object with a different Identity, an "Effect" tag or
    /// a layer other than I's is dropped along with its whole subtree, because its children are
    /// never queued.
    /// </summary>
    public static GameObject[] GetObjectsKnownBy(Identity I)
    {
        List<GameObject> Ret = new List<GameObject>();
        List<GameObject> Queue = new List<GameObject>();
        Queue.Add(I.gameObject);
        
        while(Queue.Count > 0)
        {
            GameObject T = Queue[0];
            Identity ID = T.GetComponent<Identity>();
            if(ID != null) //Stay within our identity
            {
                if(ID != I)
                {
                    Queue.RemoveAt(0);
                    continue;
                }
            }
            if (T.tag == "Effect") { Queue.RemoveAt(0); continue; }
            if(T.layer != I.gameObject.layer) { Queue.RemoveAt(0); continue; }
            Ret.Add(T);
            for(int i = 0; i < T.transform.childCount; i++)
            {
                Queue.Add(T.transform.GetChild(i).gameObject);
            }
            Queue.RemoveAt(0);
        }
        return Ret.ToArray();
    }

    /// <summary>
    /// With FindIdentity set, or when G itself has an Identity, the nearest Identity on G or an
    /// ancestor decides the result through GetObjectsKnownBy. Otherwise, or when none is found,
    /// every descendant is returned breadth-first with G first.
    /// </summary>
    public static GameObject[] GetObjectsUnder(GameObject G, bool FindIdentity = true)
    {
        Transform Workspace = G.transform;
        Identity I = null;
        I = Workspace.gameObject.GetComponent<Identity>(); //Check Self
        if (I != null)
        {
            FindIdentity = true;
        }
        if (FindIdentity)
        {
            I = null;
            while (Workspace != null)
            {
                I = Workspace.gameObject.GetComponent<Identity>();
                if (I != null) { return GetObjectsKnownBy(I); }
                Workspace = Workspace.parent;
            }
        }
        List<GameObject> Return = new List<GameObject>();
        List<Transform> Queue = new List<Transform>();
        Queue.Add(G.transform);
        while(Queue.Count > 0)
        {
            Workspace = Queue[0];
            Return.Add(Workspace.gameObject);
            Queue.RemoveAt(0);
            mx = Workspace.childCount;
            for(iter = 0; iter < mx; iter++)
            {
                Queue.Add(Workspace.GetChild(iter));
            }
        }
        return Return.ToArray();
    }

    public static Identity Get(GameObject G)
    {
        Identity Res = G.GetComponent<Identity>();
        if (Res == null)
        {
            return null;
        }
        // Returns null only when G has no Identity. Each Redirect target is expected to carry an
        // Identity.
        while(Res.Redirect != null)
        {
            Res = Res.Redirect.GetComponent<Identity>();
        }
        return Res;
    }

    /// <summary>
    /// Same chase as Get, starting from this component.
    /// </summary>
    public Identity Follow()
    {
        if(Redirect == null)
        {
            return this;
        }
        Identity I = Redirect.GetComponent<Identity>();
        while(I.Redirect != null)
        {
            I = I.Redirect.GetComponent<Identity>();
        }
        return I;
    }

    public string GetFullGamePath()
    {
        List<string> Name = new List<string>();
        Transform P;
        for (P = gameObject.transform; P != null; P = P.parent)
        {
            // Names at and above an ancestor called "Dynamic Object Base" are left out. For
            // example, Base > Pump > Valve gives "@/Pump/Valve" when called on Valve.
            if(P.gameObject.name == "Dynamic Object Base") { break; }
            Name.Add(P.gameObject.name);
        }
        // The leading "@" is the first segment that InteractionSystem.ResolvePath maps to its
        // BaseObject.
        string x = "@";
        Name.Reverse();
        foreach(string s in Name)
        {
            x = x + "/" + s;
        }
        return x;
    }
}
