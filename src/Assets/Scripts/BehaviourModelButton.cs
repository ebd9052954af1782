/*
 * Routes a press to its BehaviourModelList: highlight mode calls Toggle and treetoggle mode calls
 * Expand, each passing G and this button.
 */
using UnityEngine;

public class BehaviourModelButton : MonoBehaviour
{
    public enum ActionType {
        highlight,
        treetoggle
    }

    public ActionType Action;
    public BehaviourModelList List;
    public GameObject G;
    public float xOffset;

    public void Toggle() {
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
