/*
 * Every frame, copies the server connection and subscription status onto the connection button's
 * animator flags. The ARDIServer and DynamicServerSource components are looked up on the data core
 * once and then cached.
 */
using UnityEngine;

public class UpdateConnectionButtonProps : MonoBehaviour
{
	private ARDIServer AR;
	private DynamicServerSource Src;

	void OnEnable()
	{
		Check();
	}

	void Check()
	{
		if (AR == null)
		{
			AR = DataCore.GetCore().GetComponent<ARDIServer>();
		}

		if (Src == null)
		{
			Src = DataCore.GetCore().GetComponent<DynamicServerSource>();
		}

		if (AR.Connected)
		{
			AR.ButtonAnimator.SetBool("Connected", true);
		}
		else
		{
			AR.ButtonAnimator.SetBool("Connected", false);
		}

		// Waiting and Processing mark the button as subscribed, while Error and Disconnected do
		// not; each of these branches sets WantSubscription to true.
		if (Src.Stat == DynamicServerSource.Status.Waiting)
		{
			AR.ButtonAnimator.SetBool("WantSubscription", true);
			AR.ButtonAnimator.SetBool("Subscribed", true);
		}

		if (Src.Stat == DynamicServerSource.Status.Error)
		{
			AR.ButtonAnimator.SetBool("WantSubscription", true);
			AR.ButtonAnimator.SetBool("Subscribed", false);
		}

		if (Src.Stat == DynamicServerSource.Status.Processing)
		{
			AR.ButtonAnimator.SetBool("WantSubscription", true);
			AR.ButtonAnimator.SetBool("Subscribed", true);
		}

		if (Src.Stat == DynamicServerSource.Status.Disconnected)
		{
			AR.ButtonAnimator.SetBool("WantSubscription", true);
			AR.ButtonAnimator.SetBool("Subscribed", false);
		}

		// Checked last, so an inactive subscription forces Subscribed to false whatever the status
		// branches set.
		if (!Src.ActiveSubscription)
		{
			AR.ButtonAnimator.SetBool("WantSubscription", true);
			AR.ButtonAnimator.SetBool("Subscribed", false);
		}
	}

	void Update()
	{
		Check();
	}
}
