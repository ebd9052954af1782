/*
 * Empty MonoBehaviour used as a marker: scriptremove only destroys objects that carry it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScriptedObject :MonoBehaviour
{
	public ScriptedObject()
	{
	}
}
