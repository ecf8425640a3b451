// Stand-in for the iTween plugin's iTweenEvent component: plain replacement so the game's scripts
// run without it. A named tween is started and stopped; here it only records whether it runs.
using UnityEngine;

public class iTweenEvent : MonoBehaviour
{
	public string tweenName = string.Empty;

	private bool isRunning = false;

	public void Play()
	{
		isRunning = true;
	}

	public void Stop()
	{
		isRunning = false;
	}
}
