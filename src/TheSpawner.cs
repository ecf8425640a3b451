/*
 * Keeps two pools of physics objects, circles and tokens. Each spawn launches an object with a
 * random position, force and spin. Each fixed step ticks the objects, and dead or tapped ones go
 * back to a pool. Objects move between a live list and a pool list and are marked disabled instead
 * of destroyed. Spawning reuses the first pooled object, or instantiates the prototype when the
 * pool is empty, and then resets it from the prototype. Tapping a token adds one token through
 * GameManager and sends a floating icon from the tap point to a UI button.
 */
using UnityEngine;
using System.Collections.Generic;

public class TheSpawner : MonoBehaviour {
	//////////////////////////////////////////////////////////////
	// Circles
	public Transform poolParentCircles;
	public ObjCircle protoCircle;
	public float circleCameraZ;

	[HideInInspector]
	public List< ObjCircle > objCircles = new List< ObjCircle >();

	[HideInInspector]
	private List< ObjCircle > poolCircles = new List< ObjCircle >();

	public int poolInitialCircleCount = 30;
	public float circleDeathLine = -14.0f;
	public float circleMaxUpForce = 500.0f;
	public float circleMinUpForce = 200.0f;
	public float circleMaxSideForce = 300.0f;
	public float circleMinSideForce = 20.0f;
	public float circleMaxSpin = 100.0f;
	
	public float circleGravityScale = 1.5f;
	
	//////////////////////////////////////////////////////////////
	// Tokens
	public Transform poolParentTokens;
	public ObjTappable protoToken;
	
	[HideInInspector]
	public List< ObjTappable > objTokens = new List< ObjTappable >();
	
	[HideInInspector]
	private List< ObjTappable > poolTokens = new List< ObjTappable >();
	
	public int poolInitialCount = 4;
	public float tokenCameraZ = 5.0f;
	public float tokenDeathLine = -14.0f;
	public float tokenMaxUpForce = 350.0f;
	public float tokenMinUpForce = 250.0f;
	public float tokenMaxSideForce = 150.0f;
	public float tokenMinSideForce = 50.0f;
	public float tokenMaxSpin = 200.0f;
	
	public float tokenGravityScale = 0.6f;
	
	public AudioClip audioWhenTokenSpawns;
	public AudioClip audioWhenTokenTapped;
	
	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////
	
	// NOTE: Don't do most stuff at Start that is dependent on GameManager
	void Start () {
	}
	
	
	
	/// <summary>
	/// Nothing here reads Unity's own time, so objects only move and die when an outside caller
	/// passes deltaTime in. Circles are ticked before tokens.
	/// </summary>
	public void DoFixedUpdate( float deltaTime ) {
		
		TickExistingObjects( deltaTime );
		TickTokens( deltaTime );
		
	}
	
	//////////////////////////////////////////////////////////////
	// Circles
	public void TickExistingObjects( float deltaTime ) {
		
		// Dead circles are gathered first and removed after the loop, because removing from
		// objCircles inside its own foreach would throw.
		List< ObjCircle > circlesToRemove = new List< ObjCircle >();
		foreach ( ObjCircle objCircle  in objCircles ) {
			
			objCircle.DoUpdate( deltaTime );
			
			if ( objCircle.isDead ) {
				circlesToRemove.Add( objCircle );
			}
			
		}
		
		foreach ( ObjCircle objCircle  in circlesToRemove ) {
			objCircles.Remove( objCircle );
			
			// The object stays in the scene under its parent. Only its list membership and
			// isEnabled change, so AddNewCircle can reuse it later.
			poolCircles.Add( objCircle );
			
			objCircle.gameObject.name = objCircle.displayNameBase + " - off";
			objCircle.isEnabled = false;
		}
	}
	
	
	//////////////////////////////////////////////////////////////
	// Tokens
	public void TickTokens( float deltaTime ) {
		
		// Tokens follow the same gather-then-remove pattern as circles, for the same reason.
		List< ObjTappable > objToRemove = new List< ObjTappable >();
		foreach ( ObjTappable objToken  in objTokens ) {
			
			objToken.DoUpdate( deltaTime );
			
			if ( objToken.isDead ) {
				objToRemove.Add( objToken );
			}
			
		}
		
		foreach ( ObjTappable objToken  in objToRemove ) {
			objTokens.Remove( objToken );
			
			poolTokens.Add( objToken );
			
			objToken.gameObject.name = objToken.displayNameBase + " - off";
			objToken.isEnabled = false;
		}
	}
	
