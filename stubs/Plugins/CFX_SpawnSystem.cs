// Stand-in for the Cartoon FX spawn system (CFX_SpawnSystem): a small pool of effect instances so
// the game's scripts run without the plugin. An instance is free when it is inactive or its
// particle system has stopped playing.
using System.Collections.Generic;
using UnityEngine;

public static class CFX_SpawnSystem
{
	private static readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

	public static GameObject GetNextObject( GameObject prefab, bool activate )
	{
		List<GameObject> pool;
		if( !pools.TryGetValue( prefab, out pool ) )
		{
			pool = new List<GameObject>();
			pools[ prefab ] = pool;
		}
		pool.RemoveAll( instance => instance == null );

		GameObject next = pool.Find( IsFree );
		if( next == null )
		{
			next = Object.Instantiate( prefab, prefab.transform.position, Quaternion.identity ) as GameObject;
			pool.Add( next );
		}
		if( activate )
		{
			next.SetActive( true );
		}
		return next;
	}

	private static bool IsFree( GameObject instance )
	{
		if( !instance.activeSelf )
		{
			return true;
		}
		ParticleSystem particles = instance.GetComponent<ParticleSystem>();
		return particles != null && !particles.isPlaying;
	}
}
