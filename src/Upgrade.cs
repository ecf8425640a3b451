using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Per-upgrade state for one menu item: cost and value per rank, level and tap unlock rules,
/// display text and the saved rank. Ranks count from 0, so numTimesUpgraded is the index into the
/// cost and value arrays.
/// </summary>
public class Upgrade  : MonoBehaviour {

	public enum MenuType
	{
		TAPS = 0,
		AUTO,
		OFFLINE,
		SPECIAL,
	};

	public enum UpgradeType
	{
		UNKNOWN = 0,

		//taps

		TAP	= 1,
		TAP_PLUS_WWW = 2,
		TAP_PLUS_PERCENT = 3,
		MAX_SPEED_MULTIPLIER = 4,
		TAP_BIGGER_TAP_AREA = 5,
		SPEED_MULTIPLIER_DOUBLER = 6,

		// offline

		BLISS_DURATION = 10,
		BLISS_FREQ = 11,
		BLISS_MULTIPLIER = 12,

		MINIGAME_PLUS_DURATION = 15,
		MINIGAME_FREQ = 16,
		MINIGAME_MULTIPLIER = 17,
		MINIGAME_ALLOW_ANYTIME = 18,

		// global
		GLOBAL_PLUS_PERCENT = 20,

		GLOBAL_PLUS_NEAR_MISS = 21,
		// auto

		AUTO_MULTIPLIER = 25,

		// special - just stuff that doesn't fit into others right now

		SPECIAL_RESET_ALL = 30,
		SPECIAL_PURCHASE_TOKENS1 = 31,
		SPECIAL_PURCHASE_TOKENS2 = 32,
		SPECIAL_PURCHASE_TOKENS3 = 33,
		SPECIAL_PURCHASE_TOKENS4 = 34,
		SPECIAL_BOOSTS_1 = 35,
		SPECIAL_BOOSTS_3_PACK = 36,
		SPECIAL_BOOSTS_9_PACK = 37,
		SPECIAL_DOUBLE_INSTANT = 38,
		SPECIAL_HAPPY_INFUSION = 39,
		SPECIAL_REVIEW_BUTTON = 40,
		SPECIAL_FREE_BOOSTS = 41,
		SPECIAL_BOOSTS_EXTRAMULT_1 = 45,
		SPECIAL_BOOSTS_EXTRAMULT_2 = 46,
		SPECIAL_BOOSTS_EXTRATIME_1 = 47,
		SPECIAL_BOOSTS_EXTRATIME_2 = 48,
		SPECIAL_BOOSTS_EXTRATIME_3 = 49,
		SPECIAL_BOOSTS_EXTRAMULT_3 = 50,

		TOKENS_FROM_TAPS_1 = 60,
		TOKENS_FROM_TAPS_2 = 61,
		TOKENS_FROM_BLISS_1 = 62,
		TOKENS_FROM_BLISS_2 = 63,
		TOKENS_FROM_MINIGAME_1 = 64,
		TOKENS_FROM_MINIGAME_2 = 65,
		SPECIAL_WIN_THE_GAME = 100,

		// autos
		WWW_AUTO_1 = 1000,
		WWW_AUTO_2 = 1001,
		WWW_AUTO_3 = 1002,
		WWW_AUTO_4 = 1003,
		WWW_AUTO_5 = 1004,
		WWW_AUTO_6 = 1005,
		WWW_AUTO_7 = 1006,
		WWW_AUTO_8 = 1007,
		WWW_AUTO_9 = 1008,
		WWW_AUTO_10 = 1009,
		WWW_AUTO_11 = 1010,
		WWW_AUTO_12 = 1011,
		WWW_AUTO_13 = 1012,
		WWW_AUTO_14 = 1013,
		WWW_AUTO_15 = 1014,
		WWW_AUTO_16 = 1015,
		WWW_AUTO_17 = 1016,
		WWW_AUTO_18 = 1017,
		WWW_AUTO_19 = 1018,
		WWW_AUTO_20 = 1019,
		WWW_AUTO_21 = 1020,
		WWW_AUTO_22 = 1021,
		WWW_AUTO_23 = 1022,
		WWW_AUTO_24 = 1023,
		WWW_AUTO_25 = 1024,
		WWW_AUTO_26 = 1025,
		WWW_AUTO_27 = 1026,
		WWW_AUTO_28 = 1027,
		WWW_AUTO_29 = 1028,
		WWW_AUTO_30 = 1029,
	};

	public enum CostType
	{
		NORMAL = 0,		//costs are in dreams
		USES_TOKENS,		//costs are in app tokens
		IAP, 				//buy with real money via IAP
		NO_COST,
	};

	public enum HowValueIncreasesPastArray
	{
		ORIGINAL_PERCENT_BASED = 0, 	// just multiply previous value by fixed percentage
		STRAIGHT_ADDITION,				// take the last value and increase by a fixed amount to prevent exponential growth
		PECENT_OF_TAPMAIN, 				// cost based on corresponding cost(s) of TAP - when using this cost type, you need to set costTapReferenceRank and costPercentOfTapCost fields
		MAIN_TAP_UPGRADE,				// same as WWW_AUTO_XXX behavior, maps to 20s, 30s, 40s, 50s
	};

#region Public Vars

	public string preferenceSuffix = "SET_ME";
	public string displayNameBase = "Upgrade";
	public string displayDescBase = "More!";
	public string displayDescFirstString = string.Empty;

