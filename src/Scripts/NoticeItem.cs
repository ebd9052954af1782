/*
 * Forwards this item's click and hover events to the shared NoticeManager, passing its stored
 * Instance number.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoticeItem : MonoBehaviour {

    public int Instance;

    public void WhenClicked(){
        NoticeManager.Instance.Execute(Instance);
    }

    public void ShowTooltip(){
        NoticeManager.Instance.ShowTooltip(Instance);
    }

    public void RemoveTooltip(){
        NoticeManager.Instance.HideTooltip(Instance);
    }
}
