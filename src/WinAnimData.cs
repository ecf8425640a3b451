/*
 * Serializable data for one step of a win animation, holding its kind, duration, text, upgrade,
 * value and delay, plus runtime fields for its computed times and state.
 */
using UnityEngine;

[System.Serializable]
public class WinAnimData {

	public enum WinAnimType{
		TEXT,
		TIME_DELAY,
		INITIAL_CHANGE,
		TEXT_PLUS_ICONS,
		GIFT_COINS,
		END_CHANGE,
		UNLOCK_KARMA
	}

	public WinAnimType myType;
	public float duration = 3f;

	public string displayText = string.Empty;
	public Upgrade myUpgradeData;
	public bool hasPerformedAction;
	public float numericValue;
	public float delayToAction = 0.25f;
	public float spawnRateMultiplier = 1.0f;

	[HideInInspector]
	public float calcedStartTime;
	[HideInInspector]
	public float calcedEndTime;
	[HideInInspector]
	public bool isActive;
}
