/*
 * Routes taps on the promo panel to one of two callbacks, one for a tap on the ad and one for a
 * tap elsewhere, then destroys the panel's GameObject.
 */
using UnityEngine;

internal class GPCPanelClicks : MonoBehaviour
{
	public delegate void AdClickBehaviour();

	public delegate void VoidClickBehaviour();

	private GPCPanelClicks.AdClickBehaviour adClickBehaviour;

	private GPCPanelClicks.VoidClickBehaviour voidClickBehaviour;

	public void SetOnAdClickListener(GPCPanelClicks.AdClickBehaviour listener)
	{
		this.adClickBehaviour = listener;
	}

	public void SetOnVoidClickListener(GPCPanelClicks.VoidClickBehaviour listener)
	{
		this.voidClickBehaviour = listener;
	}

	public void OnAdClick()
	{
		if (this.adClickBehaviour != null)
		{
			this.adClickBehaviour();
		}
		// Destroy runs after the callback even when no listener was set, so the panel closes
		// either way.
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void OnVoidClick()
	{
		if (this.voidClickBehaviour != null)
		{
			this.voidClickBehaviour();
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
