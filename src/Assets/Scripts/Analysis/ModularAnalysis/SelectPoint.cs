using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// This class is the section of the UI that shows the fields associated with selecting a single point in the data
/// </summary>
public class UIItemSelect : MonoBehaviour
{
    /// <summary>
    /// Store what point in the data that has been selected
    /// </summary>
    public GameObject SelectedItem;

    // Use this for initialization
    void Start ()
    {

    }

    /// <summary>
    /// Takes in a GUI object and displays its properties in the select stats section of the GUI.
    /// If the object is already selected, unselects it.
    /// </summary>
    /// <param name="select">The object to select</param>
    public void SetSelection(GameObject select)
    {
        string SelectedItemName = "";
        string SelectedItemProp = "";
        Text ValueText = null;

        bool Unchanged = false;

        //if they selected the same item, unselect it
        if (select == SelectedItem)//We are setting the same item again so just clear the selection
        {
            Unchanged = true;
        }

        //if there is a current item to unselect
        if(SelectedItem!=null|Unchanged)
        {
            //unselect all the text items and restore color
            Text[] texts = SelectedItem.GetComponentsInChildren<Text>();
            foreach (Text T in texts)
            {
                if (Unchanged && T.gameObject.name == "PointName") { 
                    SelectedItemName = T.text;
                } else {
                    ValueText = T;                    
                }
                T.color = Color.white;
            }

            SelectedItem = null;
        }

        //Set selected item text values
        if (!Unchanged)
        {
            SelectedItem = select;

            //get all the text fields
            Text[] texts = SelectedItem.GetComponentsInChildren<Text>();
            foreach (Text T in texts)
            {
                if (T.gameObject.name == "PointName")
                {
                    SelectedItemName = T.text;
                } else {
                    ValueText = T;
                }
                T.color = Color.red;
            }            
        }

        if(CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting && SelectedItemName != "")
        {            
            SelectedItemProp =  VEMouseUI.GetSelectedUI().GetComponent<NewUIMode>().PropertiesToUpdate.Find(x=>x.Name == SelectedItemName && x.T == ValueText).G.name;
            Debug.Log("Sending a broadcast for point selection: " + SelectedItemName +","+ SelectedItemProp);
            CollabConnection.Instance.BroadcastToGroup("SELECTPOINT^" + SelectedItemName + "," + SelectedItemProp);
        }        
    }
}
