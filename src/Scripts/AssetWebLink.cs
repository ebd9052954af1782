/*
 * Component storing a link's display name and URL string.
 */
using UnityEngine;

public class AssetWebLink : MonoBehaviour {
    public string LinkName;
    public string URL;
}
