using UnityEngine;

/// <summary>
/// This component has no behavior yet.
/// </summary>
public class WinBehavior : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