	// uses displayName -> more specific description to show in UI
	[HideInInspector]
	public string displayNameCur = string.Empty;
	[HideInInspector]
	public string displayDescCur = string.Empty;

	public MenuType myMenuType;
	public CostType myCostType;
	public UpgradeType myType;

	public Sprite iconSprite;

	// is it unlocked; does it show up in Upgrade Menu?
	public bool isUnlocked;

	// is it new; so user wants to know whether it was purchased or not
	public bool isNew = true;

	// is the next rank upgrade available?
	public bool isNextRankAvailable;

	// is it the max rank?
	public bool isCapped;

	// show capped test, ignored if not capped
	public bool isShowCappedText;

	// only 1? then show XX instead
	public bool isShowXXMult = true;

	// the max times you can "upgrade" - usually it's 1ForFree, 2ForFree, ... ?ForFree followed by 1ForBoost, 2ForBoost, ... 50ForBoost
	// not: some upgrades do not do 50 + xForBoost ie can only upgrade several times - this allows this
	public int maxTimesUpgradable = 1;

	// is it a consumable (such as powerup boost) vs. keepable permanent upgrade - controls whether it resets after minigame/finish
	public bool isConsumableBehavior;

	// use once when when karma resets and then turn off
	[HideInInspector]
	public bool isPurchasedBeforeKarmaReset;

	//whether or not this is available for 50% off after karma reset
	public bool isCanBeDiscountedWithKarmaReset;

	// how many times has the user upgraded this (effects cost & value)
	public int numTimesUpgraded;

	// current value - can be percent bonus, WWW award amount, extra taps - depends on type - empty if capped
	public double curValue;

	// next value - can be percent bonus, WWW award amount, extra taps - depends on type
	public double nextValue;

	// baseline value (for WWW increments - purpose is so it calc and store & not recalc & loss of precision from multiplications & pows etc)
	public double baseAutoValue;

	// values array is contents until you flow past the end of this array so that you don't have to fill it out infinitely...
	public double [] values;

	// for extreme cases you can have: value[4] = ZZZZ (last value), then value[5] = HowValueIncreasesPastPastArray(ZZZZ, percentIncreasePerRank, 0), etc.
	public double valuePercentIncreasePerRankPastValues;

	// how it increases past array contents
	public HowValueIncreasesPastArray howValueIncreases;

	public int[] costTapReferenceRank;
	public float[] costPercentOfTapCost;

	// next cost - calculated so if you can't afford it disable auto uprade button
	[HideInInspector]
	public double nextUpgradeCost;

	// values array is contents until you flow past the end of this array so that you don't have to fill it out infinitely...
	public double [] upgradeCosts;

	// for extreme cases you can have: upgradeCost[4] = ZZZZ (last value), then upgradeCost[5] = HowValueIncreasesPastPastArray(ZZZZ, percentIncreasePerRank, 0), etc.
	public double costPercentIncreasePerRankPastCosts;

	//This is shown on the upgrade icons when a new level is reached
	public string iconTextOverlay = string.Empty;
	public int iconTextFontSize = 30;

	// determine when you can upgrade:
	// ... 1 milestone per InspectorRank?
	// ... e.g. current level = 2, then [0] could be 4, e.g. rank 1
	public int[] levelPreReqPerRank;

	[HideInInspector]
	public int levelReqForNextUpgrade = 100;

	// how much each instance of this upgrade gives to meditation experience
	public float expPerUpgradeRank = 1.0f;

	// if there are more upgrade purchasable ranks than prereqs listed above, then you can add to the last prereq in the list by this multiple amount
	public float levelToAddPerAdditionalRank = 1.0f;

	// instead of showing taps, why not flash a custom unique sound for each upgrade?
	public AudioClip audioUniqueUpgradeSound;

#endregion

#region Hidden Public Vars

	[HideInInspector]
	public bool isAlreadyInUnlockedList = false;

	// IAP details
	public string IAP_currencyCode;
	public string IAP_currencySymbol;
	public string IAP_id;
	public string IAP_price;
	public string IAP_localizedPrice;
	public string IAP_title;
	public int analyticsIntSuffix = 1;

	public Vector3 lastKnownButtonPos;
#endregion

	void Start () {
	}

