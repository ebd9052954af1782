/*
 * Tracks which asset the user has picked and fetches that asset's property names from the server.
 * SetActiveAsset climbs from a picked GameObject to the nearest Identity carrying an asset ID.
 * When that ID differs from the stored one, LoadDetails sends an "asset/info" request with NewInfo
 * as the callback. NewInfo parses the XML reply, rebuilds the collections and then asks
 * ListToUpdate to redraw, so ListToUpdate must be assigned before any reply comes in.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class AssetBindingDetails : MonoBehaviour
{
    public string AssetID;
    public List<string> Properties;
    public List<string> ChildAssets;

    public Dictionary<string, GameObject> AssetLinks = new Dictionary<string, GameObject>();
    public Dictionary<string, GameObject> AssetProperties = new Dictionary<string, GameObject>();

    public BehaviourTreeList ListToUpdate;
    private GameObject G;

    public void NewInfo(string s)
    {
        // A null reply leaves the previous asset's lists untouched.
        if (s == null) return;
        Properties = new List<string>();
        ChildAssets = new List<string>();
        AssetLinks = new Dictionary<string, GameObject>();
        AssetProperties = new Dictionary<string, GameObject>();

        XmlDocument xDoc = new XmlDocument();
        // With no resolver, external DTDs and entities in the reply are not fetched.
        xDoc.XmlResolver = null;
        xDoc.LoadXml(s);
        XmlNodeList XNLS = xDoc.GetElementsByTagName("property");
        string PropName = "";
        foreach (XmlNode Child in XNLS)
        {
            // Every property element must carry name, id and type attributes, since a missing one
            // yields a null attribute and throws here.
            PropName = Child.Attributes["name"].Value;
            string Value = Child.Attributes["id"].Value;
            string Type = Child.Attributes["type"].Value;

            Properties.Add(PropName);
        }

        ListToUpdate.updateButtons();
    }

    public void SetActiveAsset(GameObject G) {
        Identity NearestIDComponent = null;
        Identity TestComponent = G.GetComponent<Identity>();

        // The picked object only counts on its own if its ID is positive.
        if (TestComponent != null&&TestComponent.ARDIID > 0) NearestIDComponent = TestComponent;

        if (NearestIDComponent == null)
        {
            Transform T = G.transform;
            // An ancestor Identity with ARDIID <= 0 is kept but the climb goes on, so if no
            // positive ID exists higher up, the highest Identity found is used.
            while (T.parent != null)
            {
                T = T.parent;
                TestComponent = T.gameObject.GetComponent<Identity>();
                if (TestComponent != null)
                {
                    NearestIDComponent = TestComponent;
                    if (NearestIDComponent.ARDIID > 0) break; // Found an Asset ...
                }
            }
        }

        // No Identity anywhere in the chain clears all asset state.
        if (NearestIDComponent == null) {
            AssetID = "";
            Properties = new List<string>();
            ChildAssets = new List<string>();
            AssetLinks = new Dictionary<string, GameObject>();
            AssetProperties = new Dictionary<string, GameObject>();
            return;
        }
        // Picking another part of the same asset does not send a new request.
        if (NearestIDComponent.ARDIID.ToString() != AssetID) { 
            AssetID = NearestIDComponent.ARDIID.ToString();
            G = NearestIDComponent.gameObject;
            LoadDetails();
        }
    }

    public void LoadDetails()
    {
        DataCore.GetCore().GetComponent<ARDIServer>().CallAPI("asset/info?id="+AssetID, NewInfo);
    }
}
