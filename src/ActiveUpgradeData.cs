using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/*
  Getting these out of the main file to clean up and to make the individual
  upgrades piecemeal customizable in the inspector
 */


[System.Serializable]
public class ActiveUpgradeData
{
	/// <summary>
	/// Per-menu look and layout data, edited in the Inspector.
	/// </summary>
	public string titleString = "NAME HERE";
	
	public AudioClip audioOpeningMenu;

	public Sprite upgradeButtonSprite;
	
	public Color colorBackground = Color.blue;
	public Color colorTitle = Color.black;
	public Color colorBackgroundTitle = Color.cyan;
	public Color colorUpgradeButton = Color.cyan;
	public Color colorUpgradeText = Color.black;
	public Color colorFlashScoreTap = Color.green;
	
	public Button menuButton;
	
	public Vector3 positionInitial;
	public Vector2 positionInitial2;
	
	public Vector3 positionLast; 
	public Vector2 positionLast2;
	
	[HideInInspector]
	public List<Upgrade> upgradesActive;

	/// <summary>
	/// Flags are cleared on each upgrade before the list is emptied, so those upgrades can be
	/// unlocked and listed again.
	/// </summary>
	public void ClearLists() {
		for ( int j = 0; j < upgradesActive.Count; j++ ) {
			upgradesActive[ j ].isAlreadyInUnlockedList = false;
			upgradesActive[ j ].isUnlocked = false;
		}
		
		upgradesActive.Clear(); 

	}
}
