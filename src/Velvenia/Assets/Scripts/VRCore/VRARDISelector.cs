using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// VR selection of the ARDI UI: remembers whether a hand carries the laser and which canvas raycaster the laser talks to
/// (only one canvas has focus at a time).
/// </summary>
public class VRARDISelector : MonoBehaviour
{
	public static VRARDISelector Instance;

	public bool LaserHandSet = false;
	public GraphicRaycaster Caster;

	void Awake()
	{
		Instance = this;
	}

	public static void SetLaserHand(GameObject Hand)
	{
		if (Instance == null) return;
		Instance.LaserHandSet = Hand != null;
	}

	public static void SetRayCaster(GraphicRaycaster GR)
	{
		if (Instance == null) return;
		if (Instance.Caster != null && Instance.Caster != GR)
		{
			Instance.Caster.enabled = false;
		}
		Instance.Caster = GR;
		GR.enabled = true;
	}
}
