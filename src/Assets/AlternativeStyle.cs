using System.Collections.Generic;
using UnityEngine;

// An alternative look of an asset: its "ALT_<style>" children, registered by AdvancedLOD, stay hidden until that style is shown.
public class AlternativeStyle : MonoBehaviour
{
    public Dictionary<string, GameObject> Styles = new Dictionary<string, GameObject>();

    public void RegisterStyle(string styleName, GameObject child)
    {
        Styles[styleName] = child;
        child.SetActive(false);
    }
}
