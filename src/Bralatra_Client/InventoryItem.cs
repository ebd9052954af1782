/*
 * Serializable pairing of a name with the prefab that WeaponDelivery instantiates when the item is
 * selected.
 */
using UnityEngine;

[System.Serializable]
public class InventoryItem
{
	public string Name;
	public GameObject Prefab;
}
