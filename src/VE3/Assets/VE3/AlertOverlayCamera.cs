using System.Collections.Generic;
using UnityEngine;

// On DataCore: draws the labels of Alerters whose objects are faded out or disabled.
public class AlertOverlayCamera : MonoBehaviour
{
    List<Alerter> Alerters = new List<Alerter>();

    public void AddAlerter(Alerter A)
    {
        if (A != null && !Alerters.Contains(A))
            Alerters.Add(A);
    }

    public void RemoveAlerter(Alerter A)
    {
        Alerters.Remove(A);
    }

    public void Clear()
    {
        Alerters.Clear();
    }

    void OnGUI()
    {
        foreach (Alerter A in Alerters)
        {
            if (A != null && A.EvenWhenDisabled && !A.isActiveAndEnabled)
                A.Draw();
        }
    }
}
