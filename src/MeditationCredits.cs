/*
 * Credits chapter that uses MeditationBase's behaviour without changes.
 */
using UnityEngine;

public class MeditationCredits : MeditationBase
{
}