	/// <summary>
	/// Rebuilds the cost table, then refreshes cost, text and value. A PECENT_OF_TAPMAIN upgrade
	/// reads gg.upgradeTap.upgradeCosts, so the TAP upgrade must be initialized first.
	/// </summary>
	public void InitializeCostsAndValues(){

		List<double> newCosts = new List<double>();
		double prevCost = 0;
		double curCost = 0;
		GameManager gg = GameManager.Inst();
		if (myType == UpgradeType.TAP)
		{
			// TAP always ends up with exactly 70 costs. Only the first 20 authored entries are
			// used; later ranks grow from the previous cost.
			for (int i = 0; i < 70; ++i)
			{
				if (i < upgradeCosts.Length && i < 20)
				{
					curCost = upgradeCosts[i];
				}
				else
				{
					// Growth rate depends on the rank band. For example, i = 26 to 30 uses
					// cost25s, and i = 21 to 25 as well as i = 20 use cost20s. A rate of 1.1 on a
					// previous cost of 1000 gives 1100 before softening.
					if (i>50) curCost = prevCost * gg.cost50sTapPercentGrowth;
					else if (i>40) curCost = prevCost * gg.cost40sTapPercentGrowth;
					else if (i>30) curCost = prevCost * gg.cost30sTapPercentGrowth;
					else if (i>25) curCost = prevCost * gg.cost25sTapPercentGrowth;
					else curCost = prevCost * gg.cost20sTapPercentGrowth;
				}

				// Softening runs on every rank before it is stored, so each later rank grows from
				// the softened value and not the raw product.
				curCost = MeUtils.SoftenBigDoubles(curCost);

				newCosts.Add(curCost);
				prevCost = curCost;
			}
			upgradeCosts = newCosts.ToArray();
		}

		else if (howValueIncreases == HowValueIncreasesPastArray.PECENT_OF_TAPMAIN)
		{
			// The two arrays are paired by index. On a length mismatch the authored upgradeCosts
			// stay unchanged and only an error is logged.
			if (costTapReferenceRank.Length != costPercentOfTapCost.Length)
			{
				Debug.LogError("ERROR - Upgrade["+name+"] has different lengths for costTapReferenceRank["+costTapReferenceRank.Length+
							  "] and costPercentOfTapCost["+costPercentOfTapCost.Length+"]");
			}
			else
			{
				int count = costTapReferenceRank.Length;
				for (int i = 0; i < count; ++i)
				{
					// The reference ranks are 1-based, so rank 1 reads TAP cost index 0. A rank of
					// 0, or one above 70, is out of range. For example, rank 5 with 0.5 gives half
					// of TAP's fifth cost.
					curCost = gg.upgradeTap.upgradeCosts[costTapReferenceRank[i]-1] * costPercentOfTapCost[i];
					curCost = MeUtils.SoftenBigDoubles(curCost);
					newCosts.Add(curCost);
				}
				upgradeCosts = newCosts.ToArray();
			}
		}

		ComputeNextCost();
		ComputeDisplayStrings();
		ComputeCurrentValue();
		UpdateUIValues(); // shows next & cost in UI
	}

	/// <summary>
	/// Clears rank and unlock state for a new-game-plus run. The value is recomputed before the
	/// cost, and the level requirement last, so availability is checked against rank 0.
	/// </summary>
	public void DoKarmaResetGame()
	{
		numTimesUpgraded = 0;
		isUnlocked = false;
		isNew = true;
		isCapped = false;
		isAlreadyInUnlockedList = false;

		// isPurchasedBeforeKarmaReset is left set on purpose, so a discountable token upgrade
		// keeps its half price after the reset.
		ComputeCurrentValue();
		ComputeNextCost();
		ComputeDisplayStrings();
		UpdateUIValues();
		ComputeLevelRequirements (false);
	}

	public void DoAttemptUserUpgrade(UI_UpgradePanel thePanel, AudioClip audioSoundDefaultWhenUpgraded, AudioClip audioSoundWhenCantAfford)
	{
		GameManager gg = GameManager.Inst();

		bool didAfford = false;

		gg.ResetTimeSinceUserAction();

		switch (myCostType)
		{
			case CostType.NORMAL:
				// The score is deducted here, before DoUserUpgraded, so any effect in that call
				// sees the reduced score.
				if (gg.scoreCurrent >= nextUpgradeCost)
				{
					gg.theUI.FlashScoreUpgrading();
					gg.DecrementScoreViaPurchase(nextUpgradeCost);
					didAfford = true;
				}
				break;

			case CostType.USES_TOKENS:
				if (gg.tokensAvailable >= (int)nextUpgradeCost)
				{
					gg.DecrementTokens(nextUpgradeCost);
					didAfford = true;
				}
				break;

			case CostType.IAP:
				didAfford = true;
				break;

			case CostType.NO_COST:
				didAfford = true;
				break;
		};

		if (didAfford)
		{
			bool didUpgrade = DoUserUpgraded (thePanel.uiButton.transform.position);

			// for app token spend try not to double tap upgrades, minigame, etc.
			if (!didUpgrade ||
				myType == UpgradeType.SPECIAL_PURCHASE_TOKENS1 || 
				myType == UpgradeType.SPECIAL_PURCHASE_TOKENS2 ||
				myType == UpgradeType.SPECIAL_PURCHASE_TOKENS3 ||
				myType == UpgradeType.SPECIAL_PURCHASE_TOKENS4){
			}
			else
			if (audioUniqueUpgradeSound != null){
				MeditationManager.GetInstance().uiAudioSource.PlayOneShot(audioUniqueUpgradeSound);
			}
			else
			if (audioSoundDefaultWhenUpgraded != null){
				MeditationManager.GetInstance().uiAudioSource.PlayOneShot(audioSoundDefaultWhenUpgraded);
			}

			// Records the first purchase, which later enables the 50% token discount in
			// ComputeNextCostInternal.
			if (didUpgrade)
			{
				isPurchasedBeforeKarmaReset = true;
			}

			thePanel.UpdateFields(true);
		}
		else 
		{
			if (audioSoundWhenCantAfford != null){
				MeditationManager.GetInstance().uiAudioSource.PlayOneShot(audioSoundWhenCantAfford);
			}
			if (myCostType == CostType.NORMAL)
			{
				gg.theUI.FlashScoreCantAfford();
			}
		}
	}

