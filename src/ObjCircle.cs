/*
 * Represents a physics circle that is switched on and off in place. SetIsEnabled toggles its
 * renderer and Rigidbody2D together. DoUpdate marks it dead once it is dying or has fallen below
 * deathLine, and CloneAndReset copies another circle's scale and re-enables it.
 */
using UnityEngine;

public class ObjCircle : MonoBehaviour 
{
	bool m_isEnabled = false;

	#region simple vars

	[HideInInspector]
	public bool isDead = false;

	[HideInInspector]
	public bool isDying = false;

	public string displayNameBase = "ObjCircle";
    public float deathLine;
    #endregion

	#region complex vars
	
	#endregion

	#region private vars
    private Vector2 amtToMove;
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
	}

	//--------------------------------------------------------------
	public void SetupPrefab()
	{
		
	}

	//--------------------------------------------------------------
	public void CloneAndReset( ObjCircle fromObj )
	{
        transform.localScale = fromObj.transform.localScale;
		isDead = false;
		isDying = false;
		SetIsEnabled( true );
	}

    //--------------------------------------------------------------
    public void SetIsEnabled(bool value)
    {
        m_isEnabled = value;
        renderer.enabled = value;
        transform.rotation = Quaternion.identity;

        if (value)
        {
            // Enabled circles fall under full gravity. Disabling puts the body to sleep and zeroes
            // its motion and gravity, so a parked circle stays where it is.
            rigidbody2D.WakeUp();
            rigidbody2D.gravityScale = 1.0f;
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
		if (isDead)
			return;

		// isDying becomes isDead on the next update, and once dead, later updates return at once.
		if ( isDying )
		{
			isDead = true;
		}
		else if ( transform.position.y < deathLine )
		{
            isDead = true;
		}
	}
	
}
