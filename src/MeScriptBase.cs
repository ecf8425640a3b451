using UnityEngine;

/// <summary>
/// Base of the scripts that are switched on and off as a unit, with a time offset into their run.
/// </summary>
public class MeScriptBase : MonoBehaviour
{
	public bool isActive = false;

	public virtual void SetActive( bool newValue, float timeOffset )
	{
		isActive = newValue;
	}
}
