/*
 * Holds a debug-render switch. Both methods return early when it is off and otherwise do nothing.
 */
using UnityEngine;

public class RenderDebugVals : MonoBehaviour 
{
	public bool isDebugRenderEnabled = true;

	//--------------------------------------------------------------
    public void DoUpdate()
    {
		if ( !isDebugRenderEnabled )
			return;
	}

    //--------------------------------------------------------------
    public void ResetDebugVals()
    {
		if ( !isDebugRenderEnabled )
			return;

	}
}
