/*
 * Calls the upgrade and level code directly and checks its rules: the last rank, costs and values
 * past their tables, levels past the experience table, unlocking, menu order and the speed tiers.
 * Most tests set fields by hand and call the recompute methods instead of playing through the
 * menus.
 */
using System.Linq;
using Xunit;

// The rules upgrades and levels rest on.
public class UpgradeRuleTests
{
	[Fact]
	public void AnUpgradeStopsAtItsLastRankAndItsButtonGoes()
	{
		using( Play play = new Play() )
		{
			// Big money and one XP press give enough score and level to buy every Speed rank.
			play.Do( "press DoTestBigMoney", "press DoTestPlusXP", "wait 0.1" );
			Upgrade speed = play.Upgrade( "Speed" );
			for( int i = 0; i < speed.maxTimesUpgradable; i++ )
			{
				play.Buy( "Speed" );
			}

			Assert.True( speed.isCapped );
			Assert.Equal( 3, speed.numTimesUpgraded );
			// Speed's three ranks take its value to 4.
			Assert.Equal( 4.0, speed.curValue );
			play.Do( "press menuTapsButton" );
			// Buy closes the menu, so it is opened again to find Speed's panel.
			int panel = System.Array.FindIndex( play.gm.theUI.upgradePanels, p => p.myUpgrade == speed );
			Assert.Contains( "is not shown", play.Do( "press upgrade " + panel ) );
		}
	}

	[Fact]
	public void CostsPastTheTableGrowByTheirRateAndTapCostsFillSeventyRanks()
	{
		using( Play play = new Play() )
		{
			Upgrade area = play.Upgrade( "Tap Area" );
			// Past its table the Tap Area cost grows by half a rank at a time: 9000, 9000 × 1.5 =
			// 13500, 13500 × 1.5 = 20250.
			Assert.Equal( 9000.0, area.ComputeNextCostInternal( 2 ) );
			Assert.Equal( 13500.0, area.ComputeNextCostInternal( 3 ) );
			Assert.Equal( 20250.0, area.ComputeNextCostInternal( 4 ) );

			double[] tapCosts = play.gm.upgradeTap.upgradeCosts;
			Assert.Equal( 70, tapCosts.Length );
			// From rank 20 on, Tap's costs grow by cost20sTapPercentGrowth and are cut back to
			// their leading digits by SoftenBigDoubles.
			Assert.Equal( MeUtils.SoftenBigDoubles( tapCosts[19] * play.gm.cost20sTapPercentGrowth ), tapCosts[20] );
			// Double's next cost is twice Tap's fifth cost.
			Assert.Equal( tapCosts[4] * 2, play.Upgrade( "Double" ).nextUpgradeCost, 0 );
		}
	}

	[Fact]
	public void TheFirstRankPastTheValuesTableAlreadyAddsToTheLastValue()
	{
		using( Play play = new Play() )
		{
			Upgrade tap = play.Upgrade( "Tap" );
			Assert.Equal( 40.0, tap.ComputeCurrentValueInternal( 9 ) );
			// Rank 9 is the last in the values table and gives 40; rank 10, the first past it,
			// already adds 10.
			Assert.Equal( 50.0, tap.ComputeCurrentValueInternal( 10 ) );

			// Percent growth multiplies by the value's own rate once a rank.
			tap.howValueIncreases = global::Upgrade.HowValueIncreasesPastArray.ORIGINAL_PERCENT_BASED;
			tap.valuePercentIncreasePerRankPastValues = 2;
			// With a rate of 2, rank 10 is 40 × 2 = 80 and rank 11 is 80 × 2 = 160.
			Assert.Equal( 80.0, tap.ComputeCurrentValueInternal( 10 ) );
			Assert.Equal( 160.0, tap.ComputeCurrentValueInternal( 11 ) );
		}
	}

