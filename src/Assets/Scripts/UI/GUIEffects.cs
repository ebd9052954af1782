/*
 * Sets the GUI alpha to a started timer's Percentage, and returns false if there is no timer or it
 * has not started.
 */
using UnityEngine;
public class GUIEffects
{
	public static bool FadeIn(Timer T)
	{
		if(T==null) return false;
		if(!T.HasStarted) return false;
		GUI.color = new Color(1f,1f,1f,T.Percentage);
		return true;
	}
}
