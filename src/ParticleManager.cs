/*
 * Launches weighted-random fireworks while GameManager's happy-juice mode is active. Start totals
 * the per-prefab weights, which must pair one-to-one with the prefabs. DoFixedUpdate drains a
 * spawn countdown at a speed set by the remaining happy-juice time. When the countdown runs out, a
 * prefab is picked by weight, an instance is taken from CFX_SpawnSystem, and it is placed around
 * flatPlane and played.
 */
using UnityEngine;

public class ParticleManager : MonoBehaviour 
{
    #region simple vars
    public GameObject[] fireworksPrefabs;
    public float[] fireworksWeightedChance;
    int numPrefabs;
    float totalWeightedChance;


    public float[] pseudoRandomDelayBetween;
    int curPseudoRandomIndex = 0;

    public Transform flatPlane;
    public float randomDelayMod = 0.2f;
    float nextSpawnCountdown = 0.5f;

    public float xSpawnMinPercent = 0.1f;
    public float xSpawnMaxPercent = 0.4f;

    public float ySpawnMinPercent = 0.3f;
    public float ySpawnMaxPercent = 0.8f;

    public GameObject levelUpParticle;

    public float finaleLeadupCountdownMultiplier = 4.0f;

    public float finaleCountdownMultiplier = 10.0f;
    public float normalMultiplier = 0.5f;


    public float finaleTime = 12.0f;
    public float finaleLeadUpTime = 7.0f;
    #endregion

    //--------------------------------------------------------------
    void Start() 
    {
        int numPrefabsTest = fireworksPrefabs.Length;
        int numWeights = fireworksWeightedChance.Length;

        if (numWeights != numPrefabsTest)
        {
            Debug.LogError("ERROR - Number of fireworks ["+numPrefabsTest+"] should match number Weights["+numWeights+"]");
            // On a mismatch numPrefabs stays 0, so GetAvailableParticle never picks a prefab and
            // no fireworks spawn.
            return;
        }

        totalWeightedChance = 0;
        numPrefabs = numPrefabsTest;
        for (int i = 0; i < numPrefabs; ++i)
        {
            totalWeightedChance += fireworksWeightedChance[i];
        }
    }


    //--------------------------------------------------------------
	public void DoFixedUpdate( float deltaTime )
	{
        GameManager gm = GameManager.Inst();
        if (gm.happyJuiceIsActive)
        {
            // The multiplier scales how fast the delay passes. At 10x, a delay of 0.5 passes in
            // 0.05 seconds; at the normal 0.5x, it takes 1 second.
            if (gm.happyJuiceCountdownTimer < finaleTime)
            {
                nextSpawnCountdown -= deltaTime * finaleCountdownMultiplier;
            }
            else if (gm.happyJuiceCountdownTimer < finaleLeadUpTime)
            {
                nextSpawnCountdown -= deltaTime * finaleLeadupCountdownMultiplier;
            }
            else
            {
                nextSpawnCountdown -= deltaTime * normalMultiplier;
            }

            if (nextSpawnCountdown <= 0.0f)
            {
                ParticleSystem curParticle = GetAvailableParticle();
                if (curParticle != null)
                {
                    // Each axis is 10 units times a random fraction of its range, with a random
                    // sign. An x fraction of 0.25 puts the firework 2.5 units left or right of
                    // flatPlane.
                    float posX = 10.0f * Random.Range(xSpawnMinPercent, xSpawnMaxPercent) * (Random.Range(0.0f, 1.0f) < 0.5f ? 1.0f : -1.0f);
                    float posY = 10.0f * Random.Range(ySpawnMinPercent, ySpawnMaxPercent) * (Random.Range(0.0f, 1.0f) < 0.5f ? 1.0f : -1.0f);
                    curParticle.transform.position = new Vector3(posX + flatPlane.position.x, posY + flatPlane.position.y, curParticle.transform.position.z);

                    curParticle.Play();

                    // The next delay cycles through the table, plus jitter. If no particle was
                    // available, the countdown stays at or below zero and the spawn is retried on
                    // the next step.
                    nextSpawnCountdown = pseudoRandomDelayBetween[curPseudoRandomIndex] + Random.Range(-0.05f, randomDelayMod);
                    curPseudoRandomIndex = (curPseudoRandomIndex + 1) % pseudoRandomDelayBetween.Length;
                }

            }
        }
    }

    //--------------------------------------------------------------
    ParticleSystem GetAvailableParticle()
    {
        ParticleSystem returnParticle = null;

        // Weighted pick by running sum. With weights 1 and 3, the total is 4, so a roll of 2.5
        // passes the first tally of 1 and selects the second prefab.
        float randomIndex = Random.Range(0.0f, totalWeightedChance);
        float totalTally = 0.0f;

        GameObject usePrefab = null;
        for (int i = 0; i < numPrefabs; ++i)
        {
            totalTally += fireworksWeightedChance[i];
            if (randomIndex < totalTally)
            {
                usePrefab = fireworksPrefabs[i];
                break;
            }
        }
        
        if (usePrefab != null)
        {
            GameObject fwAvailable = CFX_SpawnSystem.GetNextObject(usePrefab, true);
            if (fwAvailable != null)
            {
                returnParticle = fwAvailable.GetComponent<ParticleSystem>();
            }
        }

        return returnParticle;
    }

    //--------------------------------------------------------------
    public void ShowLevelUpParticle()
    {
        var emitter = levelUpParticle.GetComponent<ParticleSystem>();
        emitter.Play();
    }


    //--------------------------------------------------------------
    public void TestSpawn()
    {
    }
}
