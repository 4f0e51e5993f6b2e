/*
 * Handles the parts around the board: it opens and closes the three dialogs, plays sounds, opens a
 * share link and grants free coins. Each frame it turns typed characters and Escape into
 * GamePlayScene calls and passes screen size changes to every BasicUI. Player and GamePlayScene
 * are looked up with FindObjectOfType at each use, and each open method closes all dialogs first,
 * so at most one shows.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Runs the screen around the board: the hints, coin and rate dialogs, sounds, sharing, free
/// coins, and the keyboard, Escape and screen size.
/// </summary>
public class AppDirector : MonoBehaviour {

	public GameObject hintsDialog;
	public GameObject coinDialog;
	public GameObject rateDialog;

	public GameObject bombButton;
	public GameObject hideCharactersButton;
	public GameObject hideRevealButtonButton;

	private int screenWidth;
	private int screenHeight;

	public bool ReachLastArcadeLevel () {
		// True once the level to play is past the last one, e.g. level 121 with 120 levels.
		return FindObjectOfType<Player> ().currentArcadeLevel > WebLevel.GetSingleton ().getNumberOfLevels ();
	}

	/// <summary>
	/// bombs is how many letters one bomb removes; the bomb is usable only when it removes any.
	/// </summary>
	public void OpenHintsDialog (int bombs, bool offerHideCharacters, bool offerHideRevealButton) {
		CloseDialog ();
		hintsDialog.SetActive (true);
		// With 0 the bomb button stays visible but cannot be tapped.
		bombButton.GetComponent<Button> ().interactable = (bombs > 0);
		bombButton.GetComponentInChildren<Text> ().text = "Remove " + bombs + " letters";
		hideCharactersButton.SetActive (offerHideCharacters);
		hideRevealButtonButton.SetActive (offerHideRevealButton);
	}

	public void OpenCoinDialog () {
		CloseDialog ();
		coinDialog.SetActive (true);
	}

	public void OpenRateDialog () {
		CloseDialog ();
		rateDialog.SetActive (true);
	}

	public void CloseDialog () {
		hintsDialog.SetActive (false);
		coinDialog.SetActive (false);
		rateDialog.SetActive (false);
	}

	public void PlaySfx (string sfxName, float volume) {
		GetComponent<AudioSource> ().PlayOneShot (Resources.Load ("Sounds/" + sfxName) as AudioClip, volume);
	}

	public void ShareLevel (int level) {
		var webLevel = WebLevel.GetSingleton ();
		// Builds a text from the level's four clue words plus a store link, then escapes it into a
		// tweet intent address.
		string text = "Which word goes with " + webLevel.getWordOfLevelAtIndex (level, 0) + ", " + webLevel.getWordOfLevelAtIndex (level, 1) + ", " + webLevel.getWordOfLevelAtIndex (level, 2) + " and " + webLevel.getWordOfLevelAtIndex (level, 3) + "? https://play.google.com/store/apps/details?id=" + Application.identifier;
		Application.OpenURL ("https://twitter.com/intent/tweet?text=" + Uri.EscapeDataString (text));
	}

	public void ClaimFreeCoins () {
		var player = FindObjectOfType<Player> ();
		player.coins += GameConfig.FreeCoins;
		// The next free coins are due one hour from now, as Unix milliseconds in UTC; Save writes
		// this in the next frame.
		player.freeGoldRegenCounter = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds () + GameConfig.FreeCoinsCooldownMs;
		player.Save ();
	}

	void Update () {
		var gamePlayScene = FindObjectOfType<GamePlayScene> ();
		// Each character typed since the last frame is handled in order; digits and punctuation
		// other than space are dropped.
		foreach (char character in Input.inputString) {
			if (character == '\b') {
				gamePlayScene.OnDeleteKeyPressed ();
			} else if (character == ' ') {
				gamePlayScene.OnSpaceKeyPressed ();
			} else if (char.IsLetter (character)) {
				gamePlayScene.EnterCharacter (character.ToString ());
			}
		}

		if (Input.GetKeyDown (KeyCode.Escape) && gamePlayScene.CanExit ()) {
			Application.Quit ();
		}

		// Both sizes start at 0, so the first frame always lays out every BasicUI.
		if (Screen.width != screenWidth || Screen.height != screenHeight) {
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			foreach (var basicUI in FindObjectsOfType<BasicUI> ()) {
				basicUI.UpdateSize ();
			}
		}
	}
}
