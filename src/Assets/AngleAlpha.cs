using System.Collections.Generic;
using UnityEngine;

// On the relationship pointer wheel: fades each pointer by how far it is turned away from the front.
public class AngleAlpha : MonoBehaviour
{
    List<Transform> Pointers = new List<Transform>();

    public void Reload()
    {
        Pointers.Clear();
        for (int i = 0; i < transform.childCount; i++)
            Pointers.Add(transform.GetChild(i));
    }

    void Update()
    {
        Vector3 Front = transform.parent != null ? transform.parent.forward : Vector3.forward;
        foreach (Transform P in Pointers)
        {
            if (P == null)
                continue;
            float Alpha = 1f - Vector3.Angle(P.forward, Front) / 180f;
            foreach (TextMesh TM in P.GetComponentsInChildren<TextMesh>())
                TM.color = new Color(TM.color.r, TM.color.g, TM.color.b, Alpha);
        }
    }
}
