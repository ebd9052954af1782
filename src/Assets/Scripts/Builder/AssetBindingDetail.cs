using System.Collections.Generic;
using UnityEngine;

// Kept on an asset bound into the environment from another asset (<binding fromname toname>):
// the identity it takes and which of its properties are bound to which ARDI property.
public class AssetBindingDetail : MonoBehaviour
{
    public class PropertyBinding
    {
        public string FromName;
        public string ToName;
        public int ARDIPropID;
    }

    public string NewIdentity;
    public List<PropertyBinding> PropBindings = new List<PropertyBinding>();
}
