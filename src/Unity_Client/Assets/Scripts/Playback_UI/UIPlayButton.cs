using UnityEngine;
using UnityEngine.UI;

// A row of PlayUI's playlist: a click plays item ID.
public class UIPlayButton : MonoBehaviour
{
    public int ID;
    public PlayUI PUI;

    void Start()
    {
        Button B = GetComponent<Button>();
        if (B != null)
        {
            // Without a Button on the object, no listener is added here.
            B.onClick.AddListener(Click);
        }
    }

    public void Click()
    {
        PUI.PlayItem(ID);
    }
}
