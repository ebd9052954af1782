/*
 * Inspector-editable array of records, each holding a name, two floats and an integer status.
 */
using UnityEngine;
using System;

[Serializable]
public class VirtualAsset
{
    public string Name;

    public float Lat;
    public float Long;
    public int Status;
}

public class AssetList : MonoBehaviour {
    public VirtualAsset[] Assets;
}
