/*
 * A tappable that a pool switches on and off instead of creating and destroying it. SetupPrefab
 * must run before the collider can follow the enabled state. SetIsEnabled then toggles the
 * renderer, collider and Rigidbody2D together and restarts timeAlive. Owners call DoUpdate each
 * frame to age it, and the spawn and tapped tweens, found by name in Start, play on request.
 */
using UnityEngine;

// just do tapping stuff.
// swap it in a pool / move it to a new location / etc

public class ObjTappable : MonoBehaviour 
{
	bool m_isEnabled = false;

	#region simple vars

	[HideInInspector]
	public bool isDead = false;

	[HideInInspector]
	public bool isDying = false;

	public string displayNameBase = "ObjTappable";
	public float deathLine = -14.0f;
	public float gravityScaleWhenActive = 1.0f;

	Collider2D myCollider;
	public bool useDeathLine = false;

    [HideInInspector]
    public float timeAlive;

	#endregion

	#region complex vars
	#endregion

	#region private vars

	[HideInInspector]
	public iTweenEvent tweenSpawned;

	[HideInInspector]
	public iTweenEvent tweenSpawned2;

	[HideInInspector]
	public iTweenEvent tweenTapped;

	public string startTweenName = "Start Tween";
    public string tappedTweenName = "Tapped Tween";
    public string startTweenName2 = "Start Tween 2";


	#endregion

	//--------------------------------------------------------------
	public bool isEnabled
	{
		set { SetIsEnabled(value); }
		get { return m_isEnabled; }
	}

	//--------------------------------------------------------------
	// Use this for initialization
	void Start () 
	{
		var tweens = GetComponents<iTweenEvent>();
		for ( int i=0; i<tweens.Length; ++i )
		{
            if (tweens[i].tweenName == startTweenName)
            {
                tweenSpawned = tweens[i];
            }
            else if (tweens[i].tweenName == tappedTweenName)
            {
                tweenTapped = tweens[i];
            }
            else if (tweens[i].tweenName == startTweenName2)
            {
                tweenSpawned2 = tweens[i];
            }
		}
	}

	//--------------------------------------------------------------
	public void SetupPrefab()
	{
		myCollider = GetComponent<CircleCollider2D>();
		// The collider starts off, so a pooled copy cannot be tapped until it is enabled.
		myCollider.enabled = false;
	}

	//--------------------------------------------------------------
	public void CloneAndReset( ObjTappable fromObj )
	{
		// Scale is reset to one, not copied from the argument, which undoes any shrink from a
		// previous life.
		transform.localScale = Vector3.one;
		isDead = false;
		isDying = false;
		SetIsEnabled( true );
	}

	//--------------------------------------------------------------
	public void SetIsEnabled( bool value )
	{
		m_isEnabled = value;
		renderer.enabled = value;
		// Until SetupPrefab has cached the collider, only the renderer and physics follow the
		// enabled state.
		if ( myCollider != null )
		{
			myCollider.enabled = value;
		}
		transform.rotation = Quaternion.identity;

		if (value)
		{
			rigidbody2D.WakeUp();
			rigidbody2D.gravityScale = gravityScaleWhenActive;
			// Restarting the clock here lets a reused pooled object live its full lifetime again.
			timeAlive = 0.0f;
		}
		else
		{
			rigidbody2D.Sleep();
			rigidbody2D.velocity = Vector2.zero;
			rigidbody2D.angularVelocity = 0.0f;
			rigidbody2D.gravityScale = 0.0f;
		}

        if ( value )
        {
            gameObject.name = displayNameBase + " - ON";
        }
        else
        {
            gameObject.name = displayNameBase + " - off";
        }
	}  

	//--------------------------------------------------------------
	public void DoUpdate( float deltaTime )
	{
		// Disabled or dead tappables do not age, so a pooled one keeps its last timeAlive until it
		// is re-enabled.
		if (isDead || !m_isEnabled )
			return;

		if ( isDying )
		{
			isDead = true;
		}
		else
		{
			timeAlive += deltaTime;

			// Falling below deathLine counts only when useDeathLine is set. Otherwise, lifetime is
			// judged by the owner through timeAlive.
			if ( useDeathLine )
			{
				if ( transform.position.y < deathLine )
				{
	                isDead = true;
				}
			}
		}
	}

	//--------------------------------------------------------------
	public void PlaySpawnAnim()
	{
		if (tweenSpawned != null)
		{
			transform.localScale = Vector3.zero;
			tweenSpawned.Play();
		}
		if (tweenSpawned2 != null)
		{
			tweenSpawned2.Play();
		}
	}

	//--------------------------------------------------------------
	public void PlayTappedAnim()
	{
		if (tweenTapped != null)
		{
			tweenTapped.Play();
		}
	}

}
