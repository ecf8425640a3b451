/*
 * Five plain data structs, one per kind of explosion piece, each holding an index pair and Vector3
 * start and target positions. The glass piece keeps all four corners. The reform and particle
 * pieces keep a top-left corner, a bottom-right offset and a random target. ExplodeUnit and
 * ExplosiveUIUnit keep only a top-left corner, and ExplodeUnit adds a velocity. Nothing here
 * computes: the effects that own the arrays write and read every field.
 */
using UnityEngine;

// One piece of an explosion effect each. The effects fill arrays of these in place, so they are
// structs.

public struct ExplodeAndReformUnit
{
	public int topLeftIndex;
	public int index;
	public int playAnimationMode;
	public Vector3 startTopLeftPos;
	public Vector3 startBotRightDeltaPos;
	public Vector3 targetTopLeftPos;
	public Vector3 targetBotRightDeltaPos;
	public Vector3 randTargetTopLeftPos;
	public float targetPercentTravelTime;
}

public struct ExplodeParticleData
{
	public int topLeftIndex;
	public int index;
	public int playAnimationMode;
	public Vector3 startTopLeftPos;
	public Vector3 startBotRightDeltaPos;
	public Vector3 targetTopLeftPos;
	public Vector3 targetBotRightDeltaPos;
	public Vector3 randTargetTopLeftPos;
	public float targetPercentTravelTime;
}

public struct ExplodeGlassUnit
{
	public int topLeftIndex;
	public int index;
	public Vector3 startTopLeftPos;
	public Vector3 startTopRightPos;
	public Vector3 startBotLeftPos;
	public Vector3 startBotRightPos;
	public Vector3 targetTopLeftPos;
	public Vector3 targetTopRightPos;
	public Vector3 targetBotLeftPos;
	public Vector3 targetBotRightPos;
	public float targetPercentTravelTime;
}

public struct ExplodeUnit
{
	public int topLeftIndex;
	public int index;
	public Vector3 startTopLeftPos;
	public Vector3 targetTopLeftPos;
	public Vector3 velocity;
}

public struct ExplosiveUIUnit
{
	public int topLeftIndex;
	public int index;
	public Vector3 startTopLeftPos;
	public Vector3 targetTopLeftPos;
}
