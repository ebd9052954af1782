using UnityEngine;
using UnityEngine.UI;

// The bar showing the name of the site that is loaded.
public class UINameBar : MonoBehaviour
{
    public void SetSiteName(string Name)
    {
        Text T = GetComponentInChildren<Text>();
        if (T != null)
        {
            T.text = Name;
        }
    }
}
