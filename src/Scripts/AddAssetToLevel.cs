/*
 * Registers this object with the LevelUI on a level-control object under a level name, and can
 * also register every object reachable through forward "Location" RelatedTo links. OnDestroy
 * undoes this by removing itself and walking the same links. LC, LN, AndChildren and the visited
 * list are the shared state that the walks set and OnDestroy reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddAssetToLevel : MonoBehaviour
{
    RelatedTo [] Relationships;

    private GameObject LC;
    private string LN;
    private bool AndChildren = true;

    /// <summary>
    /// LC and LN are assigned before the LevelUI check, so they are set even when the method
    /// returns early. StartHidden applies only to this object, and linked objects are always added
    /// with false.
    /// </summary>
    public void AddToLevel(string LevelName, GameObject LevelControl, bool AlsoChildren = true, bool StartHidden = false)
    {
        AndChildren = AlsoChildren;
        LC = LevelControl;
        LN = LevelName;

        LevelUI Ref = LevelControl.GetComponent<LevelUI>();
        if (Ref == null)
        {
            Debug.LogError("Error: LevelUI Instance does not exist");
            return;
        }

        LevelControl.GetComponent<LevelUI>().AddAssetToLevel(gameObject, LevelName, StartHidden);

        if (AndChildren)
        {
            // Clearing the visited list gives each call a fresh walk. The list is also what stops
            // cyclic links from recursing forever.
            ListOfChecked.Clear();
            AddRelatedItems(gameObject, LevelControl, LevelName);
        }
    }

    /// <summary>
    /// This is a depth-first walk: each unvisited forward Location target is added to the level and
    /// then walked in turn. Nested calls overwrite the Relationships field, but foreach already
    /// holds this level's array, so the outer loop is unaffected.
    /// </summary>
    public void AddRelatedItems(GameObject Object, GameObject LevelControl, string LevelName)
    {
        if (!ListOfChecked.Contains(Object))
        {
            ListOfChecked.Add(Object);
        }


        LC = LevelControl;
        LN = LevelName;

        // Loop through
        LevelUI LevelRef = LevelControl.GetComponent<LevelUI>();
        Relationships = Object.GetComponents<RelatedTo>();
        foreach (RelatedTo item in Relationships)
        {
            if (item.Relationship == "Location")
            {
                if (item.Forwards)
                {
                    if (!ListOfChecked.Contains(item.Target))
                    {
                        LevelRef.AddAssetToLevel(item.Target, LevelName, false);
                        AddRelatedItems(item.Target, LevelControl, LevelName);
                    }
                }
            }
        }
    }

    private List<GameObject> ListOfChecked = new List<GameObject>();
    public void RemoveRelatedItems(GameObject Object, GameObject LevelControl, string LevelName)
    {
        ListOfChecked.Add(Object);
        LC = LevelControl;
        LN = LevelName;

        // Loop through
        LevelUI LevelRef = LevelControl.GetComponent<LevelUI>();
        Relationships = Object.GetComponents<RelatedTo>();
        foreach (RelatedTo item in Relationships)
        {
            if (item.Relationship == "Location")
            {
                if (item.Forwards)
                {
                    // Targets without a parent transform are neither removed nor walked.
                    if (item.Target.transform.parent != null)
                    {
                        if (!ListOfChecked.Contains(item.Target))
                        {
                            LevelRef.RemoveAssetFromLevel(item.Target, LevelName);
                            RemoveRelatedItems(item.Target, LevelControl, LevelName);
                        }
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        // LC is null until AddToLevel or a walk has run, so an object that was never placed in a
        // level skips removal.
        if (LC != null)
        {
            LC.GetComponent<LevelUI>().RemoveAssetFromLevel(gameObject, LN);
            if (AndChildren)
            {
                ListOfChecked.Clear();
                RemoveRelatedItems(gameObject, LC, LN);
            }
        }
    }
}
