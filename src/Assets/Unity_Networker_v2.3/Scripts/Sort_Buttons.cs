/*
 * Backs the buttons of one camera entry in RoamingCameras: moving it up or down, removing it, or
 * attaching its camera to a nearby object under "Dynamic Object Base". Index is refreshed from the
 * list with UpdateIndex before use, since other moves and removals shift positions. Binding is
 * done in steps: BindToObject ranks top-level objects by distance through UpdateNearest and opens
 * a popup, and the popup's choice returns to SelectObject, which reparents the camera and
 * broadcasts when a CollabConnection is broadcasting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SortButtons : MonoBehaviour {

    public class ObjDistance
    {
        public GameObject Object;
        public float Distance;
    }

    public RoamingCameras Roaming;
    public int Index=0;
    public GameObject DynamicBase;
    public List<string> NearbyObjects;
    /// <summary>
    /// Maximum number of nearby names offered in the popup.
    /// </summary>
    public int NumThreshold=10;
    public PopupListMenu PopupList;
    public GameObject UpButton;
    public GameObject DownButton;
    public GameObject BindButton;
    /// <summary>
    /// The object reparented by SelectObject; AddCamera sets it to the sub camera.
    /// </summary>
    public GameObject Camera;
    public Text FollowText;
    public GameObject FollowPanel;

    public void Start()
    {
        NearbyObjects = new List<string>();
    }

    /// <summary>
    /// The broadcast carries the index from before the swap, e.g. "SORTCAMERA^UP,2".
    /// </summary>
    public void SortUp()
    {
        UpdateIndex();
        if(CollabConnection.Instance!=null&&CollabConnection.Instance.IsBroadcasting)
        {
            CollabConnection.Instance.BroadcastToGroup("SORTCAMERA^UP," + Index);
        }
        UpdateIndex();
        Roaming.SortCameraUp(Index);
    }

    public void SortDown()
    {
        UpdateIndex();
        if (CollabConnection.Instance != null && CollabConnection.Instance.IsBroadcasting)
        {
            CollabConnection.Instance.BroadcastToGroup("SORTCAMERA^DOWN," + Index);
        }
        UpdateIndex();
        Roaming.SortCameraDown(Index);
    }

    public void RemoveThis()
    {
        UpdateIndex();
        Roaming.RemoveCamera(Index);
    }

    /// <summary>
    /// Finds the entry whose sort canvas holds this component. If none matches, Index keeps its old
    /// value.
    /// </summary>
    public void UpdateIndex()
    {
        foreach(RoamingCameras.SubCamera cam in Roaming.cameras)
        {
            if(cam.SortCanvas.GetComponent<SortButtons>()==this)
            {
                Index = Roaming.cameras.IndexOf(cam);
                break;
            }
        }
    }

	// Update is called once per frame
	public void Update () {
        // Retries the lookup each frame until the base object exists.
        if (DynamicBase == null)
        {
            DynamicBase = GameObject.Find("Dynamic Object Base");
        }
    }

    /// <summary>
    /// Walks every descendant of the base up to its ancestor that is a direct child of the base.
    /// Each such ancestor keeps the distance of its nearest descendant, itself included, from this
    /// object. For example, parts at distances 4 and 2 under one ancestor give 2.
    /// </summary>
    public void UpdateNearest()
    {
        List<ObjDistance> objects = new List<ObjDistance>();
        if (DynamicBase == null)
            return;
        foreach(Transform child in DynamicBase.transform.GetComponentsInChildren<Transform>())
        {
            if (child != DynamicBase.transform)
            {
                ObjDistance objDis = new ObjDistance();
                Transform check=child;
                while (check.parent != DynamicBase.transform)
                    check = check.parent;
                ObjDistance objToDestroy = objects.Find(x => x.Object == check.gameObject);
                if (objToDestroy == null)
                {
                    objDis.Object = check.gameObject;
                    objDis.Distance = Vector3.Distance(transform.position, child.position);
                    objects.Add(objDis);
                }
                else
                {
                    if (Vector3.Distance(transform.position, child.position) < objToDestroy.Distance)
                    {
                        objToDestroy.Distance = Vector3.Distance(transform.position, child.position);
                    }
                }
            }
        }
        // Exchange sort into ascending distance.
        for(int i = 0;i<objects.Count;i++)
        {
            for (int j = (i + 1); j < objects.Count; j++)
            {
                if(objects[i].Distance>objects[j].Distance)
                {
                    ObjDistance objTemp = objects[i];
                    objects[i] = objects[j];
                    objects[j] = objTemp;
                }
            }
        }
        if (DynamicBase != null)
        {
            NearbyObjects.Clear();
            for (int i = 0; i < NumThreshold && i < objects.Count; i++)
            {
                NearbyObjects.Add(objects[i].Object.name);
            }
        }
    }

    public void BindToObject()
    {
        UpdateNearest();
        if (NearbyObjects.Count > 0)
        {
            // Items now refers to the same list as NearbyObjects, so "Nothing" is added to both;
            // the next UpdateNearest clears it.
            PopupList.Items = NearbyObjects;
            PopupList.Items.Add("Nothing");
            PopupList.PopupAt(-(Screen.width / 2), Screen.height / 2, PopupListMenu.AppearOnSide.right, PopupList.gameObject, "Select Object", '\n', null);
            PopupList.ClickHandler = new PopupListMenu.HandleClick(SelectObject);
        }
        else Debug.Log("No Nearby Objects Found");
    }

    public void SelectObject(int i,string code)
    {
        if(DynamicBase==null)
        {
            DynamicBase = GameObject.Find("Dynamic Object Base");
        }
        // "Cancel" leaves the camera's parent unchanged.
        if(code=="Cancel")
        {
            return;
        }
        if (DynamicBase != null)
        {
            Debug.Log("Parenting subcamera to " + code);
            if (code == "Nothing")
            {
                // Detaching keeps the world pose and is not broadcast.
                Camera.transform.SetParent(null, true);
                FollowText.text = "";
                if(FollowPanel!=null)
                    FollowPanel.SetActive(false);
            }
            else
            {
                if (FollowPanel != null)
                    FollowPanel.SetActive(true);
                FollowText.text = "Following: " + code;
                // Transform.Find matches a child name or path below the base; with no match the
                // parent becomes null. worldPositionStays keeps the pose, and scale is then reset
                // to one.
                Transform newParent = DynamicBase.transform.Find(code);
                Camera.transform.SetParent(newParent, true);
                Camera.transform.localScale = Vector3.one;
                if(CollabConnection.Instance!=null&&CollabConnection.Instance.IsBroadcasting)
                {
                    // The entry is found by its canvas reference, giving -1 if it is not listed.
                    // Message form: "ATTACHSUBCAM^index,name".
                    int camIndex = Roaming.cameras.FindIndex(x => x.SortCanvas == this.gameObject);
                    string objectPath = "ATTACHSUBCAM^" + (camIndex) + "," + code;
                    CollabConnection.Instance.BroadcastToGroup(objectPath);    
                }
            }
        }else
        Debug.Log("Dynamic Base is set to null");
    }

}
