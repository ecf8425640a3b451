/*
 * Runs a popup-tapping minigame on top of MinigameBase. LoadPrefsAndConfigure fills a pool of
 * disabled clones of the prototype. While the game runs, UpdateGame counts down a randomized spawn
 * timer, pulls popups from the pool through CreateNewTappable and gives them the icon of a
 * randomly chosen active upgrade. It also ages each live popup, shrinking it after a pre-shrink
 * phase and returning it to the pool when its life ends. HandleTap scores enabled popups that are
 * hit and pools them at once, and EndGame moves all live ones back.
 */
using UnityEngine;
using System.Collections.Generic;

public class MiniPopups : MinigameBase 
{
	#region simple vars
	public Transform poolParentTappables;
	public ObjTappable protoTappable;
    public double tappablePointValue = 1.0;
    public double tappableTapScoreMult = 50.0;
    public double tappableAutoScoreMult = 50.0;
    public AudioClip audioWhenPopupSpawns;
    public AudioClip audioWhenTapped;
	public Upgrade curSpriteUpgradeSource;
	#endregion

	#region complex vars
	
	[HideInInspector]
	public List<ObjTappable> objTappables = new List<ObjTappable>();
	
	[HideInInspector]
	private List<ObjTappable> poolTappables = new List<ObjTappable>();
	
	#endregion
	
	#region private vars
	public int poolInitialCount = 15;
    public float lengthofPopupLife = 1.0f;
    public float lengthOfPreShrinkPhase = 0.2f;
    public float baseScaleOfPrototype = 1.3f;

	public float testTimeBetweenSpawns = 0.5f;
	
	[HideInInspector]
	private float testTimeUntilNextSpawn = 1.0f;
    #endregion

	//--------------------------------------------------------------
	override public void LoadPrefsAndConfigure()
	{
		// The prototype is set up before cloning so that every pooled copy starts with its
		// collider turned off; a copy does not inherit the found collider, so each finds its own.
		protoTappable.SetupPrefab();
		for( int i=0; i<poolInitialCount; ++i )
		{
			ObjTappable newObj = Instantiate(protoTappable, Vector3.zero, Quaternion.identity) as ObjTappable;
			// The suffix counts the popups already in both lists, so the preloaded copies are
			// numbered 0, 1, 2 and so on after the base name.
			newObj.displayNameBase += " " + (objTappables.Count + poolTappables.Count);
			newObj.isEnabled = false;
			newObj.transform.parent = poolParentTappables;
			newObj.SetupPrefab();
			poolTappables.Add( newObj );
		}
		base.LoadPrefsAndConfigure();
	}

	//--------------------------------------------------------------
	override public void SavePlayerPrefs()
	{
		base.SavePlayerPrefs();
	}

	//--------------------------------------------------------------
	override public void StartGame()
	{
		base.StartGame();
		// A random active upgrade supplies this round's popup sprite, and any index from 0 to
		// Count-1 can be picked. With no active upgrades, the previous source is kept.
		List<Upgrade> usedUpgrades = GameManager.Inst().theUI.upgradeDataWentWells.upgradesActive;
		if ( usedUpgrades.Count > 0 )
		{
			int randomSpriteIndex = Random.Range( 0, usedUpgrades.Count );
			curSpriteUpgradeSource = usedUpgrades[randomSpriteIndex];
		}
		testTimeUntilNextSpawn = testTimeBetweenSpawns;
	}

	//--------------------------------------------------------------
	public void StartGameFromWinMode()
	{
        // Unlike StartGame, this does not call the base, so no start sound plays and the sprite
        // source from the last StartGame is reused.
        pointsEarned = 0;
        // instead of a long delay, let's start up immediately.
		testTimeUntilNextSpawn = 0.1f;
	}

	//--------------------------------------------------------------
	override public void EndGame()
	{
		for( int i=0; i<objTappables.Count; ++i )
		{
			ObjTappable curObj = objTappables[i];
			curObj.isEnabled = false;
			poolTappables.Add( curObj );
		}
		objTappables.Clear();
		base.EndGame();
	}


