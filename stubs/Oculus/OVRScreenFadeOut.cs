// Stand-in for the Oculus screen fade (OVRScreenFadeOut): FadeOut/FadeIn run the fade over fadeTime seconds
// (alpha towards 1 or 0 in fadeColor) and then raise OnFaded with the final alpha.
using System;
using System.Collections;
using UnityEngine;

public class OVRScreenFadeOut : MonoBehaviour {
    public float fadeTime = 2f;
    public Color fadeColor = Color.black;
    public float currentAlpha { get; private set; }
    public event Action<float> OnFaded;

    public void FadeOut() { StartCoroutine(Fade(1f)); }
    public void FadeIn() { StartCoroutine(Fade(0f)); }

    IEnumerator Fade(float to) {
        float from = currentAlpha, t = 0f;
        while (t < fadeTime) {
            t += Time.deltaTime;
            currentAlpha = Mathf.Lerp(from, to, fadeTime > 0f ? t / fadeTime : 1f);
            yield return null;
        }
        currentAlpha = to;
        if (OnFaded != null) OnFaded(currentAlpha);
    }
}
