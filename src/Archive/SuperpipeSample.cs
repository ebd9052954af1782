/*
 * Holds inspector references to two Superpipes and three objects; its Update does nothing.
 */
using UnityEngine;

public class SuperpipeSample : MonoBehaviour
{
    public Superpipe Electrical;
    public Superpipe LowVoltage;

    public GameObject Chiller;
    public GameObject Conveyor;
    public GameObject Aircon;

    void Update()
    {
    }
}