	[Fact]
	public void TheLevelGoesPastTheTableAndANegativeGrantCountsAgainFromLevelOne()
	{
		using( Play play = new Play() )
		{
			GameManager gm = play.gm;
			float toSixty = gm.expPerLevel.Sum();
			// Subtracting the experience already held makes the total exactly the table's sum,
			// which is level 60.
			gm.AddExpFromUpgrade( toSixty - gm.curExp );
			Assert.Equal( 60, gm.curLevel );
			// Past the table, the next level needs the last table step times
			// expMultiPerAdditionalLevel more.
			Assert.Equal( toSixty + gm.expPerLevel.Last() * gm.expMultiPerAdditionalLevel, gm.nextExpNeededToLevel, 1 );

			gm.AddExpFromUpgrade( gm.expPerLevel.Last() * gm.expMultiPerAdditionalLevel );
			Assert.Equal( 61, gm.curLevel );

			// Removing all but 25 experience leaves a total of 25; the level is counted again from
			// level 1 and lands on 2, between 20 and 50.
			gm.AddExpFromUpgrade( -gm.curExp + 25f );
			Assert.Equal( 2, gm.curLevel );
			Assert.Equal( 20f, gm.expOfLastLevel );
			Assert.Equal( 50f, gm.nextExpNeededToLevel );
		}
	}

	[Fact]
	public void UpgradesUnlockByTapsAndByLevel()
	{
		using( Play play = new Play() )
		{
			Upgrade tap = play.Upgrade( "Tap" );
			// Tap stays locked at 5 taps and unlocks at 6.
			tap.CheckUnlockState( 5, false );
			Assert.False( tap.isUnlocked );
			tap.CheckUnlockState( 6, false );
			Assert.True( tap.isUnlocked );

			Upgrade area = play.Upgrade( "Tap Area" );
			// 1000 taps do not unlock Tap Area; once 50 experience brings level 3, it unlocks with
			// no taps at all.
			area.CheckUnlockState( 1000, false );
			Assert.False( area.isUnlocked );
			play.gm.AddExpFromUpgrade( 50f );
			Assert.Equal( 3, play.gm.curLevel );
			area.CheckUnlockState( 0, false );
			Assert.True( area.isUnlocked );
		}
	}

	[Fact]
	public void MenusListBuyableUpgradesFirstAndAutosInReverseNameOrder()
	{
		using( Play play = new Play() )
		{
			Upgrade a = play.Upgrade( "Bliss" ), b = play.Upgrade( "Speed" ), c = play.Upgrade( "Tap" ), d = play.Upgrade( "Tap Area" );
			a.isNextRankAvailable = false;
			b.isNextRankAvailable = true;
			c.isNextRankAvailable = false;
			c.isCapped = true;
			d.isNextRankAvailable = true;
			var list = new System.Collections.Generic.List<Upgrade> { c, a, d, b };
			list.Sort( GameManager.SortUpgrade );
			// Upgrades with an available next rank come first, then those without one, and capped
			// ones come last.
			Assert.Equal( new[] { b, d, a, c }, list );

			var autos = new System.Collections.Generic.List<Upgrade> { play.Upgrade( "Auto 1 Elves" ), play.Upgrade( "Auto 3 Sleigh" ), play.Upgrade( "Auto 2 Reindeer" ) };
			autos.Sort( GameManager.SortUpgrade );
			// The autos end up in reverse name order.
			Assert.Equal( new[] { "Auto 3 Sleigh", "Auto 2 Reindeer", "Auto 1 Elves" }, autos.Select( u => u.gameObject.name ) );
		}
	}

	[Fact]
	public void FastTappingReachesOnlyTheSpeedTiersTheSpeedUpgradeAllows()
	{
		using( Play play = new Play() )
		{
			play.Do( "wait 5" );
			for( int i = 0; i < 300; i++ )
			{
				play.Do( "tap 0 0" );
			}
			// At Speed rank 0 even 300 fast taps keep the tap multiplier at 1.
			Assert.Equal( 1f, play.gm.multiplierTapCurrent );

			Upgrade speed = play.Upgrade( "Speed" );
			speed.numTimesUpgraded = 2;
			// The value is recomputed after the rank is set by hand; at rank 2 fast taps reach 3X.
			speed.ComputeCurrentValue();
			for( int i = 0; i < 1500; i++ )
			{
				play.Do( "tap 0 0" );
			}
			Assert.Equal( 3f, play.gm.multiplierTapCurrent );
			Assert.Contains( "3X", play.Do( "look" ) );
		}
	}
}
