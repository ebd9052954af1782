/*
 * Apply attaches a Flasher and records it in Internals. Each frame the Flasher recolours every
 * child renderer, and Unapply destroys it. Its OnDestroy restores the colours saved in Start.
 */
using UnityEngine;

// XML behaviour "Lightup": shows the asset's renderers in a colour, flashing FlashRate times a second (0 = steady).
public class DynamicLightup : DynamicBehaviour
{
    public string colour = "1,0,0,1";
    public string FlashRate = "2";

    public class Flasher : MonoBehaviour
    {
        public Color Colour;
        public float Rate;

        Renderer[] Rends;
        Color[] Original;

        void Start()
        {
            Rends = GetComponentsInChildren<Renderer>();
            Original = new Color[Rends.Length];
            for (int i = 0; i < Rends.Length; i++)
            {
                // Reading .material gives each renderer its own material instance, so the tint
                // leaves shared materials untouched.
                Original[i] = Rends[i].material.color;
            }
        }

        void Update()
        {
            // Each on or off phase lasts 1/(2·Rate) seconds. With Rate 2, t=0.1 gives (int)0.8=0,
            // so the colour shows; t=0.3 gives (int)1.2=1, so the original shows.
            bool On = Rate <= 0 || ((int)(Time.time * Rate * 2)) % 2 == 0;
            for (int i = 0; i < Rends.Length; i++)
            {
                Rends[i].material.color = On ? Colour : Original[i];
            }
        }

        void OnDestroy()
        {
            // Rends is null when the component is destroyed before Start has run.
            if (Rends == null)
            {
                return;
            }
            for (int i = 0; i < Rends.Length; i++)
            {
                // Renderers already destroyed are skipped.
                if (Rends[i] != null)
                {
                    Rends[i].material.color = Original[i];
                }
            }
        }
    }

    public override Created Apply()
    {
        Flasher F = gameObject.AddComponent<Flasher>();
        F.Colour = ParseColour(colour);
        F.Rate = ParseFloat(FlashRate);
        // Recording it in Internals lets Unapply find and remove it.
        Internals.Add(F);
        return base.Apply();
    }

    public override void Unapply()
    {
        foreach (MonoBehaviour M in Internals)
        {
            Destroy(M);
        }
        Internals.Clear();
    }
}
