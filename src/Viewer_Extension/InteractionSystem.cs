/*
 * Records one use of a shared property: the GameObject involved, an optional user, and whether it
 * writes, reads or acts as a condition.
 */
using UnityEngine;

using System.Xml.Serialization;

public class SharedPropertyUse
{
	public enum UseType
	{
		writer,
		reader,
		condition
	};

	public GameObject Obj;
	public ISharedPropertyUser User;
	public UseType Use;
	public bool EvenWhenDisabled;

	public SharedPropertyUse(GameObject G,ISharedPropertyUser R,UseType T)
	{
		User = R;
		Use = T;
		Obj = G;
	}
	public SharedPropertyUse(GameObject R,UseType T)
	{
		Obj = R;
		Use = T;
	}
}
