/*
 * Supplies virtual hooks that minigame subclasses override. StartGame zeroes pointsEarned, and
 * StartGame and EndGame play optional sounds through GameManager's default audio source.
 * CreateNewTappable is a shared pooling helper that moves a tappable from an idle list into a live
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinigameBase : MonoBehaviour 
{
    public double pointsEarned;
    public AudioClip audioWhenMiniGameStarts;
    public AudioClip audioWhenMiniGameEnds;

    public float maxDuration = 10.0f;

    //--------------------------------------------------------------
    virtual public void LoadPrefsAndConfigure()
    {
    }

    //--------------------------------------------------------------
    virtual public void SavePlayerPrefs()
    {
    }

    //--------------------------------------------------------------
    virtual public void StartGame()
    {
        pointsEarned = 0;
        if (audioWhenMiniGameStarts != null)
        {
            GameManager.Inst().audioSourceDefault.PlayOneShot(audioWhenMiniGameStarts);
        }

    }

    //--------------------------------------------------------------
    virtual public void EndGame()
    {
        if (audioWhenMiniGameEnds != null)
        {
            GameManager.Inst().audioSourceDefault.PlayOneShot(audioWhenMiniGameEnds);
        }
    }

    //--------------------------------------------------------------
    virtual public void UpdateGame( float deltaTime )
    {
    }

    //--------------------------------------------------------------
    virtual public void HandleTap( Collider2D collider, Vector2 hitPoint )
    {
    }

	//--------------------------------------------------------------
	public ObjTappable CreateNewTappable( 	ObjTappable prototype, 
											float x, 
											float y,
											float size,
											List<ObjTappable> poolTappables,
											List<ObjTappable> objTappables,
											Transform poolParent
										)
	{
		// Z comes from the prototype, so every spawned tappable sits at the prototype's depth
		// whatever x and y are requested.
		Vector3 pos = new Vector3( x, y, prototype.transform.position.z );
		ObjTappable newTappable;
		if ( poolTappables.Count > 0 )
		{
			// The front of the pool is reused first. A new clone is made only when the pool is
			// empty, and it is parented under poolParent and set up like the preloaded ones.
			newTappable = poolTappables[0];
			poolTappables.Remove( newTappable );
			newTappable.transform.position = pos;
		}
		else
		{
			newTappable = Instantiate(prototype, pos, Quaternion.identity) as ObjTappable;
			newTappable.displayNameBase += " " + (objTappables.Count + poolTappables.Count);
			newTappable.transform.parent = poolParent;
			newTappable.SetupPrefab();
		}
		// Reset runs on both paths. It restores unit scale, clears the dead flags and enables the
		// renderer, collider and physics before the object joins the live list.
		newTappable.CloneAndReset(prototype);	
		newTappable.gameObject.name = newTappable.displayNameBase + " - ON";
		newTappable.isEnabled = true;
		objTappables.Add( newTappable );
		return newTappable;
	}
}
