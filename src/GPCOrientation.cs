/*
 * Watches its RectTransform for size changes, which Unity signals when the screen rotates, and
 * calls the listener given to Init.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(RectTransform))]
internal class GPCOrientation : MonoBehaviour
{
	private UnityAction onOrientationChange;

	private ScreenOrientation orientation;

	public void Init(UnityAction changeListener)
	{
		orientation = Screen.orientation;
		onOrientationChange = changeListener;
	}

	private void OnRectTransformDimensionsChange()
	{
		ScreenOrientation orientation = Screen.orientation;
		// Only Unknown is ignored. Any other value fires the listener, even when it equals the
		// stored orientation.
		if (orientation != ScreenOrientation.Unknown)
		{
			GPCLogs.Log("GPCOrientation : Orientation changed from " + this.orientation + " to " + orientation, GPCLogs.LogLevel.SOME_EVENTS);
			this.orientation = orientation;
			if (onOrientationChange != null)
			{
				onOrientationChange();
			}
		}
	}
}
