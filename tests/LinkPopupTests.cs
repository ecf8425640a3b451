/*
 * Checks, through Play, when the link popup appears, what pressing it does, how long it stays, and
 * how one popup is chosen by weight.
 */
using Xunit;

// The cross-promotion link popups.
public class LinkPopupTests
{
	[Fact]
	public void APopupSlidesInOpensItsLinkWhenPressedAndGoesAwayAfterItsTime()
	{
		using( Play play = new Play() )
		{
			// No popup by 29 seconds; it must be showing by 30.1.
			Assert.DoesNotContain( "link popup", play.Do( "wait 29", "look" ) );
			string shown = play.Do( "wait 1.1", "look" );
			GardavioAppPopup popup = play.gm.linkPopupCurrent;
			Assert.Contains( "link popup: " + popup.name, shown );
			Assert.Contains( "gardavioLinkParent", shown );

			string pressed = play.Do( "press gardavioLinkParent" );
			Assert.Contains( "OpenURL: " + popup.clinkLinkInfo, pressed );
			Assert.Contains( "Analytics: Android:Link Pressed", pressed );
			// Pressing the popup opens its clinkLinkInfo, logs the press, clears linkPopupCurrent
			// and hides the parent object.
			Assert.Null( play.gm.linkPopupCurrent );
			Assert.False( play.session.scene.ui.gardavioLinkParent.gameObject.activeSelf );

			play.Do( "wait 30.1" );
			Assert.NotNull( play.gm.linkPopupCurrent );
			// The next popup must show up within another 30.1 seconds and be gone once its
			// maxDuration has passed.
			play.Do( "wait " + ( popup.maxDuration + 0.1f ) );
			Assert.Null( play.gm.linkPopupCurrent );
			Assert.False( play.session.scene.ui.gardavioLinkParent.gameObject.activeSelf );
		}
	}

	[Fact]
	public void ThePopupIsPickedByItsWeight()
	{
		using( Play play = new Play() )
		{
			GardavioAppPopup[] popups = play.gm.linkPopups;
			popups[0].weightedChanceToAppear = 0f;
			popups[1].weightedChanceToAppear = 1f;
			popups[2].weightedChanceToAppear = 0f;
			// linkTotalWeights is set to the new sum of the weights, so popups[1] is the only
			// popup that can be picked.
			play.gm.linkTotalWeights = 1f;
			for( int i = 0; i < 5; i++ )
			{
				play.Do( "wait 30.1" );
				Assert.Same( popups[1], play.gm.linkPopupCurrent );
				// Hiding the popup by hand lets the next 30.1-second wait show a new one.
				play.gm.DoHideGardavioLink();
			}

			popups[1].weightedChanceToAppear = 0f;
			popups[2].weightedChanceToAppear = 1f;
			play.Do( "wait 30.1" );
			Assert.Same( popups[2], play.gm.linkPopupCurrent );
		}
	}
}