	public void HandleTapToken( Collider2D collider, Vector2 hitPoint ) {
		
		ObjTappable objTokenStruck = collider.GetComponent< ObjTappable >();
		// Only an enabled ObjTappable counts, so a second tap on a token that is already pooled
		// does nothing. The token is pooled here directly, without waiting for isDead.
		if ( objTokenStruck != null && objTokenStruck.isEnabled ) {
			
			objTokens.Remove( objTokenStruck );
			objTokenStruck.isEnabled = false;
			poolTokens.Add( objTokenStruck );


			GameManager.Inst().AddTokens( 1 );
			
			objTokenStruck.PlayTappedAnim();
			
			if ( audioWhenTokenTapped != null ) {
				GameManager.Inst().audioSourceDefault.PlayOneShot( audioWhenTokenTapped );
			}

			// Same as the bug tapped GUI pushing code in TheSpawner
			GameManager gm = GameManager.Inst();
			// The tap point is in gameCamera1's world space. It goes to screen space through that
			// camera and back to world space through uiCamera, so the icon starts where the tap
			// appeared on screen but in UI space.
			Vector3 wsPrizeStruck = new Vector3( hitPoint.x, hitPoint.y, 1.0f );

			Vector3 posTargetWorldSpace = gm.theUI.menuSpecialButton.transform.position;

			// Convert world to screen
			Vector3 posScreenSpace1 = gm.gameCamera1.WorldToScreenPoint( wsPrizeStruck );
			
			// Now bring screen space to world space for the midPoint with the uiCamera:
			// http://forum.unity3d.com/threads/display-ui-at-the-position-tapped-on-but-on-another-layer-so-that-it-doesnt-distort.197902/
			Vector3 wsStartPos = gm.uiCamera.ScreenToWorldPoint( posScreenSpace1 );
			
			// Need to pause token counter update while this plays
			gm.theUI.delayUpdateTokensCountdown = gm.floatyManager.floatyUpgradeAnimTime + 0.25f;

			// The token counter delay set just above lasts the floaty animation time plus 0.25
			// seconds, so the displayed count changes after the icon arrives.
			gm.floatyManager.ShowUpgradeText( string.Empty, wsStartPos, posTargetWorldSpace, 
													        gm.theUI.tokensSprite, FloatyUpgradeText.WhichType.FREEBIE_TOKEN );
				
		}
	}
	
	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////
	public void AddNewToken() {
		
		// Tokens spawn with x in [-1.3, 1.3] and y in [3.2, 4.0].
		ObjTappable objNew = AddNewToken( protoToken,
		                               Random.Range( -1.3f, 1.3f ), Random.Range( 3.2f, 4.0f ) );
		
		// One random factor sets both the side push and the spin direction, and the spin always
		// opposes the push. For example, a factor of 0.5 with tokenMaxSideForce 150 gives a side
		// force of 75 and a negative angular velocity. Spin falls between 20% and 100% of
		// tokenMaxSpin, so 40 to 200 with the default of 200.
		float sortaSideForceFactor = Random.Range( -1.0f, 1.0f );
		
		float spin = Random.Range( tokenMaxSpin * 0.2f, tokenMaxSpin );
		float upForce = Random.Range( tokenMinUpForce, tokenMaxUpForce );
		
		objNew.rigidbody2D.AddForce( new Vector2( sortaSideForceFactor * tokenMaxSideForce, 
		                                      upForce ) );
		
		// Have to do AddForce first or it resets the angularVelocity
		objNew.rigidbody2D.angularVelocity = Mathf.Sign( -1.0f * sortaSideForceFactor ) * spin;
		
		// Gravity is set on every spawn because a pooled object keeps its old rigidbody.
		objNew.rigidbody2D.gravityScale = tokenGravityScale;
		
		if ( audioWhenTokenSpawns != null ) {
			GameManager.Inst().audioSourceDefault.PlayOneShot( audioWhenTokenSpawns );
		}
		
	}
	
