using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Guides the player (the main camera) from where they are to the first of Destinations, the way the top bars ask:
/// LineFollow draws the route to follow (NavRoute), Walk and WalkIn walk the player along it (FlyRoute), Teleport moves
/// them there through a fade (Teleport), Swap puts the camera on the destination itself (a camera location).
/// A new guidance replaces the one under way. Escape answers whether the guidance could start.
/// </summary>
public class PlayerGuidance : MonoBehaviour
{
    public enum NavMethod { LineFollow, Walk, WalkIn, Teleport, Swap }

    public Transform[] Destinations;
    public Material Indicator;
    public Texture2D FadeTexture;

    GameObject Guide;

    public bool Escape(NavMethod Method)
    {
        if (Destinations == null || Destinations.Length == 0 || Destinations[0] == null || Camera.main == null)
        {
            return false;
        }
        GameObject Dest = Destinations[0].gameObject;

        if (Guide != null)
        {
            NavRoute Old = Guide.GetComponent<NavRoute>();
            if (Old != null)
            {
                Old.Cancel();
            }
            Destroy(Guide);
        }

        switch (Method)
        {
            case NavMethod.LineFollow:
                Guide = new GameObject("Navigation");
                NavRoute Route = Guide.AddComponent<NavRoute>();
                Route.Target = Dest;
                Route.Destination = Dest;
                Route.Indicator = Indicator;
                Route.TargetSize = 1;
                break;
            case NavMethod.Walk:
            case NavMethod.WalkIn:
                Guide = new GameObject("Navigation");
                FlyRoute Walk = Guide.AddComponent<FlyRoute>();
                Walk.Target = Dest;
                Walk.Destination = Dest;
                Walk.Speed = 2.2f;
                break;
            case NavMethod.Teleport:
                Guide = new GameObject("Teleporter");
                Teleport T = Guide.AddComponent<Teleport>();
                T.Tex = FadeTexture;
                T.Dest = Dest;
                break;
            case NavMethod.Swap:
                Camera.main.transform.position = Destinations[0].position;
                Camera.main.transform.rotation = Destinations[0].rotation;
                CameraAndMovement CM = Camera.main.GetComponent<CameraAndMovement>();
                if (CM != null)
                {
                    CM.Tare();
                }
                break;
        }
        return true;
    }

    // The point on the walkable ground nearest P (P itself when there is no ground near).
    public Vector3 GetCorrectedPosition(Vector3 P)
    {
        NavMeshHit Hit;
        if (NavMesh.SamplePosition(P, out Hit, 8.0f, NavMesh.AllAreas))
        {
            return Hit.position;
        }
        return P;
    }
}
