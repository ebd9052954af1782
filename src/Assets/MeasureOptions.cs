/*
 * A Unity component with two public integer fields and two methods that have empty bodies.
 */
using UnityEngine;

public class MeasureOptions : MonoBehaviour
{
    public int Property;
    public int Asset;
    public void PinProperty()
    {
    }
    public void DisplayProperty()
    {
    }
}