	/// <summary>
	/// Instant gain scaled from TAP costs at the current level. It reads indices curLevel + 3 and
	/// curLevel + 4, so curLevel must stay at or below 65 for the 70-entry TAP table.
	/// </summary>
	double CalcInfusionValue()
	{
		GameManager gg = GameManager.Inst();
		double cost0 = gg.upgradeTap.upgradeCosts[gg.curLevel + 4];
		double cost1 = gg.upgradeTap.upgradeCosts[gg.curLevel + 3];
		double val = 0;
		if (gg.curLevel >= 29)
		{
			val = cost1; 
		}
		else
		if (gg.curLevel <= 25)
		{
			val = cost0; 
		}
		else
		{
			// This blends linearly from cost0 at level 25 to cost1 at level 29. For example, level
			// 27 gives percentThere 0.5, which is the midpoint.
			double percentThere = 1.0 - ((gg.curLevel - 25.0) / 4.0);
			val = (cost0-cost1) * percentThere + cost1; 
		}

		val *= 1.9;
			
		val = MeUtils.SoftenBigDoubles(val);
		return val;
	}

	/// <summary>
	/// Raises the rank, grants its experience and applies the type's effect. Returns true when
	/// the purchase took effect.
	/// </summary>
	bool DoUserUpgraded(Vector3 buttonPos)
	{
		bool didPurchaseUpgrades = true;
		GameManager gg = GameManager.Inst();

		// Starting over is asked first; the answer comes back in onRestartDialogCloseAndroid.
		if (myType == UpgradeType.SPECIAL_RESET_ALL)
		{
			AndroidDialog dialog = AndroidDialog.Create("Play again?", displayDescCur);
			dialog.addEventListener("complete", onRestartDialogCloseAndroid);
			return false;
		}

		numTimesUpgraded++;
		if (numTimesUpgraded >= maxTimesUpgradable)
		{
			numTimesUpgraded = maxTimesUpgradable;
			isCapped = true;
		}
		ComputeCurrentValue();
		ComputeNextCost();
		ComputeLevelRequirements(false);
		ComputeDisplayStrings();
		UpdateUIValues();
		lastKnownButtonPos = buttonPos;

		gg.AddExpFromUpgrade(expPerUpgradeRank);
		gg.player.DoBigPunchFromUpgrade();

		if (myType >= UpgradeType.WWW_AUTO_1 || myType == UpgradeType.AUTO_MULTIPLIER)
		{
			// The flying text shows what the purchase adds to the income per second.
			double perSecBefore = gg.scoreCurSmilesPerSecond;
			gg.ReCalcAutoWWWValue();
			SpawnPerSecFlyingText(buttonPos, MeUtils.FormatLongNumberString(gg.scoreCurSmilesPerSecond - perSecBefore));
		}

		switch (myType)
		{
			case UpgradeType.BLISS_FREQ:
				gg.DoFirstBlissUpgrade();
				gg.UpdateBlissValues();
				break;
			case UpgradeType.BLISS_DURATION:
			case UpgradeType.BLISS_MULTIPLIER:
				gg.UpdateBlissValues();
				break;
			case UpgradeType.MINIGAME_FREQ:
				gg.DoFirstMinigameUpgrade();
				gg.UpdateMiniValues();
				break;
			case UpgradeType.MINIGAME_ALLOW_ANYTIME:
				gg.DoFirstMinigameAnytimeUpgrade();
				gg.UpdateMiniValues();
				break;
			case UpgradeType.MINIGAME_PLUS_DURATION:
			case UpgradeType.MINIGAME_MULTIPLIER:
				gg.UpdateMiniValues();
				break;
			case UpgradeType.TOKENS_FROM_TAPS_1:
				gg.DoFirstTokensFromTapsUpgrade();
				break;
			case UpgradeType.SPECIAL_BOOSTS_1:
			case UpgradeType.SPECIAL_BOOSTS_3_PACK:
			case UpgradeType.SPECIAL_BOOSTS_9_PACK:
			case UpgradeType.SPECIAL_FREE_BOOSTS:
				gg.AddBoosts(curValue);
				break;
			case UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_1:
			case UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_2:
			case UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_3:
			case UpgradeType.SPECIAL_BOOSTS_EXTRATIME_1:
			case UpgradeType.SPECIAL_BOOSTS_EXTRATIME_2:
			case UpgradeType.SPECIAL_BOOSTS_EXTRATIME_3:
				gg.ReCalcHappyJuiceMultiplier();
				break;
			case UpgradeType.SPECIAL_DOUBLE_INSTANT:
				gg.DoDoubleScore();
				break;
			case UpgradeType.SPECIAL_HAPPY_INFUSION:
				gg.DoHappyInfusion(CalcInfusionValue());
				break;
			case UpgradeType.SPECIAL_REVIEW_BUTTON:
				gg.DoRateButton();
				break;
			case UpgradeType.SPECIAL_WIN_THE_GAME:
				gg.DoWinTheGame();
				break;
		}

		return didPurchaseUpgrades;
	}

