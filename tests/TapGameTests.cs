/*
 * Plays the plain tap game through typed commands and direct calls: scoring by tapping Happy,
 * income per second, unlocking and buying upgrades, levels from experience and the debug buttons,
 * and tokens that fall from taps. Most tests wait five seconds first, so the start show is over
 * before the first tap.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Tapping Happy, auto income, upgrades, levels and tokens.
public class TapGameTests
{
	[Fact]
	public void TappingHappyScoresFloatsPlusNPlaysATapSoundAndDropsACircle()
	{
		using( Play play = new Play() )
		{
			play.Do( "wait 5", "look" );

			// A tap at the origin hits Happy, scores 1 and shows it as a floating +1.
			string look = play.Do( "tap 0 0", "look" );

			Assert.Equal( 1.0, play.gm.cumTotalTapScore );
			Assert.Contains( "- ON \"+1\"", look );
			Assert.Contains( "sounds: tap 1", look );
			Assert.True( play.session.scene.ui.backdropScore.gameObject.activeInHierarchy );
			// The tap drops exactly one circle, which is lower a second later.
			ObjCircle circle = play.gm.spawner.objCircles.Single();
			float y = circle.transform.position.y;
			play.Do( "wait 1" );
			Assert.True( circle.transform.position.y < y );
		}
	}

	[Fact]
	public void TheStipendAndAutoUpgradesPayPerSecondShownAsPerSec()
	{
		using( Play play = new Play() )
		{
			double before = play.gm.scoreCurrent;
			play.Do( "wait 1" );
			// With nothing bought, the stipend pays 100 a second.
			Assert.Equal( 100.0, play.gm.scoreCurrent - before, 3 );

			play.Do( "press DoTestBigMoney", "press DoTestPlusXP", "wait 0.1" );
			play.Buy( "Auto 1 Elves" );
			before = play.gm.scoreCurrent;
			string look = play.Do( "wait 3", "look" );

			Assert.Equal( 1.0, play.gm.scoreCurSmilesPerSecond );
			Assert.Contains( "scorePerSecTextNew \"1 / Sec\"", look );
			// Over three seconds that comes to 3 × 100 from the stipend plus 3 × 1 from the Elves,
			// 303.
			Assert.Equal( 303.0, play.gm.scoreCurrent - before, 0 );

			// With a karma bonus the stipend and the shown rate double, and the rate is paid once.
			play.gm.karmaCurrentBonus = 1f;
			// The rate is worked out again after the bonus is set directly.
			play.gm.ReCalcAutoWWWValue();
			before = play.gm.scoreCurrent;
			look = play.Do( "wait 3", "look" );
			Assert.Contains( "scorePerSecTextNew \"2 / Sec\"", look );
			// With a bonus of 1 that is 3 × 200 plus 3 × 2, 606, so the rate 2 = 1 × (1 + 1) is
			// not doubled a second time.
			Assert.Equal( 606.0, play.gm.scoreCurrent - before, 0 );
		}
	}

	[Fact]
	public void UpgradesUnlockByTapsOpenTheirMenuAndBuyingTakesTheCostOrFlashes()
	{
		using( Play play = new Play() )
		{
			play.Do( "wait 5" );
			for( int i = 0; i < 5; i++ )
			{
				play.Do( "tap 0 0" );
			}
			// Five taps are one short of unlocking Tap, so its menu button does not show yet; the
			// sixth tap brings it.
			Assert.DoesNotContain( "menuTapsButton", play.Do( "wait 0.1", "look" ) );
			play.Do( "tap 0 0", "wait 0.1" );

			string menu = play.Do( "press menuTapsButton", "look" );
			Assert.Contains( "upgradeTitleText \"TAPS\"", menu );
			Assert.Contains( "uiDescText 0 \"Increase TAP to 2\"; uiButtonText 0 \"100\"", menu );
			// Cyan marks a panel the current score can pay for.
			Assert.Equal( Color.cyan, play.session.scene.ui.upgradePanels[0].uiButtonImage.color );

			Upgrade tap = play.Upgrade( "Tap" );
			double score = play.gm.scoreCurrent;
			string bought = play.Do( "press upgrade 0", "look" );
			// The first rank costs 100, raises TAP to 2 and gives 10 experience; the next rank is
			// offered at 160.
			Assert.Equal( score - 100, play.gm.scoreCurrent, 3 );
			Assert.Equal( 1, tap.numTimesUpgraded );
			Assert.Equal( 2.0, tap.curValue );
			Assert.Equal( 10f, play.gm.curExp );
			Assert.Contains( "uiDescText 0 \"Increase TAP to 3\"; uiButtonText 0 \"160\"", bought );

			play.gm.scoreCurrent = 50;
			// 50 is below the 160 asked, so the press changes neither the score nor the rank and
			// flashes the score red.
			string broke = play.Do( "press upgrade 0", "look" );
			Assert.Equal( 50.0, play.gm.scoreCurrent );
			Assert.Equal( 1, tap.numTimesUpgraded );
			Assert.Contains( "cant afford", broke );
			Assert.Equal( Color.red, play.session.scene.ui.scoreTextNew.color );

			play.Do( "press upgradeClickOffMenuButton", "wait 1" );
			// Closing the menu hides the upgrade panels within the next second.
			Assert.False( play.session.scene.ui.upgradePanelRoot.gameObject.activeSelf );
		}
	}

	[Fact]
	public void ExperienceRaisesTheLevelAndUnlocksUpgradesAndTheDebugButtonsWork()
	{
		using( Play play = new Play() )
		{
			// One XP press from the start lifts the level to 4, flashes the level text yellow and
			// makes Tap Multiplier and Fireworks active in their menus.
			string up = play.Do( "press DoTestPlusXP", "wait 0.1", "look" );

			Assert.Equal( 4, play.gm.curLevel );
			Assert.Contains( "levelText \"Level 4\"", up );
			Assert.Contains( "level up", up );
			Assert.Equal( Color.yellow, play.session.scene.ui.levelText.color );
			Assert.Contains( play.Upgrade( "Tap Multiplier" ), play.session.scene.ui.upgradeDataTaps.upgradesActive );
			Assert.Contains( play.Upgrade( "Fireworks" ), play.session.scene.ui.upgradeDataSpecials.upgradesActive );

			// The minus button goes back to level 1; the money buttons take the score to at least
			// a trillion and then back below 1000.
			Assert.Contains( "levelText \"Level 1\"", play.Do( "press DoTestMinusXP", "look" ) );
			play.Do( "press DoTestBigMoney" );
			Assert.True( play.gm.scoreCurrent >= 1e12 );
			play.Do( "press DoTestZeroMoney" );
			Assert.True( play.gm.scoreCurrent < 1000 );

			// The flash ends, and a later level-up flashes again.
			play.Do( "wait 3" );
			Assert.NotEqual( Color.yellow, play.session.scene.ui.levelText.color );
			play.Do( "press DoTestPlusXP", "wait 0.1" );
			Assert.Equal( Color.yellow, play.session.scene.ui.levelText.color );
		}
	}

	[Fact]
	public void TheDebugXpButtonLevelsUpBeforeAnyUpgradeMenuWasOpened()
	{
		using( Play play = new Play() )
		{
			play.Do( "wait 5" );
			for( int i = 0; i < 8; i++ )
			{
				play.Do( "tap 0 0" );
			}
			// The three XP presses come after the taps and before any menu is opened, and the
			// level text must still match the level reached.
			string look = play.Do( "press DoTestPlusXP", "press DoTestPlusXP", "press DoTestPlusXP", "wait 5", "look" );

			Assert.Contains( "levelText \"Level " + play.gm.curLevel + "\"", look );
		}
	}

	[Fact]
	public void AfterTheTokensUpgradeTapsReleaseATokenThatFliesToTheSpecialsButton()
	{
		using( Play play = new Play() )
		{
			play.Do( "wait 5", "press DoTestBigMoney", "press DoTestPlusXP", "wait 0.1" );
			// Only tokens from taps is offered: nothing gives tokens from bliss or the minigame.
			Assert.Null( play.gm.upgradeTokensFromBliss1 );
			Assert.Null( play.gm.upgradeTokensFromMinigame1 );
			play.Buy( "Tokens From Taps" );
			for( int i = 0; i < 10; i++ )
			{
				play.Do( "tap 0 0" );
			}
			// After Tokens From Taps is bought, ten taps release exactly one token.
			ObjTappable token = play.gm.spawner.objTokens.Single();
			Assert.Contains( "token appears", play.Do( "look" ) );

			// After 0.3 seconds the token is tapped: it adds 1 token, leaves the spawner's list
			// and turns into a floating FREEBIE_TOKEN text headed for the specials button's x.
			play.Do( "wait 0.3" );
			string caught = play.Tap( token.transform.position );

			Assert.Equal( 1, play.gm.tokensAvailable );
			Assert.Empty( play.gm.spawner.objTokens );
			FloatyUpgradeText flying = play.gm.floatyManager.myUpgradeTexts.Single( t => t.isEnabled );
			Assert.Equal( FloatyUpgradeText.WhichType.FREEBIE_TOKEN, flying.myType );
			Assert.Equal( play.session.scene.ui.menuSpecialButton.transform.position.x, flying.endPosition.x );

			// An upgrade priced in tokens is paid with them.
			Upgrade boost = play.Upgrade( "Fireworks" );
			boost.myCostType = global::Upgrade.CostType.USES_TOKENS;
			boost.upgradeCosts = new double[] { 1 };
			// The next cost is worked out again from the new one-entry table, so the price is 1
			// token.
			boost.ComputeNextCost();
			play.Buy( "Fireworks" );
			Assert.Equal( 0, play.gm.tokensAvailable );
			Assert.Equal( 1, boost.numTimesUpgraded );
		}
	}
}
