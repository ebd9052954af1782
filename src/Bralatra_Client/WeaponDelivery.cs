/*
 * Cycles an inventory of prefabs through one attachment point. The G key advances through the
 * items. Each switch destroys the held instance, instantiates the new item's prefab under
 * ConnectionPoint with its local transform reset, and starts a reload if the prefab carries
 * GunFire.
 */
using UnityEngine;

public class WeaponDelivery : MonoBehaviour
{
	public InventoryItem[] Items;
	public Transform ConnectionPoint;
	public GameObject Current;
	/// <summary>
	/// Index into Items; -1 means nothing is held.
	/// </summary>
	int ItemID=-1;
	// Use this for initialization
	void Start () 
	{
		
	}
	
	public int SelectedItem=-1;

	/// <summary>
	/// With 3 items the sequence is -1, 0, 1, 2, -1. An empty Items array stays at -1.
	/// </summary>
	public void NextItem()
	{
		// Find Next Item
		ItemID++;
		if (ItemID>=Items.Length)
		{
			ItemID=-1;
		}
		if (ItemID<0)
		{
			ItemID=-1;
		}
		if (Current!=null)
		{
			Destroy(Current);
		}
		Current=null;

		if (ItemID!=-1)
		{
			Current=(GameObject)GameObject.Instantiate(Items[ItemID].Prefab);
			Current.transform.parent=this.ConnectionPoint;
			Current.transform.parent=this.ConnectionPoint;
			Current.transform.localPosition=Vector3.zero;
			Current.transform.localScale=new Vector3(1,1,1);
			Current.transform.localRotation=Quaternion.identity;
			GunFire GF=Current.GetComponent<GunFire>();
			if (GF!=null)
			{
				// Called before the new gun's Start, and leaves it reloading until its animation
				// completes.
				GF.Reload();
			}
		}
	}

	/// <summary>
	/// From -1 it wraps to the last item via the clamp below; from 0 it goes to -1. An empty array
	/// resolves to -1.
	/// </summary>
	public void PrevItem()
	{
		if (ItemID==-1)
		{
			ItemID=Items.Length;
		}
		else
		{
			ItemID--;
		}
		if (ItemID>=Items.Length)
		{
			ItemID=Items.Length-1;
		}
		if (ItemID<0)
		{
			ItemID=-1;
		}
		if (Current!=null)
		{
			Destroy(Current);
		}
		Current=null;
		if (ItemID!=-1)
		{
			Current=(GameObject)GameObject.Instantiate(Items[ItemID].Prefab);
			Current.transform.parent=this.ConnectionPoint;
			Current.transform.localPosition=Vector3.zero;
			Current.transform.localScale=new Vector3(1,1,1);
			Current.transform.localRotation=Quaternion.identity;
			GunFire GF=Current.GetComponent<GunFire>();
			if (GF!=null)
			{
				GF.Reload();
			}
		}
	}

	public void Equip(string S)
	{

	}

	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyDown(KeyCode.G))
		{
			NextItem();
		}
	}

	/// <summary>
	/// Sets the active flag on G and, recursively, on every descendant.
	/// </summary>
	void Activate(GameObject G,bool Mode)
	{
		G.active=Mode;
		for (int i=0;i<G.transform.childCount;i++)
		{
			Activate(G.transform.GetChild(i).gameObject,Mode);
		}
	}
}