	/// <summary>
	/// Called after an IAP token purchase succeeds. The amount granted is curValue, so that value
	/// must already be computed for the current rank.
	/// </summary>
	public void DoCompleteTokenPurchase(AudioClip audioSoundDefaultWhenUpgraded)
	{
		GameManager gg = GameManager.Inst();

		gg.adHasMadeRealPurchaseBefore = true;
		gg.AddTokens(curValue);

		if (audioUniqueUpgradeSound != null){
			MeditationManager.GetInstance().uiAudioSource.PlayOneShot(audioUniqueUpgradeSound);
		}
		else
		if (audioSoundDefaultWhenUpgraded != null){
			MeditationManager.GetInstance().uiAudioSource.PlayOneShot(audioSoundDefaultWhenUpgraded);
		}

		MeUtils.AnalyticsLog("IAP:ANY_COMPLETED");
		MeUtils.AnalyticsLog("IAP:"+analyticsIntSuffix);

		string amtStr = MeUtils.FormatLongNumberString(curValue);
		// Holds back the token counter refresh until the floating text arrives, with 0.25 s of
		// slack.
		gg.theUI.delayUpdateTokensCountdown = gg.floatyManager.floatyUpgradeAnimTime + 0.25f;
		gg.floatyManager.ShowUpgradeText (amtStr, lastKnownButtonPos, gg.theUI.numTokensTextNew.transform.position, iconSprite, FloatyUpgradeText.WhichType.TOKENS);
	}

	public void SpawnPerSecFlyingText(Vector3 buttonPos, string baseAmtStr)
	{
		GameManager gg = GameManager.Inst();

		gg.ReCalcAutoWWWValue();
		gg.theUI.delayUpdatePerSecCountdown = gg.floatyManager.floatyUpgradeAnimTime + 0.25f;
		gg.floatyManager.ShowUpgradeText ("+"+baseAmtStr+" / Sec", buttonPos, gg.theUI.scorePerSecTextNew.transform.position, null, FloatyUpgradeText.WhichType.PER_SEC);
	}

	void DoResetGame()
	{
		GameManager gg = GameManager.Inst();

		gg.DoKarmaResetGame();
	}

	void onRestartDialogClose(CEvent e) 
	{
		(e.dispatcher as IOSDialog).removeEventListener("complete", onRestartDialogClose);

		switch((IOSDialogResult)e.data)
		{
			case IOSDialogResult.YES:
				DoResetGame();
				break;

			case IOSDialogResult.NO:
				break;
		}
	}

	void onRestartDialogCloseAndroid(CEvent e) 
	{
		(e.dispatcher as AndroidDialog).removeEventListener("complete", onRestartDialogCloseAndroid);

		switch((AndroidDialogResult)e.data)
		{
		case AndroidDialogResult.YES:
			DoResetGame();
			break;

		case AndroidDialogResult.NO:
			break;
		}
	}

		// gives total EXP gained for this upgrade based on its current multiplier rank (total EXP = sum(expPerUpgradeRank * i) for i=0 -> upgradeMultiplier rank
	public float CalcTotalExpForAllUpgrades(){

		// start with a set amount of exp
		float exp = 0.0f;
		exp += expPerUpgradeRank * numTimesUpgraded;

		return exp;
	}

	public void UpdateUIValues()
	{
	}

