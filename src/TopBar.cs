/*
 * Shows the level label and the coin count. SetDisplayingLevel only stores the number, which
 * GoToGamePlayState or GoToWonState then writes as Level N or Level N Cleared. Update rewrites the
 * coins from Player every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The bar above the board: the level being played or cleared, and the player's coins.
/// </summary>
public class TopBar : MonoBehaviour {

	public GameObject levelText;
	public GameObject coinText;

	private int displayingLevel;

	public void SetDisplayingLevel (int level) {
		displayingLevel = level;
	}

	public void GoToGamePlayState () {
		levelText.GetComponent<Text> ().text = "Level " + displayingLevel;
	}

	public void GoToWonState () {
		levelText.GetComponent<Text> ().text = "Level " + displayingLevel + " Cleared";
	}

	public void PlayEarnedCoinAnimation () {
		// Starts at 1.3 times its size and eases back to normal over 0.6 s.
		coinText.transform.localScale = new Vector3 (1.3f, 1.3f, 1);
		var tweenInterval = new Hashtable ();
		tweenInterval.Add ("scale", new Vector3 (1, 1, 1));
		tweenInterval.Add ("time", 0.6f);
		tweenInterval.Add ("looptype", iTween.LoopType.none);
		tweenInterval.Add ("easeType", iTween.EaseType.easeOutBack);
		iTween.ScaleTo (coinText, tweenInterval);
	}

	void Update () {
		coinText.GetComponent<Text> ().text = FindObjectOfType<Player> ().coins + " coins";
	}
}
