/*
 * Adds a StreamingAudio component to this object, configured from the string fields, and records
 * it in Internals. It then returns the contents of Internals wrapped in a Created result.
 */
using UnityEngine;

public class DynamicAudioStream : DynamicBehaviour
{
	public string Server;
	public string Port="1000";
	public string Distance="50";

	public override DynamicBehaviour.Created Apply()
	{
		// A null Server only raises a critical alarm. Execution continues, so the component is
		// still added and configured.
		if (Server==null)
		{
			AlarmManager.AddError("Error: No Server designated for audio stream on Asset: "+gameObject.name,Color.red,false,AlarmDetail.AlarmPriority.ErrorCritical);
		}
		StreamingAudio Audio=gameObject.AddComponent<StreamingAudio>();
		Audio.server=Server;
		Audio.port=ParseInt(Port,1022);
		Audio.DistanceThreshold=ParseFloat(Distance,"",null,"");
		Internals.Add(Audio);
		return new DynamicBehaviour.Created(Internals.ToArray(),null);
	}
}
