using UnityEngine;

// A panel that can be collapsed (its contents hidden) and expanded again.
public class UIToggleDisplay : MonoBehaviour
{
    public void Collapse()
    {
        foreach (Transform Child in transform)
        {
            Child.gameObject.SetActive(false);
        }
    }

    public void Expand()
    {
        foreach (Transform Child in transform)
        {
            Child.gameObject.SetActive(true);
        }
    }
}
