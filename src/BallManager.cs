/*
 * Runs the ball-smashing game: DoUpdate is called each frame to tick balls and explosions, advance
 * level timers and spawn balls, while HandleTapBall reacts to taps on ball colliders. Balls are
 * pooled: AddNewBall reuses an entry from ballsPool or clones a prototype, and
 * DisableBallAndPutBackInPool returns a ball, with ballsActive holding the live ones. Per-level
 * settings and timers live in levelData, always indexed by currentLevelNumber-1. Tapping a non-red
 * ball, or letting a red one reach its shrink time, starts a dying phase that lasts
 * timeForGameToDie seconds before DoStopBallGame ends the game. Music, background colour and the
 * active particle system are switched at each of these transitions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class BallManager : MonoBehaviour 
{
    // External data
    public BallLevelData[] levelData;
    /// <summary>
    /// Sum of explodeValue over scored reds. HandleTapBall adds to it and HandleBallGameStart sets
    /// it back to 0.
    /// </summary>
    public float gameScore;
    /// <summary>
    /// Reds scored in the current level. DoChangeToLevel resets it, and it is compared against the
    /// level's numSmashesToEndLevel to decide when the level ends.
    /// </summary>
    public int gameNumSmashedThisLevel;
    /// <summary>
    /// Counts from 1, so every levelData lookup subtracts 1, and it must stay between 1 and
    /// levelData.Length. GetRandHighlightIndex also uses it to limit which highlight sprites are
    /// used.
    /// </summary>
    public int currentLevelNumber = 1;

    public AudioClip audioMainMenuMusic;
    public float volumeMainMenuMusic = 0.7f;
    public AudioClip[] audioGameMusic;
    public float volumeGameMusic = 1f;
   
    public ParticleSystem mainParticleSystem;
    /// <summary>
    /// The system currently playing. SwitchToParticleSystem stops and clears it before starting
    /// another one.
    /// </summary>
    private ParticleSystem activeParticleSystem;
    /// <summary>
    /// Starts at -1 so that the first PlayGameMusic call picks track 0. Each game start then moves
    /// one track further and wraps around.
    /// </summary>
    private int audioGameIndex = -1;

    // My own stuff...
    public Transform         poolParentBalls;
    public BallObject        protoBall1;
	public SpriteRenderer	 protoBallHighlight;
    /// <summary>
    /// Highlight sprites for normal balls. Only the first currentLevelNumber entries are drawn
    /// from. For example, on level 2 with four entries, only index 0 or 1 can come up.
    /// </summary>
    public SpriteRenderer[]  protoBallHighlights;
    public BallObject        protoPresent1;
    public SpriteRenderer    protoPresentHighlight;
    
    [HideInInspector] public List<BallObject>      ballsActive = new List<BallObject>();
    /// <summary>
    /// Balls parked for reuse. AddNewBall takes from the front and DisableBallAndPutBackInPool
    /// appends at the back.
    /// </summary>
    [HideInInspector] private List<BallObject>      ballsPool = new List<BallObject>();
    /// <summary>
    /// Number of clones LoadPrefsAndReconfigure creates in the pool up front.
    /// </summary>
    public int                  poolInitialCount = 4;

    // Flags/states/etc
    [HideInInspector] public bool   isBallGameDying = false;
    /// <summary>
    /// Seconds left in the dying phase. DoLostGameStuff sets it to timeForGameToDie and DoUpdate
    /// counts it down.
    /// </summary>
    private float               timeToStopGameCountdown = 0;
    public float                timeForGameToDie = 1.5f;
    /// <summary>
    /// Set by HandleTapBall once the smash quota is reached. It makes the next DoUpdate past warmup
    /// change level and stops presents from spawning children. DoChangeToLevel clears it.
    /// </summary>
    private bool                isEndingLevel = false;

    // Main Logic
    public float        ballTimeToBlinkReds = 0.7f;
    /// <summary>
    /// FindSafeLocForNewBall probes the four corners of a square offset by this much from the
    /// candidate point.
    /// </summary>
    public float        ballCheckRadius = 0.5f;        // Make sure the space is empty by this much to add
    /// <summary>
    /// A weight, not a probability. It is compared against the present chance in AddNewBall. For
    /// example, with chanceForPresents 0.25 and this 0.5, a present comes up 0.25/0.75, which is
    /// one time in three.
    /// </summary>
    public float        ballChanceForNormal = 0.5f;
    /// <summary>
    /// Seconds added to the life of every ball spawned from a present. For reds it is also added to
    /// the shrink time, which delays the missed-red loss.
    /// </summary>
    public float        ballSpawnFromPresentBonusLife = 0.2f;
    /// <summary>
    /// For two children, each sits half this distance left or right of the present. For three
    /// children, they sit on a circle of this radius.
    /// </summary>
    public float        ballPresentSpawnSeparation = 1.8f;

    // How big, inited outside and limits added if collide in inits.  Will be the scale set 
    // in the prototypical instance when inited
    public float        ballSpawnMaxXRange = 4.5f;
    public float        ballSpawnMaxYRange = 5.5f;
    public float        ballMaxLife = 1.5f;
    /// <summary>
    /// Delay handed to the level's OnChangedLevel each time a level begins.
    /// </summary>
    public float        ballDelayBeforeShowLevelBall = 1.5f;
    /// <summary>
    /// Normal spawns pick a random scale in [min, max]. Balls from presents always use the minimum.
    /// </summary>
    public float        ballScaleMin        = 0.9f;
    public float        ballScaleMax        = 1.2f;
    /// <summary>
    /// Fixed position of the ball that starts each level, used by AddNewBallCorrectIndicator.
    /// </summary>
    public float        ballLevelStartXLoc;
    public float        ballLevelStartYLoc;

    // Setting up spawn locations
    public int          ballSpawnNumUnitsX = 12;
    public int          ballSpawnNumUnitsY = 12;
    /// <summary>
    /// Last grid slot used. It persists between calls so successive spawns step through the grid
    /// instead of restarting.
    /// </summary>
    int                 ballSpawnLastX = 5;
    int                 ballSpawnLastY = 5;

    // Sound FX
    public AudioClip    audioGoodBallTapped1;
    public AudioClip[]  audioGlassShatter;
    public AudioClip[]  audioSpawningSounds;
    public AudioClip[]  audioBoxHits;
    public AudioClip    audioLevelFirstSPawn;
    public AudioClip    audioEndedGame;
    public AudioClip    audioExplosion;
    public AudioClip    audioHitWrongObject;

    // New explode effect
    public ExplodeGlass[]   explodeGlassEffects;
    public Material         explodeRenderMaterial;
    public float            explodeLifetime = 0.8f;
    /// <summary>
    /// Both this and explodeLifetime are multiplied by the timeMultiplier passed to
    /// SpawnExplosionParticle.
    /// </summary>
    public float            explodePercentStartFading = 0.4f;
    
    public float            punchBoxTime = 0.3f;
    public float            testSpawnRange = 0.7f;

    // color index
    public Color[]        colorList;
    public List<Color>    colorCurrentBadList;

    // shape data
    private Vector2[,]      explosionShapeData1;
    private Vector2[,]      explosionShapeData2;
    private Vector2[,]      explosionShapeData3;

    // some particles
    public GameObject hitParticle;
    public GameObject particleBomb;
    public GameObject particleBrokeWrongObject;
    public Color menuBackgroundColor;

    public Camera skyboxCamera;
    public Skybox skyboxTheSkybox;
    //------------------------------------------------ 
    // Cosines of 120 and 240
    private static readonly float cos120 = Mathf.Cos(Mathf.PI*2f/3f);
    private static readonly float sin120 = Mathf.Sin(Mathf.PI*2f/3f);
    private static readonly float cos240 = Mathf.Cos(Mathf.PI*4f/3f);
    private static readonly float sin240 = Mathf.Sin(Mathf.PI*4f/3f);

    //------------------------------------------------ 
    void Start () 
    {
        // Start builds the colour list and the three shatter grids before any explosion can be set
        // up. It then makes the main particle system active.
        colorCurrentBadList = new List<Color>();

        // First shape wants an edge on top, bottom, and right, with full center
        explosionShapeData1 = new Vector2[6,6] {    
            {   new Vector2(0,  0),     new Vector2(.2f,    0),   new Vector2(.4f,  0f),  new Vector2(.6f, 0f),   new Vector2(.8f,   0f),  new Vector2(1, 0) },
            {   new Vector2(0,  .2f),   new Vector2(.1f,  .15f),   new Vector2(.43f,.24f),  new Vector2(.65f, .15f), new Vector2(.85f,  .25f), new Vector2(1,.2f) },
            {   new Vector2(0,  .4f),   new Vector2(.25f,  .37f),  new Vector2(.31f,  .31f), new Vector2(.51f, .27f), new Vector2(.61f,   .45f), new Vector2(1,.4f) },
            {   new Vector2(0,  .6f),   new Vector2(.18f,  .48f),  new Vector2(.47f, .65f),  new Vector2(.59f, .67f), new Vector2(.87f,  .57f), new Vector2(1,.6f) },
            {   new Vector2(0,  .8f),   new Vector2(.27f,  .69f),  new Vector2(.51f, .87f),  new Vector2(.67f, .75f), new Vector2(.73f,   .87f), new Vector2(1,.8f) },
            {   new Vector2(0,  1),     new Vector2(.2f,    1),   new Vector2(.4f,    1),   new Vector2(.6f,  1),   new Vector2(.8f,  1),   new Vector2(1, 1) }
        };

        // First shape wants an edge on top, bottom, and right, with full center
        explosionShapeData2 = new Vector2[6,6] {    
            {   new Vector2(0,  0),     new Vector2(.2f,    0),   new Vector2(.4f,  0f),  new Vector2(.6f, 0f),   new Vector2(.8f,   0f),  new Vector2(1, 0) },
            {   new Vector2(0,  .2f),   new Vector2(.29f,  .13f),   new Vector2(.36f,.17f),  new Vector2(.55f, .11f), new Vector2(.71f,  .25f), new Vector2(1,.2f) },
            {   new Vector2(0,  .4f),   new Vector2(.25f,  .27f),  new Vector2(.45f,  .29f), new Vector2(.65f, .35f), new Vector2(.8f,   .35f), new Vector2(1,.4f) },
            {   new Vector2(0,  .6f),   new Vector2(.13f,  .65f),  new Vector2(.51f, .49f),  new Vector2(.58f, .62f), new Vector2(.67f,  .51f), new Vector2(1,.6f) },
            {   new Vector2(0,  .8f),   new Vector2(.19f,  .77f),  new Vector2(.65f, .85f),  new Vector2(.69f, .73f), new Vector2(.75f,   .87f), new Vector2(1,.8f) },
            {   new Vector2(0,  1),     new Vector2(.2f,    1),   new Vector2(.4f,    1),   new Vector2(.6f,  1),   new Vector2(.8f,  1),   new Vector2(1, 1) }
        };

        // First shape wants an edge on top, bottom, and right, with full center
        explosionShapeData3 = new Vector2[6,6] {    
            {   new Vector2(0,  0),     new Vector2(.2f,    0),   new Vector2(.4f,  0f),  new Vector2(.6f, 0f),   new Vector2(.8f,   0f),  new Vector2(1, 0) },
            {   new Vector2(0,  .2f),   new Vector2(.17f,  .13f),   new Vector2(.31f,.27f),  new Vector2(.4f, .15f), new Vector2(.67f,  .23f), new Vector2(1,.2f) },
            {   new Vector2(0,  .4f),   new Vector2(.27f,  .47f),  new Vector2(.33f,  .35f), new Vector2(.63f, .47f), new Vector2(.75f,   .33f), new Vector2(1,.4f) },
            {   new Vector2(0,  .6f),   new Vector2(.29f,  .55f),  new Vector2(.4f, .45f),  new Vector2(.47f, .6f), new Vector2(.59f,  .57f), new Vector2(1,.6f) },
            {   new Vector2(0,  .8f),   new Vector2(.13f,  .77f),  new Vector2(.47f, .7f),  new Vector2(.55f, .85f), new Vector2(.88f,   .63f), new Vector2(1,.8f) },
            {   new Vector2(0,  1),     new Vector2(.2f,    1),   new Vector2(.4f,    1),   new Vector2(.6f,  1),   new Vector2(.8f,  1),   new Vector2(1, 1) }
        };

        // activeParticleSystem is still null here, so nothing is stopped before the main system
        // starts.
        SwitchToParticleSystem(mainParticleSystem);
    }

    //------------------------------------------------ 
    public void Initialize()
    {
        // Every pooled shatter effect is initialised before menu music starts and the level data
        // is reset.
        for ( int i = 0; i < explodeGlassEffects.Length; i++ )
        {
            explodeGlassEffects[i].Initialize();
        }
        
        PlayMainMenuMusic();
        ResetAllLevelData();
    }

    //------------------------------------------------ 
    public void DoUpdate( float deltaTime ) 
    {
        // Balls and explosions are ticked before any state check, so they keep animating during
        // the dying phase.
        TickExistingObjects( deltaTime );
		// Let the balls tick for x seconds after dying
		if ( isBallGameDying )
		{
			// Count down
			timeToStopGameCountdown -= deltaTime;
			// Once the countdown drops below zero the game really ends. Clearing the flag first
			// keeps this branch from running again.
			if ( timeToStopGameCountdown < 0 )
			{
				isBallGameDying = false;
				timeToStopGameCountdown = 0;
				
				// Actually stop the game and count this as dead
				DoStopBallGame();
			}
		}
		// Otherwise -- still in game -- do spawning balls up to the end of the level data...
		else if ( GameManager.Inst().ballGameIsActive )
		{
			// Per-level timers are changed on this object directly, so they carry over from frame
			// to frame until ResetAllLevelData or OnChangedLevel runs.
			BallLevelData	theLevel = levelData[currentLevelNumber-1];
			
			// Add new ball of level data says to
			if ( theLevel.isWaitingForPlayerStart )
			{
				// Before the player starts, the timer counts down once, and the start ball appears
				// when it crosses zero. It then stays negative, so the greater-than-zero test
				// keeps the start ball from being spawned again.
				if ( theLevel.timeUntilNextSpawn > 0 )
				{
					theLevel.timeUntilNextSpawn -= deltaTime;
					if ( theLevel.timeUntilNextSpawn < 0 )
					{
                        Debug.Log( "Adding New Ball Check for Level " + currentLevelNumber );
						AddNewBallCorrectIndicator();
					}
				}
			}
			else 
			{
				// Level lifetime only advances after the start ball has been smashed.
				theLevel.timeCurLifetime += deltaTime;
				
					// Warming up, so don't spawn or end
				if ( theLevel.timeCurLifetime < theLevel.timeWarmupDelay )
				{
				}
				// End the level, either early or late
				else if ( isEndingLevel || theLevel.timeCurLifetime > theLevel.timeTotalLifetime )
				{
					// When the time runs out but the quota is not met, nothing advances and
					// nothing spawns. The level waits until a tap brings gameNumSmashedThisLevel
					// up to the quota.
					if ( isEndingLevel || gameNumSmashedThisLevel >= theLevel.numSmashesToEndLevel )
					{
						DoChangeToLevel( currentLevelNumber + 1 );
					}
				}
				// Still spawning new balls
				else if ( theLevel.timeCurLifetime < theLevel.timeWhenToStopSpawning )
				{
					// If AddNewBall finds no free spot, the timer is not reset and stays negative,
					// so a spawn is tried again on the next frame.
					theLevel.timeUntilNextSpawn -= deltaTime;
					if ( theLevel.timeUntilNextSpawn < 0 )
					{
						if ( AddNewBall() )
						{
							theLevel.ComputeNextSpawnTime();
						}
					}
				}
			}
		}
    }
    
    //----------------------------------------------------------------
    public void ResetAllLevelData()
    {
        // Resets every level's timers and puts the background back to the menu colour.
        for ( int i = 0; i < levelData.Length; i++ )
        {
            levelData[i].Reset();
        }
        // The material colour property "_MainColor" is used for the background tint throughout
        // this class.
        GameManager.Inst().flatPlaneBackground.renderer.material.SetColor( "_MainColor", menuBackgroundColor );
    }

    //------------------------------------------------ 
    public void DestroyAllBalls()
    {
        // A copy is needed because DisableBallAndPutBackInPool removes from ballsActive, and
        // changing a list inside its own foreach would throw.
        List<BallObject>    toCopy = new List<BallObject>();
        foreach ( BallObject obj in ballsActive )
        {
            toCopy.Add( obj );
        }
        
        foreach ( BallObject obj in toCopy )
        {
            DisableBallAndPutBackInPool( obj );
        }
    }
    
    //------------------------------------------------ 
    public void HandleBallGameStart()
    {
        // Resets all level timers and counters before entering level 1. The next game track is
        // started afterwards.
        ResetAllLevelData();
        gameScore = 0;
        gameNumSmashedThisLevel = 0;
        DoChangeToLevel( 1 );
        
        PlayGameMusic();
    }
    
    //------------------------------------------------ 
    public void DoStopBallGame()
    {
        // Ends the game: restores the menu background, returns every ball to the pool, restores
        // menu music, notifies GameManager and goes back to the main particle system.
        GameManager.Inst().flatPlaneBackground.renderer.material.SetColor( "_MainColor", menuBackgroundColor );
        
        DestroyAllBalls();
        PlayMainMenuMusic();
        GameManager.Inst().BallStopGame();
        
        SwitchToParticleSystem( mainParticleSystem );
    }

    //------------------------------------------------ 
    public void SwitchToParticleSystem( ParticleSystem newParticleSystem ) 
    {
        // Turn the old one off
        if ( activeParticleSystem != null )
        {
            // Clear removes particles that are already alive, so the old effect disappears at once
            // instead of fading out. If the same system is passed again, it is stopped and
            // restarted.
            activeParticleSystem.Stop();
            activeParticleSystem.Clear();
        }

        // Turn new one on
        if ( newParticleSystem != null )
        {
            // When null is passed, the old system is stopped but stays referenced as active.
            activeParticleSystem = newParticleSystem;
            activeParticleSystem.gameObject.SetActive(true);
            activeParticleSystem.Play();
        }
    }

    //------------------------------------------------ 
    public void DoChangeToLevel( int newLevel )
    {
        // Clears the field and the smash count, then looks up the new level. newLevel must be
        // within 1 to levelData.Length.
        DestroyAllBalls();
        gameNumSmashedThisLevel = 0;
        currentLevelNumber = newLevel;
        BallLevelData theLevel = levelData[currentLevelNumber-1];

        // Lets the level reset its own timers, using the delay before the start ball appears.
        theLevel.OnChangedLevel( ballDelayBeforeShowLevelBall );
        
        GameManager.Inst().flatPlaneBackground.renderer.enabled = true;
        GameManager.Inst().flatPlaneBackground.renderer.material.SetColor( 
            "_MainColor", theLevel.backgroundColor );
            
        // Levels 1 to 5 each get their own popup text, and every later level shares the last text.
        // All of them use the same timing arguments.
        if ( currentLevelNumber == 1 )
        {
            GameManager.Inst().theUI.ShowTutorialPopupText( 
                "Crush The\nRed Ones!\n\nLevel " + currentLevelNumber, 0.7f, 0.5f, 0.5f, 10f );
        }
        else if ( currentLevelNumber == 2 )
        {
            GameManager.Inst().theUI.ShowTutorialPopupText( 
                "Faster? Can do!\n\nLevel " + currentLevelNumber, 0.7f, 0.5f, 0.5f, 10f );
        }
        else if ( currentLevelNumber == 3 )
        {
            GameManager.Inst().theUI.ShowTutorialPopupText( 
                "What's Inside?\n\nLevel " + currentLevelNumber, 0.7f, 0.5f, 0.5f, 10f );
        }
        else if ( currentLevelNumber == 4 )
        {
            GameManager.Inst().theUI.ShowTutorialPopupText( 
                "Much Tap!\nVery Crush!\n\nLevel " + currentLevelNumber, 0.7f, 0.5f, 0.5f, 10f );
        }
        else if ( currentLevelNumber == 5 )
        {
            GameManager.Inst().theUI.ShowTutorialPopupText( 
                "Merry Christmas!\n\nLevel " + currentLevelNumber, 0.7f, 0.5f, 0.5f, 10f );
        }
        else 
        {
            GameManager.Inst().theUI.ShowTutorialPopupText( 
                "How Far\nCan You Get?\n\nLevel " + currentLevelNumber, 0.7f, 0.5f, 0.5f, 10f );
        }
        // A level with no particle system of its own falls back to the main one.
        if ( theLevel.myParticleSystem == null )
        {
            SwitchToParticleSystem( mainParticleSystem );
        }
        else
        {
            SwitchToParticleSystem( theLevel.myParticleSystem );
        }
        
        // Cleared last, so a level change triggered by isEndingLevel does not fire again on the
        // new level.
        isEndingLevel = false;
    }
    
    //------------------------------------------------ 
    public void PlayMainMenuMusic()
    {
        // Only switches when a menu clip is set and a different clip is loaded. If the menu clip
        // is already loaded, nothing is done, even if it was stopped.
        GameManager theGM = GameManager.Inst();
        
        // Only if it's been set - not null, and isn't the same as the existing
        if ( audioMainMenuMusic != null && theGM.audioSourceMusic.clip != audioMainMenuMusic )
        {
            // Stop it if it's running
            if ( theGM.audioSourceMusic.isPlaying )
            {
                theGM.audioSourceMusic.Stop();
            }
            
            // Start main menu music
            theGM.audioSourceMusic.clip = audioMainMenuMusic;
            theGM.audioSourceMusic.loop = true;
            theGM.audioSourceMusic.volume = volumeMainMenuMusic;
            // Both music paths start one second late.
            theGM.audioSourceMusic.PlayDelayed( 1f );
        }
    }
    
    //------------------------------------------------ 
    public void StopMusic()
    {
        GameManager theGM = GameManager.Inst();            
        // Stop it if it's running
        if ( theGM.audioSourceMusic.isPlaying )
        {
            theGM.audioSourceMusic.Stop();
        }
    }
    
    //------------------------------------------------ 
    public void PlayGameMusic()
    {
        GameManager theGM = GameManager.Inst();
        
        // Plays the tracks in turn. For example, with three tracks the index goes -1 to 0, then 1,
        // 2 and back to 0 across successive games.
        audioGameIndex = (audioGameIndex + 1) % audioGameMusic.Length;
        theGM.audioSourceMusic.clip = audioGameMusic[ audioGameIndex ];
        theGM.audioSourceMusic.loop = true;
        theGM.audioSourceMusic.volume = volumeGameMusic;
        theGM.audioSourceMusic.PlayDelayed( 1f );
    }
    
    //------------------------------------------------ 
    public void TickExistingObjects( float deltaTime ) 
    {
        // Ticks each active ball, gathers those that are dead or past their life, and detects the
        // first red that reached its shrink time. Removal happens after the loop.
        BallObject  redTooLongObj = null;
        List<BallObject>    removeList = new List<BallObject>();
        for ( int i = 0; i < ballsActive.Count; i++ )
        {
            BallObject theObj = ballsActive[i];
            theObj.DoUpdate( deltaTime );
            
            // Balls with timeNeverDie, such as the level start ball, are never reaped by age, only
            // when their isDead flag is set.
            if ( theObj.isDead || (theObj.timeAlive >= theObj.timeMaxLife && !theObj.timeNeverDie) )
            {
                // Some reaping and resurrecting
                removeList.Add( theObj );
            }
            // Check for a red ball expiring, to end the game
            else if ( !theObj.timeNeverDie && theObj.timeAlive >= theObj.timeToStartShrinking && theObj.isRed )
            {
                // The loop stops at the first overdue red, so balls after it in ballsActive are
                // not ticked this frame.
                redTooLongObj = theObj;
                break;
            }
        }

        // Clean up those removed - but we have to do this after iterating through
        // the ballsActive so we can't just clear it in the loop
        foreach ( BallObject obj in removeList )
        {
            // Reaping goes through the pool routine so reaped balls become available to AddNewBall
            // again.
            DisableBallAndPutBackInPool( obj );
        }

        // Tick through all the ones that are still active
        if ( redTooLongObj != null )
        {
            // Handled after the removals, because the loss path calls DestroyAllBalls, which also
            // changes ballsActive.
            HandlePlayerMissedRed( redTooLongObj );
        }

        // Explosion effects are ticked every frame no matter how many balls are active.
        for ( int i = 0; i < explodeGlassEffects.Length; i++ )
        {
            explodeGlassEffects[i].DoUpdate( deltaTime );
        }
    }

    //----------------------------------------------------------------
    public void DisableBallAndPutBackInPool( BallObject deadObj )
    {
        // Remove it back to the pool and call it off
        ballsActive.Remove( deadObj );

        // Inserting at Count appends, so pooled balls are reused in the order they were returned.
        ballsPool.Insert( ballsPool.Count, deadObj );
        // The name suffix and isEnabled mark the ball as off. HandleTapBall ignores taps on balls
        // whose isEnabled is false.
        deadObj.gameObject.name = deadObj.displayNameBase + " - off";
        deadObj.isEnabled = false;
    }

    //----------------------------------------------------------------
    private void DoLostGameStuff( AudioClip audioToPlay, BallObject ballObj, GameObject theParticle )
    {
        // Shared loss sequence for both ways of losing: sound, pooled particle burst at the ball,
        // a slow shatter, then the dying countdown.
        if ( audioToPlay != null )
        {
            GameManager.Inst().audioSourceDefault.PlayOneShot( audioToPlay );
        }

        // Instantiate some particles - but at depth -5 so they don't draw
        // behind the camera and over the skybox?  Maybe other motion-based particles?  Just
        // in case?
        GameObject particleGameObj = CFX_SpawnSystem.GetNextObject( theParticle, true );

        // The pooled object may lack a ParticleSystem. In that case the burst is skipped but the
        // rest of the loss sequence still runs.
        ParticleSystem pS = particleGameObj.GetComponent<ParticleSystem>();

        if ( pS != null )
        {
            Vector3 start = ballObj.transform.position;
            // Keeps the ball's x and y but forces z to -5.
            pS.transform.position = new Vector3( start.x, start.y, -5 );

            // Override it to the bomb particle we want
            pS.Play();
        }

        // Multiplier 2 doubles the shatter timing. With the defaults, lifetime is 1.6 seconds and
        // the fade value is 0.8.
        SpawnExplosionParticle( ballObj, 2 );
        
        // DoUpdate sees the flag on the next frame and counts down before calling DoStopBallGame.
        timeToStopGameCountdown = timeForGameToDie;
        isBallGameDying = true;
        
        // Balls are cleared immediately, so only the shatter effects are left animating during the
        // dying phase.
        DestroyAllBalls();
        StopMusic();
        
        if ( audioEndedGame != null )
        {
            GameManager.Inst().audioSourceDefault.PlayOneShot( audioEndedGame );
        }
    }
    
    //------------------------------------------------ 
    public void HandlePlayerMissedRed( BallObject ballObj )
    {
        // Do bomb Particles - using pooling...
        DoLostGameStuff( audioExplosion, ballObj, particleBomb );
    }

    //------------------------------------------------ 
    public void HandlePlayerBrokeNonRed( BallObject ballObj )
    {
        // Do bomb Particles - using pooling...
        DoLostGameStuff( audioHitWrongObject, ballObj, particleBrokeWrongObject );
    }

    //------------------------------------------------ 
    public void HandleTapBall( Collider2D collider, Vector2 hitPoint ) 
    {
        // Only enabled BallObjects react, so taps on pooled balls or other colliders do nothing.
        BallObject theBall = collider.GetComponent<BallObject>();
        if ( theBall != null && theBall.isEnabled )
        {
            BallLevelData   theLevel = levelData[ currentLevelNumber-1 ];

            // Look for the end condition
            if ( !theBall.isRed )
            {
                // Tapping any enabled ball that is not red loses the game straight away.
                HandlePlayerBrokeNonRed( theBall );
            }
            else
            {
                bool blasted = true;
                
                // If it's a present let the player smash it twice
                if ( theBall.isPresent )
                {
                    // Presents need numTapsToSmash hits. With 2, the first tap sets the hit count
                    // to 1 and only punches the scale, and the second tap reaches 2 and blasts it.
                    // The box-hit sound plays on every tap.
                    theBall.numHitsSoFar++;
                    if ( theBall.numHitsSoFar < theBall.numTapsToSmash )
                    {
                        blasted = false;
                        theBall.StartPunchScale( punchBoxTime );
                    }
                    
                    int which = UnityEngine.Random.Range( 0, audioBoxHits.Length );
                    GameManager.Inst().audioSourceDefault.PlayOneShot( audioBoxHits[which] );
                }

                // Check for starting Level -- otherwise it wouldn't
                // count because there were no outstanding reds...
                if ( blasted && theLevel.isWaitingForPlayerStart )
                {
                    // The level start ball only starts the level. It gives no score and does not
                    // count toward the quota.
                    theLevel.isWaitingForPlayerStart = false;
                    GameManager.Inst().theUI.ClearTutorialText();
                }
                // Otherwise -- count it as a score and a smashed red!
                else if ( blasted && theBall.explodeValue > 0 )
                {
                    // explodeValue comes from the level's scorePerObj, set in AddNewBall. A ball
                    // with value 0 or less scores nothing and does not count toward the quota.
                    gameScore += theBall.explodeValue;
                    GameManager.Inst().theUI.ForceScoreUpdate();
                    GameManager.Inst().theUI.FlashScoreTapping();
                    gameNumSmashedThisLevel++;
                    if ( gameNumSmashedThisLevel >= theLevel.numSmashesToEndLevel )
                    {
                        // Pushing lifetime just past the stop-spawning time ends spawning.
                        // isEndingLevel then makes the next DoUpdate past warmup change level.
                        theLevel.timeCurLifetime = theLevel.timeWhenToStopSpawning + 0.001f;
                        isEndingLevel = true;
                    }
                }

                // Continue with the smashy stuff -- play sound, particles, scoring,
                // add balls from presents, etc...
                if ( blasted )
                {
                    // Play sound effect
					if ( !theBall.isPresent )
					{
	                    // Glass-shatter sounds are for balls only, because presents already played
	                    // a box-hit sound above.
	                    int which = UnityEngine.Random.Range( 0, audioGlassShatter.Length );
	                    GameManager.Inst().audioSourceDefault.PlayOneShot( audioGlassShatter[which] );
					}

                    // Spawn exploding particle
                    SpawnExplosionParticle( theBall, 1 );
                    // Each blasted ball gets both the shatter mesh and the pooled hit burst.
                    PlayHitParticle( theBall );
                    
                    // Add balls from present (wheee)
                    if ( !isEndingLevel && theBall.isPresent )
                    {
                        // Skipped once the level is ending. When the start present is blasted, its
                        // flag is passed on so AddBallsFromPresent can force a red child.
                        AddBallsFromPresent( theBall.numToSpawnFromPresent, theBall.transform.position,
                                theBall.isLevelStartObject );
                    }
                    
                    // Finally turn ball off
                    DisableBallAndPutBackInPool( theBall );
                }
            }
        }
    }
    
    //----------------------------------------------------------------
    public void PlayHitParticle( BallObject theObj )
    {
        // Instantiate some particles - but at depth -5 so they don't draw
        // behind the camera and over the skybox?  Maybe other motion-based particles?  Just
        // in case?
        GameObject particleGameObj = CFX_SpawnSystem.GetNextObject( hitParticle, true );

        // Same pooled-particle pattern as the loss burst, but offset by -5 on z from the ball's
        // own z instead of set to -5.
        ParticleSystem pS = particleGameObj.GetComponent<ParticleSystem>();

        if ( pS != null )
        {
            Vector3 start = theObj.transform.position;
            pS.transform.position = start + new Vector3( 0,0,-5 );
            pS.Play();
        }
    }
    
    //----------------------------------------------------------------
    public void SpawnExplosionParticle( BallObject theObj, float timeMultiplier )
    {
        // Uses the first idle effect. If every effect is busy, this blast shows no shatter.
        for ( int i = 0; i < explodeGlassEffects.Length; i++ )
        {
            if ( !explodeGlassEffects[i].isActive )
            {
                SetupExplosion( explodeGlassEffects[i], theObj, timeMultiplier );
                // Once one goes active quit out
                break;  
            }
        }
    }
    
    //----------------------------------------------------------------
    public void UpdateFromLevelChange()
    {
    }
    
    //------------------------------------------------ 
    public void HandleLevelChanged()
    {
    }

    //------------------------------------------------ 
    public void OnDebugAdvanceALevel()
    {
        // Only the counter changes here. The reset, background and popup done by DoChangeToLevel
        // do not run from this call.
        Debug.Log("Advance A Level Pressed.");
        currentLevelNumber++;
        HandleLevelChanged();
    }

    //------------------------------------------------ 
    public void DoKarmaResetGame()
    {
    }
    //--------------------------------------------

    // NEW CODE for explosion blend shapes
    private void SetupExplosion( ExplodeGlass theExplosion, BallObject theBall, float timeMultiplier )
    {
        // Copies the ball's colour, sprites, UVs, layer and world-space size into the effect, then
        // starts it with a random grid.
        theExplosion.isActive = true;

        theExplosion.particleColor = theBall.myColor;

        // Reflect shading as well
        theExplosion.theSprite = theBall.mySprite.sprite;
        theExplosion.theSpriteHighlight = theBall.mySpriteHighlight.sprite;
        theExplosion.btnUV = MeUtils.GetUVsOfSprite( theBall.mySprite.sprite );
        theExplosion.renderMaterial = explodeRenderMaterial;
        // Which can collide?
        theExplosion.layer = theBall.gameObject.layer;
        // Size
        float   texelsPerUnit = 15f;
        // Uses sprite bounds in world units, so the shatter matches the ball's current scale.
        theExplosion.width = theBall.mySprite.bounds.size.x;
        theExplosion.height = theBall.mySprite.bounds.size.y;
        theExplosion.texelsPerUnit = texelsPerUnit;

        // Lerping size and location
        theExplosion.lifeTime = explodeLifetime * timeMultiplier;
        theExplosion.lifeTimePercentToBeginFading = explodePercentStartFading * timeMultiplier;

        theExplosion.posCenter = theBall.transform.position;
        // Target size and position equal the start values, so the effect does not grow or move as
        // a whole.
        theExplosion.targetWidth = theExplosion.width;
        theExplosion.targetHeight = theExplosion.height;
        // Keep it on the z = 0 plane so raycasting doesn't hit it
        Vector3 targetPos = theBall.transform.position;
        theExplosion.targetCenter = new Vector3(targetPos.x, targetPos.y, 0);
        
        theExplosion.shineContribution = 0;

        // Setup the randomized shape
        float   randIndex = UnityEngine.Random.Range(0f,1f);
        // Each of the three shapes is chosen in roughly a third of cases.
        if ( randIndex < 0.33f )
        {
            theExplosion.Setup( 5, 5, explosionShapeData1 );
        }
        else if ( randIndex < 0.66f )
        {
            theExplosion.Setup( 5, 5, explosionShapeData2 );
        }
        else
        {
            theExplosion.Setup( 5, 5, explosionShapeData3 );
        }
    }

    //----------------------------------------------------------------
    public int GetRandHighlightIndex()
    {
        // Capped by the number of sprites and by the level number. Random.Range with ints excludes
        // the max, so the result runs from 0 to maxIndex-1.
        int     maxIndex = Mathf.Min( protoBallHighlights.Length, currentLevelNumber );
        return UnityEngine.Random.Range( 0, maxIndex ); 
    }

    //----------------------------------------------------------------
    public void AddNewBallCorrectIndicator()
    {
		// Spawns the ball the player smashes to start the level. It is always red in the level's
		// red, placed at the fixed start position, and never expires.
		int 			indexHighlight = GetRandHighlightIndex();
        BallLevelData   theLevel = levelData[currentLevelNumber-1];
        
        BallObject      whichProto = protoBall1;
        SpriteRenderer highlightSprite = protoBallHighlights[indexHighlight];
        bool    isPresent = false;
        
        if ( theLevel.isShowPresentAtLevelStart )
        {
            // On levels that show a present at the start, the start object is a present with its
            // own highlight.
            whichProto = protoPresent1;
            highlightSprite = protoPresentHighlight;
            isPresent = true;
        }
        
        // Don't do randomized color selection, select the current level's red
        BallObject      ballObj = AddNewBall( whichProto, 
                            ballLevelStartXLoc, ballLevelStartYLoc, 1, 
                            theLevel.redColor, theLevel.redBlinkColor, highlightSprite, 
                            -999 );     // -999 = don't die time
        // Set after AddNewBall because that call resets several fields, including
        // isLevelStartObject.
        ballObj.isPresent = isPresent;
        if ( isPresent )
        {
            // The start present takes two taps and spawns two children, which brings in the forced
            // red child path in AddBallsFromPresent.
            ballObj.numTapsToSmash = 2;
            ballObj.numToSpawnFromPresent = 2;
        }
        
        // Obviously it's a red
        ballObj.isRed = true;
        ballObj.isLevelStartObject = true;
        // Plays a distinct sound for the start object instead of a random spawn sound.
        GameManager.Inst().audioSourceDefault.PlayOneShot( audioLevelFirstSPawn );
    }

    //----------------------------------------------------------------
    public void AddBallsFromPresent( int numToSpawn, Vector3 presentLoc, bool isLevelStartObject )
    {
        // Places one, two or three children around the present. Values of 1 or less give one child
        // and anything above 2 gives three.
        BallLevelData   theLevel = levelData[currentLevelNumber-1];
        float           scale = ballScaleMin;
        
        // Just one new ball - logic in numToSpawn to set up...
        if ( numToSpawn <= 1 )      // Undefined counts as 1
        {
            // For a start present this passes allowRed false, so the single child comes out
            // non-red. For other presents it is red by the level's percentRed chance.
            AddNewBallFromPresent( presentLoc.x, presentLoc.y, scale, theLevel,
                                   isLevelStartObject, !isLevelStartObject );
        }
        // Two new balls - set them to either side of present location
        else if ( numToSpawn == 2 )
        {
            // The left child can only be red for presents that are not start objects. The right
            // child is always allowed red and is forced red for a start present.
            float   halfSeperation = ballPresentSpawnSeparation/2f;
            // Allow the other one to NEVER be red
            AddNewBallFromPresent( presentLoc.x-halfSeperation, presentLoc.y, scale, theLevel,
                                   false, !isLevelStartObject );
            AddNewBallFromPresent( presentLoc.x+halfSeperation, presentLoc.y, scale, theLevel, 
                                   isLevelStartObject, true );
        }
        // Three new balls - set them in a circular alignment from original center
        else
        {
            // The first child goes straight up by the separation and the others are rotated 120
            // and 240 degrees. With separation 1.8 that gives offsets (0, 1.8), (-1.56, -0.9) and
            // (1.56, -0.9).
            Vector3         offsetLoc = new Vector3( 0, ballPresentSpawnSeparation, 0 );
            Vector3         offsetLoc2 = new Vector3( presentLoc.x - offsetLoc.y*sin120,
                                            presentLoc.y + offsetLoc.y*cos120, 0 );
            Vector3         offsetLoc3 = new Vector3( presentLoc.x - offsetLoc.y*sin240, 
                                            presentLoc.y + offsetLoc.y*cos240, 0 );
                                            
            // The top child is forced red for a start present. It is the only one of the three
            // that can be red in that case.
            AddNewBallFromPresent( offsetLoc.x + presentLoc.x, offsetLoc.y + presentLoc.y,
                                   scale, theLevel,
                                   isLevelStartObject, true );
            // These two children are never red for a start present. Otherwise they roll
            // percentRed.
            AddNewBallFromPresent( offsetLoc2.x, offsetLoc2.y, scale, theLevel,
                                   false, !isLevelStartObject );
            AddNewBallFromPresent( offsetLoc3.x, offsetLoc3.y, scale, theLevel,
                                   false, !isLevelStartObject );
        }
    }
	
	//----------------------------------------------------------------
	private void AddNewBallFromPresent(	float xLoc, float yLoc, float scale, BallLevelData theLevel,
										bool forceRed, bool allowRed )
	{
		// Spawns one normal-sized ball at a fixed spot without checking for free space. forceRed
		// only has an effect when allowRed is true.
		BallObject 		protoToUse = protoBall1;
		int indexHighlight = GetRandHighlightIndex();
        SpriteRenderer highlightSprite = protoBallHighlights[indexHighlight];
        
        float   percentRed = theLevel.percentRed;
        float   randRed = UnityEngine.Random.Range( 0f, 1f );

        if ( allowRed && ( randRed <= percentRed || forceRed ) )
        {
            // Add a Red one - position randomly close to the original
            BallObject  redBall = AddNewBall( protoToUse, 
                                xLoc, yLoc, scale,
                                theLevel.redColor, theLevel.redBlinkColor, 
                                highlightSprite, theLevel.ballLifetime );
            redBall.isRed = true;
            // Moving the shrink time as well keeps the red's missed-red deadline in step with its
            // longer life.
            redBall.timeMaxLife += ballSpawnFromPresentBonusLife;
            redBall.timeToStartShrinking += ballSpawnFromPresentBonusLife;
        }
        else
        {
            // Pick some color
            int curColor = UnityEngine.Random.Range( 0, theLevel.numColors );
            BallObject  nonRedBall = AddNewBall( protoToUse, 
                                    xLoc, yLoc, scale,
                                    colorList[curColor], theLevel.redBlinkColor, 
                                    highlightSprite, theLevel.ballLifetime );
           // Non-reds only get the longer life. Their shrink time has no effect on losing.
           nonRedBall.timeMaxLife += ballSpawnFromPresentBonusLife;
        }
        
        // Play spawning sound effect
        int     which = UnityEngine.Random.Range( 0, audioSpawningSounds.Length );
        GameManager.Inst().audioSourceDefault.PlayOneShot( audioSpawningSounds[which] ); 
	}

    //----------------------------------------------------------------
    // Checks locations + 4 sub-locations for safety, uses a global (safe)
    // increment to pull pseudo-random safe locations.  Increment 
    // wraps around the screen so we don't go to outside the playfield...
    //
    public bool FindSafeLocForNewBall( ref float xLoc, ref float yLoc )
    {
        // Makes up to three attempts and stops at the first spot whose four corner probes are all
        // free.
        bool    found = false;
        for ( int tries = 0; tries < 3 && !found; tries++ )
        {
            // Advance the spawn indices...
            ballSpawnLastX += UnityEngine.Random.Range( 1, ballSpawnNumUnitsX-1 );
            ballSpawnLastX %= (ballSpawnNumUnitsX+1);
            ballSpawnLastY += UnityEngine.Random.Range( 1, ballSpawnNumUnitsY-1 );
            ballSpawnLastY %= (ballSpawnNumUnitsY+1);
            xLoc = -ballSpawnMaxXRange + 2*ballSpawnMaxXRange*( (float)ballSpawnLastX/(float)ballSpawnNumUnitsX );
            yLoc = -ballSpawnMaxYRange + 2*ballSpawnMaxYRange*( (float)ballSpawnLastY/(float)ballSpawnNumUnitsY );

            // If this test fails to find a safe location loop around
            if ( IsSafeLocation( xLoc-ballCheckRadius, yLoc-ballCheckRadius ) &&
                 IsSafeLocation( xLoc-ballCheckRadius, yLoc+ballCheckRadius ) &&
                 IsSafeLocation( xLoc+ballCheckRadius, yLoc-ballCheckRadius ) &&
                 IsSafeLocation( xLoc+ballCheckRadius, yLoc+ballCheckRadius ) )
            {
                found = true;
            }
        }
        // On failure, xLoc and yLoc still hold the last candidate. AddNewBall returns before using
        // them.
        return found;
    }
    
    //----------------------------------------------------------------
    public bool IsSafeLocation( float xLoc, float yLoc )
    {
        // A point is unsafe only if it lies inside a collider tagged as a ball. Any other collider
        // there is ignored.
        bool    safe = true;
        Vector2 sourceLoc = new Vector2( xLoc, yLoc );
        // Get all the balls here...
        Collider2D[] colliders = Physics2D.OverlapPointAll( sourceLoc );
        // ITerate results
        foreach ( Collider2D s in colliders )
        {
            // Test for collision with balls that are on, or punch boxes (presents)
            if ( s.tag == MeUtils.TAG_XMAS_BALL )
            {
                safe = false;
                break;
            }
        }
        return safe;
    }

    //----------------------------------------------------------------
   public bool AddNewBall() 
    {
        // Spawns one timed ball at a free grid spot. It returns false without spawning if no spot
        // is found, so DoUpdate keeps the spawn timer running.
        BallLevelData   theLevel = levelData[currentLevelNumber-1];
        int             curColor = UnityEngine.Random.Range( 0, theLevel.numColors );
        int		        indexHighlight = GetRandHighlightIndex();

        // Check if a new ball even needs to be created, starting position safe
        float   xLoc = 0, yLoc = 0; 
        bool    found = FindSafeLocForNewBall( ref xLoc, ref yLoc );
        if ( !found )
        {
            return false;
        }

        // Create a new ball - re-init into safe location (or teleport should?)
        float   percentRed = theLevel.percentRed;
        float   randRed = UnityEngine.Random.Range( 0f, 1f );
        float   randScale = UnityEngine.Random.Range( ballScaleMin, ballScaleMax );
        BallObject  protoToUse = protoBall1;
        SpriteRenderer highlightSprite = protoBallHighlights[indexHighlight];
        
        // Present chance is zeroed when the level disallows presents, so every spawn is then a
        // normal ball.
        float   chanceForPresentSpawn = (theLevel.chanceForPresents * ( theLevel.allowPresents ? 1:0 ));
        float   totalForNormal = ballChanceForNormal;
        float   total = chanceForPresentSpawn + totalForNormal;
        
        // Use total as 1, make percentages from there to define ranges.
        float   ballType = UnityEngine.Random.Range( 0, total );
        bool    isPresent = false;
        
        // Check if it's gonna be a present
        if ( ballType < chanceForPresentSpawn )
        {
            protoToUse = protoPresent1;
            highlightSprite = protoPresentHighlight;
            isPresent = true;
        }
        // Skip full normal spawns and 100% red goes here...
        else
        {
        }
        
        // Red ball, deal with it appropriately
        if ( randRed <= percentRed )
        {
            BallObject  redBall = AddNewBall( protoToUse, xLoc, yLoc, randScale,
                                    theLevel.redColor, theLevel.redBlinkColor, 
                                    highlightSprite, theLevel.ballLifetime );
            redBall.isRed = true;
            // If it's a present mark it...
            redBall.isPresent = isPresent;
            if ( isPresent )
            {
                // Can toggle back and forth...
                redBall.numTapsToSmash = 2;
                
                // Choose from the spawn range...
                redBall.numToSpawnFromPresent = 1 + UnityEngine.Random.Range( 0, theLevel.maxNumSpawnsFromPresents );
            }
        }
        else
        {
            BallObject  nonRedBall = AddNewBall( protoToUse, xLoc, yLoc, randScale,
                                    colorList[curColor], theLevel.redBlinkColor, 
                                    highlightSprite, theLevel.ballLifetime );
            nonRedBall.isRed = false;
        }
        
        // Play spawning sound effect
        int     which = UnityEngine.Random.Range( 0, audioSpawningSounds.Length );
        GameManager.Inst().audioSourceDefault.PlayOneShot( audioSpawningSounds[which] );

        return true;
    }

    //----------------------------------------------------------------
	public BallObject AddNewBall( BallObject prototype, 
					float x, float y, float size, 
					Color theColor, Color theBlinkColor, SpriteRenderer highlightSprite,
					float maxLifeTime )
	{
		// Keeps the prototype's z so pooled and new balls share its depth.
		Vector3		startPosition = new Vector3( x, y, prototype.transform.position.z );
		
		// First try to find one in the active list
		BallObject ballObj = null;
		if ( ballsPool.Count > 0 )
		{
			// Pooled balls are taken from the front and only moved. New ones are cloned under
			// poolParentBalls and set up once.
			ballObj = ballsPool[0];
			ballsPool.Remove( ballObj );
			ballObj.transform.position = startPosition;
		}
		// Otherwise let's create a new one
		else
		{
			// Instantiate clones of all my prototype files
			ballObj = Instantiate(prototype, startPosition, Quaternion.identity) as BallObject;
			// The number suffix is the count of balls that exist so far, so each clone gets a
			// different name.
			ballObj.displayNameBase = ballObj.displayNameBase + " " + (ballsActive.Count + ballsPool.Count);
			ballObj.transform.parent = poolParentBalls;
            ballObj.SetupPrefab();
		}
		// CloneAndReset runs before the assignments below, so those assignments override whatever
		// it copies from the prototype.
		ballObj.CloneAndReset( prototype );
        ballObj.targetSize = size;
        
		// A negative lifetime such as -999 marks the ball as never dying, which disables both the
		// reaping and the missed-red checks. For lifetime 3, shrinking starts at 2.85 and blinking
		// at 2.3.
		ballObj.timeNeverDie = maxLifeTime < 0;
		ballObj.timeMaxLife = maxLifeTime;
		ballObj.timeForBounceIn = 0.4f;
		ballObj.timeToStartShrinking = maxLifeTime * 0.95f;
		ballObj.timeToStartBlinking = maxLifeTime - ballTimeToBlinkReds;
		// Score is taken from the current level when the ball is spawned.
		ballObj.explodeValue = levelData[currentLevelNumber-1].scorePerObj;
		ballObj.isLevelStartObject = false;
		
		// Set unique details
		ballObj.myColor = theColor;
		ballObj.myBlinkColor = theBlinkColor;
        ballObj.mySpriteHighlight = highlightSprite;

		ballObj.mySprite.sprite = prototype.mySprite.sprite;
		// The highlight sprite's texture becomes the mask, so the highlight must be assigned
		// before this line.
		ballObj.mySprite.material.SetTexture( "_MaskTex", ballObj.mySpriteHighlight.sprite.texture );
		
		ballObj.mySprite.material.SetColor( "_Color", ballObj.myColor );
		ballObj.mySprite.material.SetFloat( "_FinalAlpha", 1f );	
		// Set to just RGB contribution
		ballObj.mySprite.material.SetFloat( "_ColorWeight", 0 );	
		
        // The " - ON" suffix pairs with the " - off" set when the ball is pooled.
        ballObj.gameObject.name = ballObj.displayNameBase + " - ON";
        
		// ORDER!  Render in order of age so new ones are above
        ballsActive.Add( ballObj );
		
        return ballObj;
    }

    //------------------------------------------------ 
    public void SavePlayerPrefs()
    {
    }
    
    //------------------------------------------------ 
    public void LoadPrefsAndReconfigure()
    {
        // Sets up the prototype, then pre-fills the pool with disabled clones so early spawns can
        // reuse them instead of instantiating.
        protoBall1.SetupPrefab();

        //
        // Copy prototype balls into pool
        for ( int i = 0; i < poolInitialCount; i++ )
        {
			// Clones start at the origin. AddNewBall moves them to their spawn spot when they are
			// taken from the pool.
			BallObject ballObj = Instantiate(protoBall1, Vector3.zero, Quaternion.identity) as BallObject;  
			ballObj.displayNameBase = ballObj.displayNameBase + " " + (ballsActive.Count + ballsPool.Count);
			ballObj.isEnabled = false;
			ballObj.transform.parent = poolParentBalls;
            ballObj.SetupPrefab();
            ballsPool.Add( ballObj );
        }
    }
}
