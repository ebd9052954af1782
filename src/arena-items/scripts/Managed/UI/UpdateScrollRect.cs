/*
 * Copies a scrollbar's value into a ScrollRect's vertical normalized position, flipped when Invert
 * is set so that 0.2 becomes 0.8, and does nothing if either reference is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateScrollRect : MonoBehaviour
{
    public ScrollRect ScrollArea;
    public Scrollbar Bar;
    public bool Invert;

    public void UpdateArea()
    {
        if (Bar != null && ScrollArea != null)
        {
            if (!Invert)
            {
                ScrollArea.verticalNormalizedPosition = Bar.value;
            }
            else
            {
                ScrollArea.verticalNormalizedPosition = 1f - Bar.value;
            }
        }
    }

}
