/*
 * Groups UI rows under a header so they can be shown or hidden together through a
 * UIVerticalManager. The toggle icon is rotated to mark the open state.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollapsibleSet : MonoBehaviour
{
    public RectTransform ToggleIcon;
    public List<RectTransform> Children = new List<RectTransform>();

    public UIVerticalManager Manager;

    /// <summary>
    /// Starts collapsed, so the first Toggle shows the children; nothing here hides them at
    /// startup.
    /// </summary>
    bool Collapsed = true;

    public void AddChild(GameObject GO)
    {
        RectTransform GOR = GO.GetComponent<RectTransform>();
        Children.Add(GOR);
    }

    public void Toggle()
    {
        Collapsed = !Collapsed;
        if(!Collapsed)
        {
            // Show them...
            foreach(RectTransform GOR in Children)
            {
                Manager.Show(GOR);
            }
            // Open is marked by rotating the icon -90 degrees about Z; closed resets it to no
            // rotation.
            ToggleIcon.transform.rotation = Quaternion.Euler(0, 0, -90);
        } else
        {
            // Hide them...
            foreach (RectTransform GOR in Children)
            {
                Manager.Hide(GOR);
            }
            ToggleIcon.transform.rotation = Quaternion.identity;
        }
    }
}
