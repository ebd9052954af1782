/*
 * Spawns a submenu from a prefab under an info object and shows it.
 */
using UnityEngine;

public class OpenSubMenu : MonoBehaviour
{
    public GameObject SubMenuPrefab;
    public GameObject InfoParent;
    public void OpenMenu()
    {

        Debug.Log("Attempting To Open Sub Menu!");
        GameObject SubMenu = Instantiate(SubMenuPrefab);

        // SetParent keeps the copy's world pose by default, which is why the local transform is
        // reset below.
        SubMenu.transform.SetParent(InfoParent.transform);

        // get rid of copy offset
        SubMenu.transform.localPosition = Vector3.zero;
        SubMenu.transform.localRotation = Quaternion.identity;
        SubMenu.transform.localScale = new Vector3(1f, 1f, 1f);

        SubMenu.SetActive(true);
    }
}
