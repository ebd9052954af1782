/*
 * Spawns a copy of a named inactive object at the centre of a named target, scales it to the
 * target's largest bounds dimension, and slides it upward by the target's vertical extent over
 * Duration seconds. Begin builds the clone, the start and end positions and the start time. Each
 * OnUpdate call moves the clone, fades its green colour in over the first tenth of the time and
 * out over the last tenth, then finishes the step and destroys the clone. Skip and Cleanup destroy
 * the clone early.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class risingindicator : ScriptStep
{
    public string Target;
    public string With;
    public string Duration = "1";

    private float Timing = 1.0f;
    GameObject Targ;

    Vector3 PositionFrom = Vector3.zero;
    Vector3 PositionTo = Vector3.zero;


    float StartTime = -1.0f;
    GameObject Clone;

    public override void Begin()
    {
        Targ = Parent.GetObjectByName(Target);
        GameObject With2 = Parent.GetInactiveObjectByName(With);

        try
        {
            // Duration is read as seconds. If it does not parse, the exception is swallowed and
            // Timing keeps its default of 1.0.
            Timing = float.Parse(Duration);
        }
        catch
        {

        }

        Clone = UnityEngine.Object.Instantiate(With2) as GameObject;
        Activate(Clone);

        // x holds the lowest y found and y holds the highest. The search starts from zero, so the
        // range always includes world y = 0: a target spanning y 2 to 5 gives (0, 5) and a rise of
        // 5.
        Vector2 ObjecteExtent = GetObjectVerticalExtent(Targ);
        float CloneHeight = ObjecteExtent.y - ObjecteExtent.x;

        // Needs a Renderer on the target's root object. A target whose renderers are only on its
        // children has no bounds here.
        PositionFrom = Targ.GetComponent<Renderer>().bounds.center;
        PositionTo = new Vector3(PositionFrom.x, PositionFrom.y + CloneHeight, PositionFrom.z);

        Clone.transform.position = PositionFrom;

        // Uniform scale equals the largest axis of the target's bounds. A 2×4×1 target gives scale
        // 4 on every axis.
        float scalex = GetObjectSize(Targ);
        Clone.transform.localScale = new Vector3(scalex, scalex, scalex);

        StartTime = Time.time;
    }

    /// <summary>
    /// Walks the object and all its descendants and returns (min y, max y) over their renderer
    /// bounds.
    /// </summary>
    Vector2 GetObjectVerticalExtent(GameObject G)
    {
        Vector2 MaxMinExtent = Vector2.zero;

        if (G.GetComponent<Renderer>() != null)
        {
            Bounds B = G.GetComponent<Renderer>().bounds;
            if ((B.center.y + B.extents.y) > MaxMinExtent.y)
            {
                MaxMinExtent = new Vector2(MaxMinExtent.x, B.center.y + B.extents.y);
            }

            if ((B.center.y - B.extents.y) < MaxMinExtent.x)
            {
                MaxMinExtent = new Vector2((B.center.y - B.extents.y), MaxMinExtent.y);
            }
        }

        for (int i = 0; i < G.transform.childCount; i++)
        {
            Vector2 ChildVectorExtent = GetObjectVerticalExtent(G.transform.GetChild(i).gameObject);

            if (ChildVectorExtent.y > MaxMinExtent.y)
            {
                MaxMinExtent = new Vector2(MaxMinExtent.x, ChildVectorExtent.y);
            }

            if (ChildVectorExtent.x < MaxMinExtent.x)
            {
                MaxMinExtent = new Vector2(ChildVectorExtent.x, MaxMinExtent.y);
            }
        }

        return MaxMinExtent;
    }

    /// <summary>
    /// With a renderer, returns that renderer's largest bounds axis and ignores the children.
    /// Without one, returns the largest size among the children, or 0 if there are none.
    /// </summary>
    float GetObjectSize(GameObject G)
    {
        if (G.GetComponent<Renderer>() != null)
        {
            Bounds B = G.GetComponent<Renderer>().bounds;
            float MaxSize = B.size.x;
            if (B.size.y > MaxSize)
            {
                MaxSize = B.size.y;
            }

            if (B.size.z > MaxSize)
            {
                MaxSize = B.size.z;
            }

            return MaxSize;
        }
        else
        {
            float ChildExtent = 0.0f;

            for (int i = 0; i < G.transform.childCount; i++)
            {
                float ChildSize = GetObjectSize(G.transform.GetChild(i).gameObject);
                if (ChildSize > ChildExtent)
                {
                    ChildExtent = ChildSize;
                }
            }

            return ChildExtent;


        }
    }


    /// <summary>
    /// Sets the legacy active flag on the object and, recursively, on every descendant.
    /// </summary>
    void Activate(GameObject G)
    {
        G.active = true;

        for (int i = 0; i < G.transform.childCount; i++)
        {
            Activate(G.transform.GetChild(i).gameObject);
        }
    }

    public override void Skip()
    {
        if (Clone != null)
        {
            UnityEngine.Object.Destroy(Clone);
            Clone = null;
        }

        Finished();
    }

    public override void Cleanup()
    {
        if (Clone != null)
        {
            UnityEngine.Object.Destroy(Clone);
        }

    }

    public override void OnUpdate()
    {
        if (Clone == null)
        {
            return;
        }
        // Normalised progress: with Timing 2 and 0.5 s elapsed, this gives 0.25.
        float duration = ((Time.time - StartTime) / Timing);
        if (duration >= 1.0f)
        {
            duration = 1.0f;
            // Once progress reaches 1, the step finishes and the clone is destroyed. The null
            // Clone then makes later calls return at the top.
            Finished();
            UnityEngine.Object.Destroy(Clone);
            Clone = null;
            return;
        }

        if (duration < 0.1f)        // Fade In
        {
            // Alpha ramps from 0 to 1 over the first tenth. At progress 0.05, alpha is 0.5.
            float Fade = duration * 10.0f;
            Clone.GetComponent<Renderer>().material.SetColor("_Color", new Color(0.0f, 1.0f, 0.0f, Fade));
        }

        if (duration > 0.9f)        // Fade Out
        {
            // Alpha ramps from 1 to 0 over the last tenth. At progress 0.95, alpha is 0.5. Between
            // 0.1 and 0.9 the colour is left as it was.
            float Fade = 1.0f - (duration - 0.9f) * 10.0f;
            Clone.GetComponent<Renderer>().material.SetColor("_Color", new Color(0.0f, 1.0f, 0.0f, Fade));
        }

        Clone.transform.position = Vector3.Lerp(PositionFrom, PositionTo, duration);
    }

}