	public void ComputeDisplayStrings(){

		displayNameCur = displayNameBase;

		// Values 1000 and up are the WWW_AUTO types. They need at least one entry in
		// levelPreReqPerRank.
		if (myType >= UpgradeType.WWW_AUTO_1) // autos
		{
			string val = MeUtils.FormatLongNumberString(ComputeAutoValue());

			// Autos unlocked past level 29 show the bare amount, without the "/ Sec" suffix.
			if (levelPreReqPerRank[0] > 29) {
				displayDescCur = displayDescBase + "\n+" + val + string.Empty;
			} else {
				displayDescCur = displayDescBase + "\n+" + val + " / Sec";
			}
		}
		else
		{
			GameManager gg = GameManager.Inst();
		
			switch (myType)
				{
					case UpgradeType.TAP:
						displayDescCur = "+"+MeUtils.FormatLongNumberString(nextValue - curValue) + " Per Tap";
						if (isNextRankAvailable){
							displayDescCur = "Increase TAP to "+MeUtils.FormatLongNumberString(nextValue);
						}
						else{
							displayDescCur = "Current TAP: "+MeUtils.FormatLongNumberString(curValue);
						}
						break;

					case UpgradeType.TAP_PLUS_PERCENT:
					
						if (isNextRankAvailable){
							// Adding 1e-6 before truncating to 2 decimals keeps values like 1.5
							// from showing as 1.49 because of float error. For example, 0.25
							// becomes 1.25X.
							float valN = (int)(((float)(1.0+nextValue+0.000001))*100.0f) / 100.0f;
							displayDescCur = "Increase TAP Multiplier to "+valN+"X";
						}
						else{
							float valC = (int)(((float)(1.0+curValue+0.000001))*100.0f) / 100.0f;
							displayDescCur = "Current TAP Multiplier: "+valC+"X";
						}
						break;

					case UpgradeType.MAX_SPEED_MULTIPLIER:

						if (isNextRankAvailable){
							float valN = (int)(((float)(nextValue+0.000001f))*100.0f) / 100.0f;
							displayDescCur = "Unlock "+valN+"X SPEED Multiplier!";
						}
						else{
							float valC = (int)(((float)(curValue+0.000001f))*100.0f) / 100.0f;
							displayDescCur = "Maximum SPEED Multiplier Is "+valC+"X";
						}
						break;
	
					case UpgradeType.AUTO_MULTIPLIER:

						if (isCapped){
							displayDescCur = "DREAMS Multiplier Is "+curValue+"X";
						}
						else
						if (numTimesUpgraded == 0){
							displayDescCur = "DREAMS will be DOUBLED!";
						}
						else
						if (numTimesUpgraded == 1){
							if (isNextRankAvailable){
								displayDescCur = "DREAMS will be TRIPLED!";
							}
							else{
								displayDescCur = "DREAMS are DOUBLED!";
							}
						}
						else
						if (numTimesUpgraded == 2){
							if (isNextRankAvailable){
								displayDescCur = "Dreams will be QUADRUPLED!";
							}
							else{
								displayDescCur = "DREAMS are TRIPLED!";
							}
						}
						else
						if (numTimesUpgraded == 3){
							if (isNextRankAvailable){
								displayDescCur = "DREAMS will be 5X!";
							}
							else{
								displayDescCur = "DREAMS are QUADRUPLED!";
							}
						}
						else
						{
							displayDescCur = "DREAMS are 5X!";
						}
						break;

					case UpgradeType.SPEED_MULTIPLIER_DOUBLER:

						if (isNextRankAvailable){
							float valN = (int)(((float)(nextValue+0.000001f))*100.0f) / 100.0f;
							displayDescCur = "Increase MAX SPEED Multiplier to "+valN+"X";
						}
						else{
							float valC = (int)(((float)(curValue+0.000001f))*100.0f) / 100.0f;
							displayDescCur = "Current MAX SPEED Multiplier: "+valC+"X";
						}
						break;
				case UpgradeType.TAP_BIGGER_TAP_AREA :

					if (isNextRankAvailable){
							// This shows the value as a whole percent. For example, 0.15 becomes
							// 15%.
							int valN = (int)(((float)(nextValue+0.000001f))*100.0f);
							displayDescCur = "Increase Happy's TAP Area By +"+valN+"%";
						}
						else{
							int valC = (int)(((float)(curValue+0.000001f))*100.0f);
							displayDescCur = "Happy's TAP Area Increased By: "+valC+"%";
						}
						break;

				case UpgradeType.SPECIAL_BOOSTS_EXTRAMULT_1 :

					if (isNextRankAvailable){
							float valN = (int)(((float)(nextValue+0.000001f))*100.0f) / 100.0f;
							displayDescCur = "Increase FIREWORKS Multiplier to "+valN+"X";
						}
						else{
							float valC = (int)(((float)(curValue+0.000001f))*100.0f) / 100.0f;
							displayDescCur = "Current FIREWORKS Multiplier: "+valC+"X";
						}
						break;

				case UpgradeType.SPECIAL_BOOSTS_EXTRATIME_1:

					if (isNextRankAvailable){
									displayDescCur = "Increase FIREWORKS Duration to "+nextValue+" seconds";
								}
								else{
									displayDescCur = "Current FIREWORKS Duration: "+curValue+" seconds";
								}
						break;


				case UpgradeType.BLISS_FREQ :

							if (numTimesUpgraded > 0)
							{ 
								displayDescCur = displayDescBase; 
							}
							else 
							{ 
								displayDescCur = displayDescFirstString; 
							}

							break;

				case UpgradeType.BLISS_DURATION :

									if (isNextRankAvailable){
									displayDescCur = "Increase BLISS Duration to "+nextValue+" seconds";
								}
								else{
									displayDescCur = "Current BLISS Duration: "+curValue+" seconds";
								}

									break;

				case UpgradeType.BLISS_MULTIPLIER :
								if (isNextRankAvailable){
										float valN = (int)(((float)(nextValue+0.000001f))*100.0f) / 100.0f;
										displayDescCur = "Increase BLISS Multiplier to "+valN+"X";
									}
									else{
										float valC = (int)(((float)(curValue+0.000001f))*100.0f) / 100.0f;
										displayDescCur = "Current BLISS Multiplier: "+valC+"X";
									}
									break;

				case UpgradeType.MINIGAME_FREQ :
						if (numTimesUpgraded > 0)
						{ 
							displayDescCur = displayDescBase; 
						}
						else 
						{ 
							displayDescCur = displayDescFirstString; 
						}
						break;

				case UpgradeType.MINIGAME_PLUS_DURATION :

							if (isNextRankAvailable){
									displayDescCur = "Increase OPPORTUNITY Duration to "+nextValue+" seconds";
								}
								else{
									displayDescCur = "Current OPPORTUNITY Duration: "+curValue+" seconds";
								}

						break;

				case UpgradeType.MINIGAME_MULTIPLIER:

							if (isNextRankAvailable){
									float valN = (int)((((float)nextValue)+0.000001f)*100.0f) / 100.0f;
									displayDescCur = "Increase OPPORTUNITY Multiplier to "+valN+"X";
								}
								else{
									float valC = (int)((((float)curValue)+0.000001f)*100.0f) / 100.0f;
									displayDescCur = "Current OPPORTUNITY Multiplier: "+valC+"X";
								}
								break;

				case UpgradeType.SPECIAL_BOOSTS_1:
				case UpgradeType.SPECIAL_BOOSTS_3_PACK:
				case UpgradeType.SPECIAL_BOOSTS_9_PACK:
					displayDescCur = gg.happyJuiceMultiplier+"X TAPS for "+(int)(gg.happyJuiceDuration)+" Seconds ...\n\n"+displayDescBase;
					break;

				case UpgradeType.SPECIAL_DOUBLE_INSTANT:
					displayDescCur = "Double Instantly! Gain +"+MeUtils.FormatLongNumberString(gg.scoreCurrent);
					break;

				case UpgradeType.SPECIAL_HAPPY_INFUSION:
					displayDescCur = "Instantly Gain +"+MeUtils.FormatLongNumberString(CalcInfusionValue());
					break;

				case UpgradeType.SPECIAL_RESET_ALL :
					// Rounds the karma bonus up to the next whole multiplier. For example, 2.3
					// becomes 3X.
					int nextKarma = (int)(gg.CalcNextKarmaBonus()+1.001f);
								displayDescCur = "Play again? Start over with a "+nextKarma+"X Karma Bonus.";
								break;

				case UpgradeType.GLOBAL_PLUS_PERCENT :
							int percentVal = (int)(nextValue * 100);

							if (numTimesUpgraded > 0 || displayDescFirstString == string.Empty){
								displayDescCur = displayDescBase + " " + percentVal + "%.";
							}
							else{
								displayDescCur = displayDescFirstString + " " + percentVal + "%.";
							}
					
							break;

			default:
				if (numTimesUpgraded == 0 && displayDescFirstString != string.Empty)
				{
					displayDescCur = displayDescFirstString;
				}
				else
				{
					displayDescCur = displayDescBase;
				}
				break;
			
			}
		}
	}

