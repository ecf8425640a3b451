using System;
using UnityEngine;

/// <summary>
/// Serializable so per-level values can be edited in the inspector.
/// </summary>
[System.Serializable]
public class BallLevelData {
	public float ballLifetime = 1.0f;
	public float timeWarmupDelay;
	public float spawnTimeMin;
	public float spawnTimeMax;
	
	// This is when we've spawned enough of our objects.  We'll stop spawing and wait a little bit then
	// end the level.
	public int numSmashesToEndLevel = 10;
	
	// How many times we'll spawn a red ball if our present's random # generator "hits" -- this makes
	// it so that you can get a lot of red balls in a row -- see SpawnBall for more info;
	public int maxNumSpawnsFromPresents = 2;
	
	// how long we sit after spawning the last red ball before transitioning states.
	public float endOfLevelDelay = 1;
	
	public int numColors;
	public Color redColor;
	public Color redBlinkColor = Color.yellow;
	public Color backgroundColor;
	public float percentRed;
	public float chanceForPresents = 0.2f;
	public float scorePerObj = 1;
	public bool isShowPresentAtLevelStart;
	public bool allowPresents;
	
	public ParticleSystem myParticleSystem;
	
	[HideInInspector]
	public float timeCurLifetime;
 	
	[HideInInspector]
	public float timeTotalLifetime;

	[HideInInspector]
	public float timeUntilNextSpawn;
	
	[HideInInspector]
	public float timeWhenToStopSpawning;

	[HideInInspector]
	public bool isInitialized;
	
	[HideInInspector]
	public bool isWaitingForPlayerStart;

	private float timeSpawningDuration = 999999.0f;
	
	// INTIALIZATION
	public void OnChangedLevel( float newTimeUntilFirstSpawn ) {
				
		// Only the first call after Reset takes effect. Later calls keep the old first-spawn time.
		if ( !isInitialized ) {
			isInitialized = true;
			isWaitingForPlayerStart = true;
			
			timeCurLifetime = 0.0f;
			
			// Spawn endlessly.
			timeSpawningDuration = 999999.0f;
	
			// For example, warmup 2 and delay 1 give a total of 1000002 and a stop time of
			// 1000001, so spawning effectively never stops.
			timeTotalLifetime = timeSpawningDuration + timeWarmupDelay + endOfLevelDelay;
			timeWhenToStopSpawning = timeTotalLifetime - endOfLevelDelay;
				
			timeUntilNextSpawn = newTimeUntilFirstSpawn;
		}
	}
	 
	public void ComputeNextSpawnTime() {
		timeUntilNextSpawn = UnityEngine.Random.Range( spawnTimeMin, spawnTimeMax );
	}
	
	// RESTART INIT
	public void Reset() {
		// timeUntilNextSpawn is left as is; the next OnChangedLevel sets it.
		isInitialized = false;
		isWaitingForPlayerStart = false;
		timeCurLifetime = 0.0f;
	}
}
