/*
 * Drives one upgrade row in the UI. SetUpgrade stores an Upgrade with its button sprite and
 * colors, moves the panel between a main and a hidden parent, and then calls UpdateFields.
 * UpdateFields copies the upgrade's icon, texts and cost into the child widgets and picks a button
 * state: a check mark with no button, an active buy button labelled by cost type, or a cleared and
 * deactivated panel when no upgrade is set. Most writes are guarded by a compare, so values that
 * are already current are left untouched.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_UpgradePanel : MonoBehaviour
{
	public Image uiIcon;
	public Text uiIconText;
	public Text uiDescText;
	public Button uiButton;
	/// <summary>
	/// SetUpgrade fills this from uiButton when it is null, and UpdateFields reads it in both
	/// branches without a null check, so it must be set before UpdateFields runs.
	/// </summary>
	[HideInInspector]
	public Image uiButtonImage;
	public Text uiButtonText;
	public Image uiBorderBar;
	public Image uiCheckMark;
	public Image uiTokenImage;
	[HideInInspector]
	public Upgrade myUpgrade = null;
	[HideInInspector]
	public Sprite buttonSprite = null;
	[HideInInspector]
	public Color buttonColor;
	[HideInInspector]
	public Color buttonTextColor;
	/// <summary>
	/// While true, UpdateFields returns at once unless it is called with forceUpdate set to true.
	/// </summary>
	public bool isRendererChangesHeld = false;
	/// <summary>
	/// When true, the upgrade name goes into uiTitleText and NORMAL cost buttons show only the
	/// cost. Otherwise the name and the cost share the button label on two lines.
	/// </summary>
	public bool isNewButtonTitleFormat = false;
	public Text uiTitleText;
	public int indexOfPanel = 1;

	void Start()
	{
	}

	/// <summary>
	/// Applies the current upgrade to the widgets; with no upgrade it clears them and deactivates
	/// the panel.
	/// </summary>
	public void UpdateFields(bool forceUpdate=false)
	{
		string checkText = string.Empty;

		if (isRendererChangesHeld && forceUpdate==false)
		{
			return;
		}

		if (myUpgrade != null)
		{
			if (gameObject.activeSelf == false)
			{
				gameObject.SetActive(true);
			}

			if (uiIcon.enabled == false)
			{
				uiIcon.enabled = true;
			}

			if (myUpgrade.iconSprite != null && uiIcon.overrideSprite != myUpgrade.iconSprite)
			{
				uiIcon.overrideSprite = myUpgrade.iconSprite;
			}

			if (uiIconText.text != myUpgrade.iconTextOverlay)
			{
				uiIconText.text = myUpgrade.iconTextOverlay;
			}

			if (uiIconText.fontSize != myUpgrade.iconTextFontSize)
			{
				uiIconText.fontSize = myUpgrade.iconTextFontSize;
			}

			// Must run before displayDescCur and displayNameCur are read below, so that they
			// reflect the upgrade's current state.
			myUpgrade.ComputeDisplayStrings();

			if (uiDescText.text != myUpgrade.displayDescCur)
			{
				uiDescText.text = myUpgrade.displayDescCur;
			}

			// Sprite and colors come from the values stored by SetUpgrade and are written on every
			// call, without a compare.
			uiButtonText.color = buttonTextColor;

			uiButtonImage.sprite = buttonSprite;
			uiButtonImage.color = buttonColor;

			// Hidden here so that a token image left from an earlier upgrade does not linger; only
			// the USES_TOKENS case below turns it back on.
			if (uiTokenImage != null)
			{
				if (uiTokenImage.enabled == true)
				{
					uiTokenImage.enabled = false;
				}
			}

			if (uiBorderBar != null)
			{
				if (uiBorderBar.enabled == false)
				{
					uiBorderBar.enabled = true;
				}
			}

			if (isNewButtonTitleFormat)
			{
				if (uiTitleText.text != myUpgrade.displayNameCur)
				{
					uiTitleText.text = myUpgrade.displayNameCur;
				}
			}

			GameManager gm = GameManager.Inst();

			bool isStuffIrrelevant = false;

			// Every upgrade stays relevant unless gm.curLevel equals 60. At that level only three
			// stay relevant: the win-the-game upgrade while neither win flag is set, the reset-all
			// upgrade once winGameFinishedIsActive is set, and the review button. Any other
			// upgrade falls into the else branch and is shown like a capped one.
			if (gm.curLevel != 60)
			{
				isStuffIrrelevant = false;
			}
			else if (myUpgrade.myType == Upgrade.UpgradeType.SPECIAL_WIN_THE_GAME && gm.winGameIsActive == false && gm.winGameFinishedIsActive == false)
			{
				// This upgrade is only relevant at the end of the game after player has defeated the final boss.
				isStuffIrrelevant = false;
			}
			else if (myUpgrade.myType == Upgrade.UpgradeType.SPECIAL_RESET_ALL && gm.winGameFinishedIsActive == true)
			{
				// This upgrade is only relevant the first time the player has defeated the final boss.
				isStuffIrrelevant = false;
			}
			else if (myUpgrade.myType == Upgrade.UpgradeType.SPECIAL_REVIEW_BUTTON)
			{
				// This is a special case used to determine if we should actually show the app rating button.
				isStuffIrrelevant = false;
			}
			else
			{
				isStuffIrrelevant = true;
			}


			// Capped or irrelevant upgrades show only the check mark, with no clickable button and
			// an empty label.
			if (myUpgrade.isCapped || isStuffIrrelevant)
			{
				if (uiButtonImage.enabled == true)
				{
					uiButtonImage.enabled = false;
				}

				if (uiButton.enabled == true)
				{
					uiButton.enabled = false;
				}

				if (uiButtonText.text != string.Empty)
				{
					uiButtonText.text = string.Empty;
				}

				if (uiCheckMark != null)
				{
					if (uiCheckMark.enabled == false)
					{
						uiCheckMark.enabled = true;
					}
				}
			}
			else if (myUpgrade.isNextRankAvailable == true)
			{
				// A next rank can be bought, so the check mark is hidden and the button is enabled
				// before the label is chosen by cost type.
				if (uiCheckMark != null)
				{
					if (uiCheckMark.enabled == true)
					{
						uiCheckMark.enabled = false;
					}
				}

				if (uiButtonImage.enabled == false)
				{
					uiButtonImage.enabled = true;
				}

				if (uiButton.enabled == false)
				{
					uiButton.enabled = true;
				}
				switch (myUpgrade.myCostType)
				{
				case Upgrade.CostType.NORMAL:
					if (isNewButtonTitleFormat)
					{
						checkText = MeUtils.FormatLongNumberString(myUpgrade.nextUpgradeCost, false, true);
						if (uiButtonText.text != checkText)
						{
							uiButtonText.text = checkText;
						}
					}
					else
					{
						// For example, a name of "Speed" gives "Speed", a newline, and then the
						// cost as formatted by FormatLongNumberString.
						checkText = myUpgrade.displayNameCur + "\n" + MeUtils.FormatLongNumberString(myUpgrade.nextUpgradeCost, false, true);
						if (uiButtonText.text != checkText)
						{
							uiButtonText.text = checkText;
						}
					}
					break;
				// Token costs always use the two-line name and cost label, whatever
				// isNewButtonTitleFormat is set to.
				case Upgrade.CostType.USES_TOKENS:
					if (uiTokenImage != null)
					{
						if (uiTokenImage.enabled == false)
						{
							uiTokenImage.enabled = true;
						}
					}
					checkText = myUpgrade.displayNameCur + "\n" + MeUtils.FormatLongNumberString(myUpgrade.nextUpgradeCost, false, true);
					if (uiButtonText.text != checkText)
					{
						uiButtonText.text = checkText;
					}
					break;
				case Upgrade.CostType.IAP:
					// A null or empty localized price turns the button off and writes "Store
					// Unavailable" in its place; the label is still updated below.
					if (myUpgrade.IAP_localizedPrice != null && myUpgrade.IAP_localizedPrice != string.Empty)
					{
						checkText = myUpgrade.IAP_localizedPrice + "\n(In-App Purchase)";
					}
					else
					{
						checkText = "Store Unavailable";

						if (uiButton.enabled == true)
						{
							uiButton.enabled = false;
						}
						
						if (uiButtonImage.enabled == true)
						{
							uiButtonImage.enabled = false;
						}
					}
					if (uiButtonText.text != checkText)
					{
						uiButtonText.text = checkText;
					}
					break;
				// NO_COST buttons show only the upgrade name.
				case Upgrade.CostType.NO_COST:
					if (uiButtonText.text != myUpgrade.displayNameCur)
					{
						uiButtonText.text = myUpgrade.displayNameCur;
					}
					break;
				}
			}
			else
			{
				// No next rank is available. Whether or not the menu type is AUTO, the button is
				// hidden, its label is cleared and the check mark is shown.
				if (myUpgrade.myMenuType == Upgrade.MenuType.AUTO)
				{
					if (uiCheckMark != null)
					{
						if (uiCheckMark.enabled == false)
						{
							uiCheckMark.enabled = true;
						}
					}

					if (uiButtonImage.enabled == true)
					{
						uiButtonImage.enabled = false;
					}

					if (uiButton.enabled == true)
					{
						uiButton.enabled = false;
					}

					if (uiButtonText.text != string.Empty)
					{
						uiButtonText.text = string.Empty;
					}
				}
				else
				{
					if (uiButtonImage.enabled == true)
					{
						uiButtonImage.enabled = false;
					}

					if (uiButton.enabled == true)
					{
						uiButton.enabled = false;
					}

					if (uiButtonText.text != string.Empty)
					{
						uiButtonText.text = string.Empty;
					}

					if (uiCheckMark != null)
					{
						if (uiCheckMark.enabled == false)
						{
							uiCheckMark.enabled = true;
						}
					}
				}
			}
		}
		else
		{
			// If there's no upgrade, disable the icon so it's just the background.
			// Skip the work when the panel is already cleared, so panels without an upgrade
			// don't keep switching their images back and forth.
			if (!uiIcon.enabled && !uiButtonImage.enabled)
			{
				return;
			}
			else
			{
				if (uiIcon.enabled == true)
				{
					uiIcon.enabled = false;
				}
				
				if (uiIconText.text != string.Empty)
				{
					uiIconText.text = string.Empty;
				}
				
				if (uiDescText.text != string.Empty)
				{
					uiDescText.text = string.Empty;
				}
				
				if (uiButtonText.text != string.Empty)
				{
					uiButtonText.text = string.Empty;
				}
				
				if (uiButtonImage.enabled == true)
				{
					uiButtonImage.enabled = false;
				}
				
				if (uiButton.enabled == true)
				{
					uiButton.enabled = false;
				}
				
				if (uiBorderBar != null)
				{
					if (uiBorderBar.enabled == true)
					{
						uiBorderBar.enabled = false;
					}
				}
				
				if (uiCheckMark != null)
				{
					if (uiCheckMark.enabled == true)
					{
						uiCheckMark.enabled = false;
					}
				}
				
				if (uiTokenImage != null)
				{
					if (uiTokenImage.enabled == true)
					{
						uiTokenImage.enabled = false;
					}
				}

				// Because the icon and the button image are now disabled, later calls with no
				// upgrade return early at the check above.
				if (gameObject.activeSelf == true)
				{
					gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Stores the upgrade and its button style and reparents the panel. A null upgrade moves the
	/// panel to the hidden parent and deactivates it without calling UpdateFields. A non-null
	/// upgrade activates the panel first and then refreshes it without forcing, so a held panel
	/// keeps its old display.
	/// </summary>
	public void SetUpgrade(Upgrade newUpgrade, Sprite newButtonSprite, Color newButtonColor, Color newButtonTextColor)
	{
		if (uiButtonImage == null)
		{
			// Lazily fetched once from the button, so callers do not need to assign it in the
			// inspector.
			uiButtonImage = uiButton.GetComponent<Image>();
		}
		myUpgrade = newUpgrade;
		buttonColor = newButtonColor;
		buttonSprite = newButtonSprite;
		buttonTextColor = newButtonTextColor;
		if (newUpgrade == null)
		{
			// Reduce draw calls by moving to the "hidden" UI item.
			this.transform.SetParent(GameManager.Inst().theUI.upgradesHiddenParent.transform);
			this.gameObject.SetActive(false);
		}
		else
		{
			this.gameObject.SetActive(true);

			// Reduce draw calls by moving to the main UI.
			this.transform.SetParent(GameManager.Inst().theUI.upgradesMainParent.transform);

			UpdateFields();
		}
	}
}
