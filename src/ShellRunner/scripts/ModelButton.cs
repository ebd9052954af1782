/*
 * Routes a button press to its ModelList, passing the GameObject G and this button, so the list
 * can highlight G or expand its tree.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModelButton : MonoBehaviour
{
    public enum ActionType { highlight, treetoggle };
    public ActionType Action;
    public ModelList List;
    public GameObject G;
    public float xOffset;

    public void Toggle()
    {
        if (Action == ActionType.highlight)
        {
            List.Toggle(G, this);
        }
        if (Action == ActionType.treetoggle)
        {
            List.Expand(G, this);
        }

    }

}
