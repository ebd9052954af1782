/*
 * Holds a named value as a string, caches its numeric form, and calls back registered readers when
 * it changes. Writes through Set, SetValue, SetNumeric and SetFromCache store the new string and
 * run Notify, most with a no-change check; the exception is Set while recording, which hands the
 * value to the InteractionSystem cache instead. Get and GetNumeric with LiveData read from that
 * cache while recording. The Changed flag marks FloatValue as stale after a string write, so
 * numeric reads reparse.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SharedProperty : MonoBehaviour
{
	public string			Name,Value;
	public bool				Animatable = true;
	public List<SharedPropertyUse> Users = new List<SharedPropertyUse>();
	[HideInInspector]
	private bool            Changed = false;
	
	private float            FloatValue = float.NaN;

    public float AsFloat
    {
        get
        {
            // Reparses only when a string write has marked the cache stale or the cache holds NaN;
            // "" and "^" give NaN without touching the cache.
            if (Changed || Single.IsNaN(FloatValue))
            {
                if (Value == "" || Value == "^") return Single.NaN;
                try
                {
                    FloatValue = Single.Parse(Value);
                }
                catch
                {
                    FloatValue = Single.NaN;
                }
            }
            Changed = false;
            return FloatValue;
        }
    }

    public string Get(bool LiveData = false)
    {
        if (LiveData)
        {
            // While recording, live reads come from the InteractionSystem cache, which can differ
            // from Value.
            if (InteractionSystem.ISys.Recording) return InteractionSystem.ISys.CacheGet(this);
            else return Value;
        }
        else
        {
            return Value;
        }
    }

    public float GetNumeric(bool LiveData = false)
    {
        if (LiveData)
        {
            if (DataCore.GetCore().GetComponent<InteractionSystem>().Recording)
            {
                try
                {
                    return Single.Parse(InteractionSystem.ISys.CacheGet(this));
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                // Unlike AsFloat, these branches parse without storing the result, and a parse
                // failure yields 0 rather than NaN.
                if (Changed || Single.IsNaN(FloatValue))
                {
                    try
                    {
                        return Single.Parse(Value);
                    }
                    catch
                    {
                        return 0;
                    }
                }
                else
                {
                    return FloatValue;
                }
            }

        }
        else
        {
            if (Changed || Single.IsNaN(FloatValue))
            {
                try
                {
                    return Single.Parse(Value);
                }
                catch
                {
                    return 0;
                }
            }
            else
            {
                return FloatValue;
            }
        }
    }

    public void SetValue(object o)
    {
        string Name = o.GetType().Name;
        // Dispatches on the runtime type name, so only float, int and long take the numeric paths;
        // anything else is compared and stored through ToString.
        switch (Name)
        {
            case "Single":
                // Float writes within 0.01 of the current number are dropped: with 2.000 stored,
                // setting 2.005 does nothing.
                if (Mathf.Abs((float)o - AsFloat) < 0.01) return;
                Changed = false;
                FloatValue = (float)o;
                Value = FloatValue.ToString();
                Notify();
                break;
            case "Int32":
                Changed = false;
                FloatValue = (int)o;
                Value = o.ToString();
                Notify();
                break;
            case "Int64":
                Changed = false;
                FloatValue = (Int64)o;
                Value = FloatValue.ToString();
                Notify();
                break;
            default:
                string V = o.ToString();
                if (V!=Value)
                {
                    Changed = true;
                    Value = V;
                    Notify();
                }
                break;
        }
    }

	public void SetNumeric(float f,bool NewData)
	{
        // When a cached number exists the comparison is numeric; otherwise the float's string form
        // is compared with Value.
        if (!Single.IsNaN(FloatValue))
        {
            if (f == FloatValue) return;
            Changed = true;
            Value = f.ToString();
			FloatValue = f;
            Notify();
        }
        else
        {
            if (f.ToString() != Value)
            {
                Changed = true;
                Value = f.ToString();
				FloatValue = f;
                Notify();
            }
        }
    }

	public void Set(string V,bool NewData=true)
    {
		// While recording, the new value goes to the cache instead of Value, and readers are
		// notified only if it differs from both Value and the cached live value.
		InteractionSystem ISys = InteractionSystem.ISys;
        if (ISys.Recording)
        {
            if (V != Value)
            {
                Changed = true;
                if (V != Get(true))
                {
                    ISys.CacheSet(this, V,NewData);
                    Notify();
                }
            }
        }
        else
        {
            // With preloading active, writes made outside recording are also copied into the
            // cache.
            if (ISys.Preload > 0 && !ISys.Recording)
            {
                ISys.CacheSet(this, V, NewData);
            }
            if (V != Value)
            {
                Changed = true;
                Value = V;
                Notify();
            }
        }
    }

    public void SetFromCache(string V)
    {
        if (V != Value)
        {
            Changed = true;
            Value = V;
            Notify();
        }
    }

    void Notify()
    {
        // A value of "^" never triggers callbacks.
        if (Value == "^") return;
        // Walks backwards so that RemoveAt on a dead user does not shift entries still to be
        // visited.
        for (int i = Users.Count - 1; i >= 0; i--)
        {
            try
            {
                SharedPropertyUse User = Users[i];
                if (User.Use == SharedPropertyUse.UseType.reader)
                {
                    // Only readers are called, and writer and condition entries are skipped.
                    // Readers on inactive objects are skipped unless registered through
                    // DependAlways, and a failure while reaching the user's GameObject drops the
                    // entry.
                    MonoBehaviour ObjUser = (MonoBehaviour)User.User;
                    try
                    {
                        if (!User.EvenWhenDisabled)
                        {
                            if (!ObjUser.gameObject.activeInHierarchy) continue;
                        }
                        
                    }
                    catch
                    {
                        Users.RemoveAt(i);
                        continue;
                    }
                    // A MissingReferenceException from a destroyed user removes it; any other
                    // exception is logged and the user is kept.
                    try
                    {
                        User.User.PropertyUpdated();
                    }
                    catch (MissingReferenceException)
                    {
                        Users.RemoveAt(i);
                    }
                    catch (Exception E)
                    {
                        Debug.LogError("Exception When Notifying Object - "+E.Message+" / "+E.StackTrace);
                    }
                }
            }
            catch (MissingReferenceException)
            {
                Users.RemoveAt(i);
            }
            catch (Exception E)
            {
                Debug.LogError("Failed to Notify Object - "+E.Message+" / "+E.StackTrace);
            }
        }
    }

    public void ForceNotify()
    {

        Notify();
    }

    public void Connect(GameObject P)
    {
        Users.Add(new SharedPropertyUse(P, SharedPropertyUse.UseType.writer));
    }

    public void Link(GameObject P)
    {
        Users.Add(new SharedPropertyUse(P, SharedPropertyUse.UseType.condition));
    }

    public void Depend(GameObject G,ISharedPropertyUser P)
    {
        Users.Add(new SharedPropertyUse(G, P, SharedPropertyUse.UseType.reader));
    }

    public void DependAlways(GameObject G, ISharedPropertyUser P)
    {
        SharedPropertyUse PU = new SharedPropertyUse(G, P, SharedPropertyUse.UseType.reader);
        PU.EvenWhenDisabled = true;
        Users.Add(PU);
    }

    /// <summary>
    /// Removes only the first matching entry, so a user registered twice stays subscribed once.
    /// </summary>
    public void Unsubscribe(ISharedPropertyUser P)
    {
        for (int i = 0; i < Users.Count; i++)
        {
            if (Users[i].User == P)
            {
                Users.RemoveAt(i);
                return;
            }
        }
    }

    public void Unsubscribe(GameObject P)
    {
        for (int i = 0; i < Users.Count; i++)
        {
            if (Users[i].Obj == P)
            {
                Users.RemoveAt(i);
                return;
            }
        }
    }
}
