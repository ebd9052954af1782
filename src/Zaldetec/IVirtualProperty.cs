using UnityEngine;

// A component on DataCore that adds computed ("virtual") properties to the details shown for an asset.
public interface IVirtualProperty
{
    VProp[] GetVProperty(GameObject G, int ID);
}
