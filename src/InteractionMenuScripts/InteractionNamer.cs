/*
 * Holds a single name string on a GameObject and has no behaviour of its own.
 */
using UnityEngine;
using System;

public class InteractionNamer : MonoBehaviour
{
	public String Name;
}
