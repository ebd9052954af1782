using UnityEngine;

// The "access denied" notice that ARDIServer triggers after a refused sign-in: it shows itself for a while, then hides.
public class ADeniedUI : MonoBehaviour
{
    public float ShowTime = 3f;
    float HideAt = -1f;

    public void Trigger()
    {
        gameObject.SetActive(true);
        HideAt = Time.time + ShowTime;
    }

    void Update()
    {
        if (HideAt != -1f && Time.time > HideAt)
        {
            HideAt = -1f;
            gameObject.SetActive(false);
        }
    }
}