	/// <summary>
	/// Past the authored list, each extra rank adds levelToAddPerAdditionalRank to the last
	/// prerequisite. For example, a list of [2,5] at rank 3 gives diff 2, so 5 + 2×1.0 = 7. The
	/// list must not be empty.
	/// </summary>
	public void ComputeLevelRequirements(bool isInitializing){

		int numLevelPreReqs = levelPreReqPerRank.Length;
		if (numTimesUpgraded < numLevelPreReqs)
		{
			// normal
			levelReqForNextUpgrade = levelPreReqPerRank[numTimesUpgraded];
		}
		else
		{
			int diff = 1 + numTimesUpgraded - numLevelPreReqs;

			levelReqForNextUpgrade = levelPreReqPerRank[numLevelPreReqs - 1] + (int)(diff * levelToAddPerAdditionalRank);
		}

		CheckNextRankAvailable(isInitializing);
	}

	/// <summary>
	/// The server-side band multiplier is picked from the first level prerequisite. Below 20 no
	/// multiplier is applied.
	/// </summary>
	public double ComputeAutoValue(){

		double val = baseAutoValue;
		int lv = levelPreReqPerRank[0];
		if (lv >= 50){
			val *= GameManager.Inst().auto50sServerMultiplier;
		}
		else if (lv >= 40){
			val *= GameManager.Inst().auto40sServerMultiplier;
		}
		else if (lv >= 30){
			val *= GameManager.Inst().auto30sServerMultiplier;
		}
		else if (lv >= 20){
			val *= GameManager.Inst().auto20sServerMultiplier;
		}
		val = MeUtils.SoftenBigDoubles(val, 2);

		return val;
	}

	// val can be use of dreams, tokens, or app tokens
	public double ComputeCurrentValueInternal(int upgradeCount)
	{
		double val = 0;
		int len = values.Length;
		// AUTO upgrades ignore the values array and scale linearly with rank.
		if (myMenuType == MenuType.AUTO)
		{
			val = ComputeAutoValue() * upgradeCount;
		}
		else
		if (upgradeCount < len)
		{
				val = values[upgradeCount];
		}
		else
		{
				double lastVal = values[len-1];
				int diff = upgradeCount - len + 1; // e.g. if length is 8 and rank 9 your diff is 1
	
				if (howValueIncreases == HowValueIncreasesPastArray.ORIGINAL_PERCENT_BASED)
				{
					val = lastVal * ComputeSafePower(valuePercentIncreasePerRankPastValues, diff - 1);
				}
				else
				{
					val = lastVal + (valuePercentIncreasePerRankPastValues * diff);
				}
		}

		return val;
	}

	/// <summary>
	/// The power is applied in chunks of at most 40 so the float Pow never overflows. The value is
	/// the base and is multiplied in once more, so the result is value to the power + 1.
	/// </summary>
	public double ComputeSafePower(double value, int power){
		double mod = 1.0;
		for (int i = 0; i < power; i += 40){ // avoid out of range
			float chunkPower = Mathf.Min(power - i, 40);
			mod *= Mathf.Pow((float)value, chunkPower);
		}
		return value * mod;
	}

	public void ComputeCurrentValue()
	{
		curValue = ComputeCurrentValueInternal(numTimesUpgraded);
		if (!isCapped)
		{
			nextValue = ComputeCurrentValueInternal(numTimesUpgraded+1);
		}
		else
		{
			nextValue = curValue;
		}
	}

	public double ComputeNextCostInternal(int upgradeCount){

		double val;
		int len = upgradeCosts.Length;
		if (upgradeCount < len)
		{
				val = upgradeCosts[upgradeCount];
		}
		else
		{
				int diff = upgradeCount - len; // e.g. if length is 8 and rank 9 your diff is 1
				val = upgradeCosts[len-1] * ComputeSafePower(costPercentIncreasePerRankPastCosts, diff);
		}

		// discount for post karma reset upgrades
		if (myCostType == CostType.USES_TOKENS && isPurchasedBeforeKarmaReset && isCanBeDiscountedWithKarmaReset)
		{
			// The factor is slightly above one half, so the rounded cost does not fall below half.
			val *= 0.5000001;
		}

		return val;
	}