	ObjTappable AddNewToken( ObjTappable prototype, float x, float y ) {
		
		Vector3 loc = new Vector3( x, y, prototype.transform.position.z );
		
		ObjTappable objNew;
		// When the pool is empty, the new copy's name suffix is the live count plus the pooled
		// count. With 3 live tokens it becomes " 3".
		if ( poolTokens.Count > 0 ) {
			objNew = poolTokens[ 0 ];
			poolTokens.Remove( objNew );
			objNew.transform.position = loc;
		}
		else {
			objNew = GameObject.Instantiate( prototype, loc, Quaternion.identity ) as ObjTappable;
			
			objNew.displayNameBase += " " + ( objTokens.Count + poolTokens.Count );
			
			objNew.transform.parent = poolParentTokens;
			objNew.SetupPrefab();
		}
		
		// Both the reused and the new object are reset from the prototype before deathLine and the
		// name are set.
		objNew.CloneAndReset( prototype );
		
		objNew.deathLine = tokenDeathLine;
		
		objNew.gameObject.name = objNew.displayNameBase + " - ON";
		
		objTokens.Add( objNew );
		
		return objNew;
	}
	
	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////
	public void AddNewCircle() {
		
		// Circles spawn with x in [-1, 1] and y in [1.7, 2.3], with force and spin chosen the same
		// way as for tokens.
		ObjCircle objNew = AddNewCircle( protoCircle,
		                               Random.Range( -1.0f, 1.0f ), Random.Range( 1.7f, 2.3f ), 1.0f );
		
		float sortaSideForceFactor = Random.Range( -1.0f, 1.0f );
		
		float spin = Random.Range( circleMaxSpin * 0.2f, circleMaxSpin );
		float upForce = Random.Range( circleMinUpForce, circleMaxUpForce );
		
		objNew.rigidbody2D.AddForce( new Vector2( sortaSideForceFactor * circleMaxSideForce, 
		                                      upForce ) );
		
		// Have to do AddForce first or it resets the angularVelocity
		objNew.rigidbody2D.angularVelocity = Mathf.Sign( -1.0f * sortaSideForceFactor ) * spin;
		
		objNew.rigidbody2D.gravityScale = circleGravityScale;
		
	}

	/// <summary>
	/// Public, so callers can place a circle at a chosen point. The pooling and naming follow the
	/// token version.
	/// </summary>
	public ObjCircle AddNewCircle( ObjCircle prototype, float x, float y, float size ) {
		
		Vector3 loc = new Vector3( x, y, prototype.transform.position.z );
		
		ObjCircle objNew;
		if ( poolCircles.Count > 0 ) {
			objNew = poolCircles[ 0 ];
			poolCircles.Remove( objNew );
			objNew.transform.position = loc;
		}
		else {
			objNew = GameObject.Instantiate( prototype, loc, Quaternion.identity ) as ObjCircle;
			
			objNew.displayNameBase += " " + ( objCircles.Count + poolCircles.Count );
			
			objNew.transform.parent = poolParentCircles;
			objNew.SetupPrefab();
		}
		
		objNew.CloneAndReset( prototype );
		
		objNew.deathLine = circleDeathLine;
		
		objNew.gameObject.name = objNew.displayNameBase + " - ON";
		
		objCircles.Add( objNew );
		
		return objNew;
	}
	
	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////
	public void LoadPrefsAndConfigure() {
		
	}
	
	public void SavePlayerPrefs() {
		
	}
		
	
}
