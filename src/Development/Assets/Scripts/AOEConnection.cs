/*
 * Links to one AreaOfEffect target with a forwards or backwards direction.
 */
using UnityEngine;

public class AOEConnection : MonoBehaviour
{

	public AreaOfEffect Target;
	public ConnectionDir Dir;
	
	public enum ConnectionDir
	{
		forwards, backwards
	}

}