	public void ComputeNextCost()
	{
		nextUpgradeCost = ComputeNextCostInternal(numTimesUpgraded);
	}

	public bool CheckNextRankAvailable(bool isInitializing)
	{
		bool ret = false;
		// SPECIAL_RESET_ALL ignores level and cap and follows the win state alone.
		bool isAvailable = (GameManager.Inst().curLevel >= levelReqForNextUpgrade && !isCapped);

		// win thegame is different because it can stay unlocked forever
		if (myType == UpgradeType.SPECIAL_RESET_ALL)
		{
			isAvailable = GameManager.Inst().winGameFinishedIsActive;
		}

		if (isAvailable)
		{
			// previously not available to now available
			if (!isNextRankAvailable && !isInitializing)
			{
				isNew = true; // so you can see it in menu - very important
				ret = true; // notify that you did isNew = true...
			}
			isNextRankAvailable = true;
		}
		else
		{
			isNextRankAvailable = false;
		}

		return ret;
	}

	public void CheckUnlockState(int numTotalTaps, bool isInitializing)
	{
		int lvl = GameManager.Inst().curLevel;
		CheckNextRankAvailable(isInitializing);

		if (isUnlocked){ //no need to check if you're already unlocked
			return;
		}

		// A saved rank re-unlocks the item on load, but not at level 1.
		if (numTimesUpgraded > 0 && lvl > 1 && levelPreReqPerRank[0] <= lvl)
		{
			isUnlocked = true;
		}
		else
		if (tapsToUnlock > 0){
			// Tap-gated items need both the level requirement and strictly more taps than
			// tapsToUnlock.
			if (isNextRankAvailable && numTotalTaps > tapsToUnlock){
				isUnlocked = true;
				if (!isInitializing) // for karma it is done elsewhere when karma is reset...
				{
					isNew = true;
				}
			}
		}
		else
		if (isNextRankAvailable){
			isUnlocked = true;
			if (!isInitializing) // for karma it is done elsewhere when karma is reset...
			{
				isNew = true;
			}
		}

		if (isUnlocked)
		{
			if (myType == UpgradeType.BLISS_FREQ) {
				GameManager.Inst ().UpdateBlissValues();
			}
			else
			if (myType == UpgradeType.MINIGAME_FREQ) {
				GameManager.Inst ().UpdateMiniValues();
			}
		}
	}

	public int tapsToUnlock = 100;


	public void LoadPrefsAndReConfigure(int numTotalTaps, double maxTapScore, double maxAutoScore, double maxMinigameScore)
	{
		isNew = (Gardavio.PlayerPrefsFast.GetInt(MeUtils.PLAYER_PREF_UPGRADES_ISNEW + preferenceSuffix, 1) == 1);

		isPurchasedBeforeKarmaReset = Gardavio.PlayerPrefsFast.GetBool(MeUtils.PLAYER_PREF_UPGRADES_ONCEBEFORE + preferenceSuffix, false);

		// The default of -1 marks a missing key, so the code can fall back to the plain
		// PlayerPrefs store from before PlayerPrefsFast.
		numTimesUpgraded = Gardavio.PlayerPrefsFast.GetInt(MeUtils.PLAYER_PREF_UPGRADES_NUMUPGRADED + preferenceSuffix, -1);	

		// determine if encryption is being used as we transition to it - better safe than sorry...
		if (numTimesUpgraded == -1)
		{
			numTimesUpgraded = PlayerPrefs.GetInt(MeUtils.PLAYER_PREF_UPGRADES_NUMUPGRADED + preferenceSuffix, -1);
		}

		// default is 0 for new ones or if playerprefs doesn't have anything
		if (numTimesUpgraded == -1)
		{
			numTimesUpgraded = 0;
		}

		// The level requirement and unlock state are computed from the raw saved rank, before it
		// is clamped to maxTimesUpgradable below.
		ComputeLevelRequirements (true);
		CheckUnlockState(numTotalTaps, true);
			
		// if you purchased ALL ranks
		if (numTimesUpgraded >= maxTimesUpgradable)
		{
			isCapped = true;
			numTimesUpgraded = maxTimesUpgradable;
			CheckNextRankAvailable(true);
		}

		ComputeCurrentValue();
		ComputeNextCost(); // plan ahead
		ComputeDisplayStrings ();
		UpdateUIValues(); // shows next & cost in UI
	}

	/// <summary>
	/// The keys must match the ones LoadPrefsAndReConfigure reads, and preferenceSuffix must be
	/// unique per upgrade.
	/// </summary>
	public void SavePlayerPrefs(){

		Gardavio.PlayerPrefsFast.SetInt(MeUtils.PLAYER_PREF_UPGRADES_ISNEW + preferenceSuffix, isNew ? 1 : 0);

		Gardavio.PlayerPrefsFast.SetInt(MeUtils.PLAYER_PREF_UPGRADES_NUMUPGRADED + preferenceSuffix, numTimesUpgraded);

		Gardavio.PlayerPrefsFast.SetBool(MeUtils.PLAYER_PREF_UPGRADES_ONCEBEFORE+preferenceSuffix, isPurchasedBeforeKarmaReset);
}

}