	//--------------------------------------------------------------
	override public void UpdateGame( float deltaTime )
	{
		base.UpdateGame( deltaTime );

		testTimeUntilNextSpawn -= deltaTime;
		if ( testTimeUntilNextSpawn <= 0.0f )
		{
            // A new popup is only spawned while the remaining countdown can outlast a full popup
            // life, or while the minigame or the win sequence is active.
            if ( GameManager.Inst().miniCountDownDuring > lengthofPopupLife || GameManager.Inst().miniIsActive || GameManager.Inst().winGameIsActive )
            {
                // The next gap is 30% to 150% of testTimeBetweenSpawns. With the default 0.5, that
                // is 0.15 to 0.75 seconds.
                testTimeUntilNextSpawn = testTimeBetweenSpawns * Random.Range( 0.3f, 1.5f );
                var newObj = CreateNewTappable( protoTappable, Random.Range(-4.5f,4.5f), 
                                                               Random.Range(-6.5f,5.1f), 
                                                               1.0f,
                                                               poolTappables,
                                                               objTappables,
                                                               poolParentTappables
                );

                // CloneAndReset does not touch the sprite. When the renderer or upgrade source is
                // missing, the code only logs, and the popup keeps whatever sprite it already has.
                var newSR = newObj.GetComponent<SpriteRenderer>();
                if ( (newSR != null) && (curSpriteUpgradeSource != null) )
                {
                    newSR.sprite = curSpriteUpgradeSource.iconSprite;
                }
                else
                {
                    Debug.Log("Found NULL for Popup - WHY???? Sprite renderer["+newSR+"], curSpriteUpgradeSource["+curSpriteUpgradeSource+"]");
                }

                newObj.PlaySpawnAnim();

                if (audioWhenPopupSpawns != null)
                {
                    GameManager.Inst().audioSourceDefault.PlayOneShot(audioWhenPopupSpawns);
                }
            }
		}

        // Popups hold their size for lengthOfPreShrinkPhase seconds and then shrink over the rest
        // of their life. With the defaults of 1.0 and 0.2, the shrink lasts 0.8 seconds.
        float shrinkDuration = lengthofPopupLife - lengthOfPreShrinkPhase;

		for( int i=0; i<objTappables.Count; ++i )
		{
			ObjTappable curTappable = objTappables[i];

			// update the tappables
			curTappable.DoUpdate( deltaTime );
			if ( curTappable.timeAlive > lengthofPopupLife  )
			{
				curTappable.isEnabled = false;
				objTappables.Remove( curTappable );
				poolTappables.Add( curTappable );
				// The list shifted down after Remove, so stepping i back makes the next pass visit
				// the element that moved into this slot.
				--i;
			}
            else if ( curTappable.timeAlive > lengthOfPreShrinkPhase )
            {
                float timeShrinking = curTappable.timeAlive - lengthOfPreShrinkPhase;
                float percentAlive = 1.0f - (timeShrinking / shrinkDuration);
                // The fourth root keeps popups large through most of the shrink. At timeAlive 0.6,
                // the linear value 0.5 becomes about 0.84, which gives a scale of about 1.09 with
                // the 1.3 base.
                percentAlive = Mathf.Pow( percentAlive, 0.25f );
                curTappable.transform.localScale = new Vector3( percentAlive*baseScaleOfPrototype, percentAlive*baseScaleOfPrototype, 1.0f );
            }
        }

    }

	//--------------------------------------------------------------
	override public void HandleTap( Collider2D collider, Vector2 hitPoint )
	{
		base.HandleTap( collider, hitPoint );

		// CHECK FOR TAPPING OBJECTS
		ObjTappable tappableHit = collider.GetComponent<ObjTappable>();
		if (tappableHit != null)
		{
			// Only enabled popups score. Disabling also turns off the collider cached by
			// SetupPrefab, so a pooled popup cannot be hit again.
			if ( tappableHit.isEnabled )
			{
				objTappables.Remove( tappableHit );
				tappableHit.isEnabled = false;
				poolTappables.Add( tappableHit );
                GameManager gm = GameManager.Inst();
                // The point value is recomputed on each tap. With multipliers of 50, a tap value
                // of 2 and 3 smiles per second, it is 50*2 + 50*3 = 250 points.
                tappablePointValue = (tappableTapScoreMult * gm.upgradeTap.curValue) + (tappableAutoScoreMult * gm.scoreCurSmilesPerSecond);
                gm.IncrementMinigameScore( tappablePointValue );
				
				
                pointsEarned += tappablePointValue;
                tappableHit.PlayTappedAnim();
                if (audioWhenTapped != null)
                {
                    GameManager.Inst().audioSourceDefault.PlayOneShot(audioWhenTapped);
                }

			}
		}
	}

}
