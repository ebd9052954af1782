/*
 * Looks up HUD objects by name in a list filled in the Inspector, through a static Instance set in
 * Start, so GetHUDItem works only after Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;
    [System.Serializable]
    public class HUDItem
    {
        public GameObject Item;
        public string Name = "";

    }
    public List <HUDManager.HUDItem> Items;
    void Start()
    {
        Instance = this;
    }
    public static GameObject GetHUDItem(string SearchName)
    {
        GameObject Return = null;
        // Returns the Item of the first entry whose Name matches exactly, or null when none does.
        HUDItem HI = Instance.Items.Find(x => x.Name == SearchName);
        if (HI != null)
        {
            Return = HI.Item;
        }
        return Return;
    }
}
