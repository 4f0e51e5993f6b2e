/*
 * Runs one round of a word puzzle: it lays out answer slots and a tray of letter buttons for a
 * level, moves letters between them as the player taps or types, and detects when the slots spell
 * the answer. EnterGame loads the mode's level and booster counts from Player, clears the previous
 * round, and GoToLevel builds the new one. UpdateBoosterStates then rebuilds reveals and bombs
 * from those counts. Every letter move ends in CheckAnswer, which on a match sets won, blocks
 * input through GlobalState.allowUserInput and starts a chain of tweens that turns input back on
 * once the continue button has grown in. Update also pulses the hints button, shows the free-coins
 * countdown and handles finished rewarded ads.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class GamePlayScene : BasicUI {

	public GameObject background;
	public GameObject foreground;

	public GameObject characterTray;
	public GameObject answerTray;

	public GameObject answerSlotLayer;

	public GameObject wordText1;
	public GameObject wordText2;
	public GameObject wordText3;
	public GameObject wordText4;

	/// <summary>
	/// Copied from Player's arcade or random fields in EnterGame. After a booster purchase,
	/// WaitForUseBooster copies back only the value that booster changed.
	/// </summary>
	private int currentGameMode;
	private int currentLevel;
	private int currentSubLevel;
	private int currentBombCount;
	private int currentRevealCount;
	/// <summary>
	/// Seconds until the hints button pulses again; Update counts it down and resets it to 6.
	/// </summary>
	private float timeLeft = 6;
	private bool won = false;
	/// <summary>
	/// Continue presses since the rate dialog last opened; starting at 7 makes the second continue
	/// the first one that can show it.
	/// </summary>
	private int counterForRate = 7;
	/// <summary>
	/// Continue presses since an interstitial last showed; starting at 8 makes the second continue
	/// the first one that can show one.
	/// </summary>
	private int counterForAds = 8;

	private List<GameObject> answerSlots = new List<GameObject> ();
	private List<GameObject> characterButtons = new List<GameObject> ();

	/// <summary>
	/// answerString is what the slots must spell, one slot per character; fullAnswerString is only
	/// displayed and fed to the end-screen lookup button, with spaces turned into plus signs there.
	/// </summary>
	private string answerString = string.Empty;
	private string fullAnswerString = string.Empty;

	/// <summary>
	/// Local width of the slot row, used to center answerSlotLayer.
	/// </summary>
	private float totalAnswerSlotWidth;

	public GameObject syncText;
	public GameObject clearedText;
	public GameObject clearedText1;
	public GameObject clearedText2;
	public GameObject clearedText3;
	public GameObject clearedText4;
	public GameObject clearedText5;
	public GameObject continueButton;
	public GameObject endGameElement;

	public GameObject clearButton;
	public GameObject shareButton;
	public GameObject shuffleButton;
	public GameObject rateButton;
	public GameObject likeButton;
	public GameObject freeCoinsButton;

	public GameObject hintsButton;

	/// <summary>
	/// Which reward a pending rewarded ad is for; Update sets it back to 0 after handling a
	/// completion.
	/// </summary>
	int watchingAdType;

	/// <summary>
	/// The clear button stays disabled until a letter placed by the player sits in a slot.
	/// </summary>
	void Awake() {
		endGameElement.SetActive (false);
		clearButton.GetComponent<Button> ().interactable = false;
	}

	void Start() {
		rateButton.SetActive (true);
		likeButton.SetActive (false);
	}

	/// <summary>
	/// Returns false, with no state changed, when arcade mode has no further level;
	/// OnContinueButtonPressed uses that to skip the rate and ad prompts. Otherwise it loads the
	/// mode's level, sub-level and booster counts from Player and rebuilds the board.
	/// </summary>
	public bool EnterGame(int gameMode) {
		if (gameMode == GameState.modeArcade && FindObjectOfType<AppDirector> ().ReachLastArcadeLevel ()) {
			return false;
		}

		currentGameMode = gameMode;
		var player = FindObjectOfType<Player> ();
		if (currentGameMode == GameState.modeArcade) {
			currentLevel = player.currentArcadeLevel;
			currentSubLevel = player.currentArcadeSubLevel;
			currentBombCount = player.currentArcadeBombCount;
			currentRevealCount = player.currentArcadeRevealCount;
		} else if (currentGameMode == GameState.modeRandom) {
			currentLevel = player.currentRandomLevel;
			currentSubLevel = player.currentRandomSubLevel;
			currentBombCount = player.currentRandomBombCount;
			currentRevealCount = player.currentRandomRevealCount;
		}

		// Old slots and buttons must be destroyed before GoToLevel runs, because GoToLevel only
		// appends to the same lists.
		InitiateParameters ();
		continueButton.SetActive (false);
		// A duration of 0 hides the sync message at once.
		syncText.GetComponent<Text> ().CrossFadeAlpha (0, 0, false);
		endGameElement.SetActive (false);
		clearedText.SetActive (false);

		GoToLevel (currentLevel);

		FindObjectOfType<TopBar> ().SetDisplayingLevel (currentLevel);
		FindObjectOfType<TopBar>().GoToGamePlayState();

		// Reapplies reveals and bombs against the counts loaded above, then syncs the clear button
		// with the fresh slots.
		UpdateBoosterStates ();
		UpdateClearButton ();

		if (currentGameMode == GameState.modeArcade && currentLevel == 1) {
			ShowTutorialScene();
		}

		UpdateSize ();

		return true;
	}

	/// <summary>
	/// Charges the player for a booster through Player. If the player can afford it,
	/// WaitForUseBooster waits for the save to finish before refreshing the board; otherwise the
	/// coin dialog opens. Types 4 and 5 buy a sub-level with a rule bit OR'd into the current
	/// sub-level value.
	/// </summary>
	public void ConfirmUsingBooster(int confirmedBoosterType) {
		Player player =  FindObjectOfType<Player> ();
		if (player.CanUseBooster (confirmedBoosterType)) {
			if (confirmedBoosterType == GameState.boosterReveal) {
				player.UseBooster (GameState.boosterReveal, currentGameMode);
			} else if (confirmedBoosterType == GameState.boosterBomb) {
				player.UseBooster (GameState.boosterBomb, currentGameMode);
			} else if (confirmedBoosterType == GameState.boosterSkip) {
				FindObjectOfType<Player> ().SkipLevel (currentGameMode, answerString.Length);
			} else if (confirmedBoosterType == 4) {
				// OR keeps rule bits already bought, so buying the same rule twice leaves the
				// value unchanged.
				FindObjectOfType<Player> ().BuySubLevel (currentGameMode, currentSubLevel | GameState.ruleHideCharacters);
			} else if (confirmedBoosterType == 5) {
				FindObjectOfType<Player> ().BuySubLevel (currentGameMode, currentSubLevel | GameState.ruleHideRevealButton);
			} else {
				//wrong case
			}

			StartCoroutine (WaitForUseBooster (player, confirmedBoosterType));
			return;
		} else {
			FindObjectOfType<AppDirector> ().OpenCoinDialog ();
		}
	}

	/// <summary>
	/// Polls once a second until Player stops syncing. After a clean sync it closes the dialog,
	/// copies back from Player only the count this booster changed, and reruns UpdateBoosterStates
	/// so the new count shows on the board.
	/// </summary>
	IEnumerator WaitForUseBooster(Player player, int confirmedBoosterType) {
		while (player.IsSyncing()) {
			yield return new WaitForSeconds (1);
		}

		if (player.GotSyncError ()) {

		} else {
			FindObjectOfType<AppDirector>().CloseDialog();

			if (confirmedBoosterType == GameState.boosterReveal) {
				if (currentGameMode == GameState.modeArcade) {
					currentRevealCount = FindObjectOfType<Player> ().currentArcadeRevealCount;
				} else if (currentGameMode == GameState.modeRandom) {
					currentRevealCount = FindObjectOfType<Player> ().currentRandomRevealCount;
				}
			} else if (confirmedBoosterType == GameState.boosterBomb) {
				if (currentGameMode == GameState.modeArcade) {
					currentBombCount = FindObjectOfType<Player> ().currentArcadeBombCount;
				} else if (currentGameMode == GameState.modeRandom) {
					currentBombCount = FindObjectOfType<Player> ().currentRandomBombCount;
				}
			} else if (confirmedBoosterType == GameState.boosterSkip) {
				// Setting reveals to the answer length makes UpdateBoosterStates reveal every
				// slot, and its CheckAnswer call then finds the word complete and triggers the
				// win. Example: a 6-letter answer gets currentRevealCount 6.
				currentRevealCount = answerString.Length;
			} else if (confirmedBoosterType == 4 || confirmedBoosterType == 5) {
				if (currentGameMode == GameState.modeArcade) {
					currentSubLevel = FindObjectOfType<Player> ().currentArcadeSubLevel;
				} else if (currentGameMode == GameState.modeRandom) {
					currentSubLevel = FindObjectOfType<Player> ().currentRandomSubLevel;
				}
			}

			UpdateBoosterStates ();
			UpdateSubLevelState ();
		}

		Debug.Log ("end WaitForUseBooster");
	}

	/// <summary>
	/// Leaving is allowed only while the round is in play: not won and the end screen hidden.
	/// </summary>
	public bool CanExit() {
		return (endGameElement != null && endGameElement.activeSelf == false && !won);
	}

	/// <summary>
	/// Keyboard entry matches case-insensitively and uses the first tray button with that letter
	/// that is neither bombed nor already placed. A letter with no free button is ignored.
	/// </summary>
	public void EnterCharacter(string incharacter) {
		if (!GlobalState.allowUserInput || won) {
			return;
		}

		for(int i=0; i < characterButtons.Count; i++) {
			var characterButton = characterButtons [i];
			var characterButtonComponent = characterButton.GetComponent<CharacterButton> ();
			if (!characterButtonComponent.bombed && !characterButtonComponent.used && characterButtonComponent.characterString.ToUpper () == incharacter.ToUpper ()) {
				PressCharacterButton (characterButton.GetComponent<CharacterButton> ());
				break;
			}
		}
	}

	/// <summary>
	/// Counts bombed buttons to size the hints dialog. Example: a 7-letter answer with 3 bombed
	/// gives 13 - 7 - 3 = 3 free slots, capped at 3; a 10-letter answer with 2 bombed gives 1. The
	/// two flags tell the dialog whether each rule bit is still unset in currentSubLevel.
	/// </summary>
	public void OnHintButtonPressed() {
		if (!GlobalState.allowUserInput || won) {
			return;
		}
		FindObjectOfType<AppDirector>().PlaySfx("place", 1.0f);

		int sumOfBombed = 0;
		for (int i = 0; i < characterButtons.Count; i++) {
			var characterButton = characterButtons [i];
			var characterButtonComponent = characterButton.GetComponent<CharacterButton> ();
			if (characterButtonComponent.bombed) {
				sumOfBombed ++;
			}
		}

		Debug.Log ("answerString.Length: " + answerString.Length);
		Debug.Log ("sumOfBombed: " + sumOfBombed);

		int numberOfFreeSlot = 13 - answerString.Length - sumOfBombed;
		FindObjectOfType<AppDirector>().OpenHintsDialog(Mathf.Min(numberOfFreeSlot, 3), ((currentSubLevel & GameState.ruleHideCharacters) != GameState.ruleHideCharacters), ((currentSubLevel & GameState.ruleHideRevealButton) != GameState.ruleHideRevealButton));
	}

	/// <summary>
	/// Reruns EnterGame for the same mode, then shows at most one of the rate dialog or an
	/// interstitial on each press.
	/// </summary>
	public void OnContinueButtonPressed() {
		if (!GlobalState.allowUserInput) {
			return;
		}
		FindObjectOfType<AppDirector>().PlaySfx("place", 1.0f);
		won = false;
		bool gotLevel = EnterGame(currentGameMode);
		bool gotRate = false;
		if (gotLevel) {
			if (currentGameMode == GameState.modeArcade) {
				FindObjectOfType<TopBar>().PlayEarnedCoinAnimation();
			}

			var player = FindObjectOfType<Player> ();
			if (player.rateMode == GameState.rateDisplay) {
				// With rate display on, the counter climbs to 8 and then holds there until the
				// level condition lets the dialog open. Opening resets it to 0, so after that the
				// dialog can appear again only on the ninth press.
				if (counterForRate < 8) {
					counterForRate ++;
				} else {
					if (currentLevel >= 17 || currentGameMode != GameState.modeArcade) {
						FindObjectOfType<AppDirector>().OpenRateDialog();
						counterForRate = 0;
						gotRate = true;
					}
				}
			}

			// Interstitials follow the same pattern with a limit of 9. The counter resets only
			// when an ad is actually shown, and no ad is shown on a press that opened the rate
			// dialog, for buyers (purchased above 0), or below level 10. After a reset, the tenth
			// press is the next one that can show an ad.
			if (counterForAds < 9) {
				counterForAds ++;
			} else {
				if (!gotRate) {
					if (player.purchased <= 0) {//not paid
						if (currentLevel >= 10) {
							if (AdsHelper.GetSingleton ().IsThereAnyAdsReady ()) {
								counterForAds = 0;
								AdsHelper.GetSingleton ().ShowAds ();
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Space acts as continue only while the end screen is shown.
	/// </summary>
	public void OnSpaceKeyPressed() {
		if (!GlobalState.allowUserInput) {
			return;
		}

		if (endGameElement.activeSelf) {
			OnContinueButtonPressed ();
		}
	}

	/// <summary>
	/// Walks from the last slot back and returns the rightmost letter the player placed, skipping
	/// revealed slots.
	/// </summary>
	public void OnDeleteKeyPressed() {
		if (!GlobalState.allowUserInput || won) {
			return;
		}

		for (int i=answerSlots.Count-1; i>=0; i--) {
			var answerSlot = answerSlots [i];
			var answerSlotComponent = answerSlot.GetComponent<AnswerSlot> ();
			if (!answerSlotComponent.revealed && answerSlotComponent.characterString != string.Empty) {
				PressAnswerSlot (answerSlot.GetComponent<AnswerSlot> (), true);
				break;
			}
		}
	}

	public void OnShuffleButtonPressed() {
		if (!GlobalState.allowUserInput || won) {
			return;
		}
		FindObjectOfType<AppDirector>().PlaySfx("place", 1.0f);

		ShuffleCharactersButton ();
	}

	/// <summary>
	/// Fisher–Yates shuffle: Random.Range with ints excludes the max, so each index i swaps with
	/// one from i to the end. The grid is then re-laid in the new order.
	/// </summary>
	void ShuffleCharactersButton() {
		for (int i=0; i<characterButtons.Count; i++) {
			var temp = characterButtons [i];
			int randomIndex = UnityEngine.Random.Range(i, characterButtons.Count);
			characterButtons[i] = characterButtons[randomIndex];
			characterButtons[randomIndex] = temp;
		}

		UpdateCharacterButtonPositions ();
	}

	/// <summary>
	/// Pulls back every letter the player placed; one sound plays here, and needSfx false keeps
	/// each slot silent.
	/// </summary>
	public void OnClearButtonPressed() {
		if (!GlobalState.allowUserInput || won) {
			return;
		}
		FindObjectOfType<AppDirector>().PlaySfx("pull-back", 1.0f);

		for (int i=answerSlots.Count-1; i>=0; i--) {
			var answerSlot = answerSlots [i];
			var answerSlotComponent = answerSlot.GetComponent<AnswerSlot> ();
			if (!answerSlotComponent.revealed && answerSlotComponent.characterString != string.Empty) {
				PressAnswerSlot (answerSlot.GetComponent<AnswerSlot> (), false);
			}
		}
	}

	/// <summary>
	/// Marks rating as done before opening the store page for this app's identifier, so Update
	/// hides the rate button from then on.
	/// </summary>
	public void OnRateButtonPressed() {
		if (!GlobalState.allowUserInput || won) {
			return;
		}
		FindObjectOfType<AppDirector>().PlaySfx("place", 1.0f);

		FindObjectOfType<Player> ().SaveRateMode (GameState.rateDone);
		Application.OpenURL ("market://details?id=" + Application.identifier);
	}

	/// <summary>
	/// Only records rating as done.
	/// </summary>
	public void OnLikeButtonPressed() {
		if (!GlobalState.allowUserInput || won) {
			return;
		}
		FindObjectOfType<AppDirector>().PlaySfx("place", 1.0f);

		FindObjectOfType<Player> ().SaveRateMode (GameState.rateDone);
	}

	public void OnShareButtonPressed() {
		if (!GlobalState.allowUserInput || won) {
			return;
		}
		FindObjectOfType<AppDirector>().PlaySfx("place", 1.0f);

		FindObjectOfType<AppDirector> ().ShareLevel (currentLevel);
	}

	/// <summary>
	/// Builds the board for a level: four clue words, one slot per answer character and one button
	/// per available character. Callers must clear the old slots and buttons first, since this only
	/// appends.
	/// </summary>
	void GoToLevel(int inlevel) {
		// Fades the foreground out over half a second, ignoring time scale.
		foreground.GetComponent<Image> ().CrossFadeAlpha (0, 0.5f, true);

		currentLevel = inlevel;

		// Insertion sort of the four clue words: shorter words first, equal lengths ordered by
		// String.Compare. Example: CAT, DOG, BIRD, ANT ends as ANT, CAT, DOG, BIRD, because ANT
		// sorts before CAT at equal length and BIRD is appended after all shorter words. Indexing
		// 0 to 3 below needs four words.
		var tempWordTextList = new List<string> ();
		for (int i=0; i < 4; i++) {
			string currentWord = WebLevel.GetSingleton ().getWordOfLevelAtIndex (currentLevel, i);
			if (tempWordTextList.Count <= 0) {
				tempWordTextList.Add (currentWord);
			} else {
				var added = false;
				for (int j=0; j<tempWordTextList.Count; j++) {
					string compWord = tempWordTextList [j];
					if (currentWord.Length < compWord.Length) {
						tempWordTextList.Insert (j, currentWord);
						added = true;
						break;
					} else if (currentWord.Length == compWord.Length) {
						if (String.Compare (currentWord, compWord) < 0) {
							tempWordTextList.Insert (j, currentWord);
							added = true;
							break;
						}
					}
				}
				if (!added) {
					tempWordTextList.Add (currentWord);
					added = true;
				}
			}
		}
		wordText1.GetComponent<Text>().text = tempWordTextList[0];
		wordText2.GetComponent<Text>().text = tempWordTextList[1];
		wordText3.GetComponent<Text>().text = tempWordTextList[2];
		wordText4.GetComponent<Text>().text = tempWordTextList[3];

		answerString = WebLevel.GetSingleton ().getAnswerOfLevel (currentLevel);
		fullAnswerString = WebLevel.GetSingleton ().getFullAnswerOfLevel (currentLevel);
		// Slots sit 118 units apart starting at x 53. The row width counts 118 per slot except 106
		// for the last. Example: 5 letters give 4 × 118 + 106 = 578.
		char[] answerArray = answerString.ToCharArray ();
		totalAnswerSlotWidth = 0;
		for (int i=0; i<answerArray.Length; i++) {
			var character = answerArray [i].ToString ();
			var answerSlot = Instantiate (Resources.Load ("Prefabs/AnswerSlot")) as GameObject;
			answerSlot.GetComponent<AnswerSlot> ().InitWithAnswerCharacter (character);
			answerSlot.transform.SetParent (answerSlotLayer.transform, false);
			answerSlot.transform.localPosition = new Vector3 (53 + 118 * i, 0, 0);
			answerSlots.Add (answerSlot);

			if (i + 1 >= answerArray.Length) {
				//this is last answer slot
				totalAnswerSlotWidth += 106;
			} else {
				totalAnswerSlotWidth += 118;
			}
		}

		// Long answers shrink the row: 11, 12 and 13 letters scale to 0.9, 0.85 and 0.8, and any
		// other length stays at 1.
		if (answerArray.Length == 11) {
			answerSlotLayer.transform.localScale = new Vector3 (0.9f, 0.9f, 1.0f);
		} else if (answerArray.Length == 12) {
			answerSlotLayer.transform.localScale = new Vector3 (0.85f, 0.85f, 1.0f);
		} else if (answerArray.Length == 13) {
			answerSlotLayer.transform.localScale = new Vector3 (0.8f, 0.8f, 1.0f);
		} else {
			answerSlotLayer.transform.localScale = new Vector3 (1, 1, 1);
		}

		// Shifts the layer left by half the scaled width to center the row. Example: 12 letters
		// give width 1404 at scale 0.85, so x is -1404 × 0.5 × 0.85 = -596.7.
		answerSlotLayer.transform.localPosition = new Vector3 (-totalAnswerSlotWidth * 0.5f * answerSlotLayer.transform.localScale.x, 0, 0);

		// Buttons are created in the order of the level's string and only placed later by
		// UpdateCharacterButtonPositions.
		string availableCharacters = WebLevel.GetSingleton().getAvailableCharactersOfLevel(currentLevel);
		char[] availableArray = availableCharacters.ToCharArray ();
		for (int i=0; i<availableArray.Length; i++) {
			var character = availableArray [i].ToString ();
			var characterButton = Instantiate (Resources.Load ("Prefabs/CharacterButton")) as GameObject;
			characterButton.GetComponent<CharacterButton> ().InitWithCharacter (character);
			characterButton.transform.SetParent (characterTray.transform, false);
			characterButtons.Add (characterButton);
		}

		UpdateCharacterButtonPositions ();

		UpdateBoosterStates ();
		UpdateSubLevelState ();
	}

	/// <summary>
	/// Lays buttons in rows of seven, 170 apart horizontally and 180 apart vertically, starting
	/// from (-510, -90). Example: index 9 is row 1, column 2, at (-170, 90).
	/// </summary>
	void UpdateCharacterButtonPositions() {
		int row = 0;
		int column = 0;
		for(int i=0;i<characterButtons.Count;i++) {
			var characterButton = characterButtons[i];
			row = Mathf.FloorToInt (i / 7);
			column = i % 7;

			characterButton.transform.localPosition = new Vector3 (-510 + 170 * column, -90 + 180 * row, 0);
		}
	}

	void ShowTutorialScene() {
	}

	/// <summary>
	/// Empties both lists, destroying each object as it is removed.
	/// </summary>
	void InitiateParameters() {
		while (answerSlots.Count > 0) {
			var answerSlot = answerSlots [0];
			answerSlots.RemoveAt (0);
			Destroy (answerSlot);
		}

		while (characterButtons.Count > 0) {
			var characterButton = characterButtons [0];
			characterButtons.RemoveAt (0);
			Destroy (characterButton);
		}
	}

	/// <summary>
	/// Recomputes booster effects from scratch: every slot and button is reset, then reveals and
	/// bombs are applied from currentRevealCount and currentBombCount.
	/// </summary>
	void UpdateBoosterStates() {
		for (int i=0; i<answerSlots.Count; i++) {
			var answerSlot = answerSlots [i];
			var answerSlotComponent = answerSlot.GetComponent<AnswerSlot> ();
			answerSlotComponent.ResetAll ();
		}

		// availableCharacterButtons starts as all buttons. For each answer character, one matching
		// button is taken out, scanning from the end, so what remains are buttons the answer does
		// not need. Example: answer AB with tray A, B, A, C leaves the first A and the C.
		var availableCharacterButtons = new List<GameObject> ();
		for (int j=0; j < characterButtons.Count; j++) {
			var characterButton = characterButtons [j];
			var characterButtonComponent = characterButton.GetComponent<CharacterButton> ();
			characterButtonComponent.ResetAll ();
			availableCharacterButtons.Add (characterButton);
		}

		char[] answerArray = answerString.ToCharArray ();
		for (int i=0; i<answerArray.Length; i++) {
			var character = answerArray [i].ToString ();
			for (int j=availableCharacterButtons.Count-1; j>=0; j--) {
				var characterButton = availableCharacterButtons [j];
				var characterButtonComponent = characterButton.GetComponent<CharacterButton> ();
				if (characterButtonComponent.characterString == character) {
					availableCharacterButtons.RemoveAt (j);
					break;
				}
			}
		}

		//reveal boosters
		for (int i=0; i<answerSlots.Count && i<currentRevealCount; i++) {
			// Reveals the first currentRevealCount slots in order. Each reveal uses up an unused
			// button with the same letter that the answer needs, meaning one absent from
			// availableCharacterButtons.
			var answerSlot = answerSlots [i];
			var answerSlotComponent = answerSlot.GetComponent<AnswerSlot> ();
			answerSlotComponent.Reveal ();

			for (int j=0; j < characterButtons.Count; j++) {
				var characterButton = characterButtons [j];
				var characterButtonComponent = characterButton.GetComponent<CharacterButton> ();
				if (!characterButtonComponent.used && availableCharacterButtons.IndexOf(characterButton) < 0 && characterButtonComponent.characterString == answerSlotComponent.characterString) {
					characterButtonComponent.UseCharacter();
					break;
				}
			}
		}

		//bomb boosters
		for (int j=0; j<availableCharacterButtons.Count && j<(currentBombCount * 3); j++) {
			var characterButton = availableCharacterButtons [j];
			var characterButtonComponent = characterButton.GetComponent<CharacterButton> ();
			characterButtonComponent.Bomb();
		}

		// Ends in CheckAnswer, so reveals that fill the whole answer count as a win.
		CheckAnswer ();
	}

	/// <summary>
	/// Sends the slot's letter back to the tray by releasing the first used, unbombed button with
	/// that letter. If no button matches, the slot keeps its letter and nothing else runs.
	/// </summary>
	public void PressAnswerSlot(AnswerSlot answerSlot, bool needSfx = true) {
		string character = answerSlot.characterString;
		for (int i = 0; i < characterButtons.Count; i++) {
			var characterButton = characterButtons [i];
			var characterButtonComponent = characterButton.GetComponent<CharacterButton> ();
			if (!characterButtonComponent.bombed && characterButtonComponent.used && characterButtonComponent.characterString == character) {
				answerSlot.RemoveCharacter ();
				characterButtonComponent.ReleaseCharacter ();

				UpdateClearButton ();
				if (needSfx) {
					FindObjectOfType<AppDirector> ().PlaySfx ("pull-back", 1.0f);
				}
				CheckAnswer ();
				break;
			}
		}
	}

	/// <summary>
	/// Puts the letter into the leftmost slot that is empty and not revealed, and marks the button
	/// used; with no such slot the press does nothing. The place sound is skipped on a win, where
	/// CheckAnswer plays its own.
	/// </summary>
	public void PressCharacterButton(CharacterButton characterButton) {
		string character = characterButton.characterString;
		for (int i = 0; i < answerSlots.Count; i++) {
			var answerSlot = answerSlots [i];
			var answerSlotComponent = answerSlot.GetComponent<AnswerSlot> ();
			if (answerSlotComponent.characterString == string.Empty && !answerSlotComponent.revealed) {
				answerSlotComponent.EnterCharacter (character);
				characterButton.UseCharacter ();

				UpdateClearButton ();
				CheckAnswer ();
				if (!won) {
					FindObjectOfType<AppDirector> ().PlaySfx ("place", 1.0f);
				}
				break;
			}
		}
	}

	/// <summary>
	/// The clear button is usable only when at least one slot holds a letter the player placed;
	/// revealed letters do not count.
	/// </summary>
	void UpdateClearButton() {
		int numberOfUserInputAnswerSlot = 0;
		for (int i=0; i<answerSlots.Count; i++) {
			var answerSlot = answerSlots [i];
			var answerSlotComponent = answerSlot.GetComponent<AnswerSlot> ();
			if (!answerSlotComponent.revealed && answerSlotComponent.characterString != string.Empty) {
				numberOfUserInputAnswerSlot ++;
			}
		}
		clearButton.GetComponent<Button> ().interactable = (numberOfUserInputAnswerSlot > 0);
	}

	/// <summary>
	/// Builds the spelled string by joining slot contents in order. An exact match wins: progress
	/// is reported to Player, input is blocked and the win animation starts. Otherwise each
	/// non-revealed slot shows as wrong only when the spelled string is as long as the answer, that
	/// is, when every slot is filled.
	/// </summary>
	void CheckAnswer() {
		string currentAnswer = string.Empty;
		for (int i=0; i<answerSlots.Count; i++) {
			var answerSlot = answerSlots [i];
			var answerSlotComponent = answerSlot.GetComponent<AnswerSlot> ();
			currentAnswer += answerSlotComponent.characterString;
		}

		if (currentAnswer == answerString) {
			Debug.Log ("WIN!");
			won = true;

			// Arcade mode records the win; random mode starts the next random level in Player.
			if (currentGameMode == GameState.modeArcade) {
				FindObjectOfType<Player>().wonArcade();
			} else if (currentGameMode == GameState.modeRandom) {
				FindObjectOfType<Player>().startRandomLevel();
			}
			FindObjectOfType<AppDirector>().PlaySfx("correct", 1.0f);

			GlobalState.allowUserInput = false;
			PlayWonAnimation();
		}

		for (int i=0; i<answerSlots.Count; i++) {
			var answerSlot = answerSlots [i];
			var answerSlotComponent = answerSlot.GetComponent<AnswerSlot> ();
			if (answerSlotComponent.revealed) {
				continue;
			}

			if (won) {
				answerSlotComponent.EnterCorrectState ();
			} else if (currentAnswer.Length == answerString.Length) {
				answerSlotComponent.EnterWrongState ();
			} else {
				answerSlotComponent.EnterNormalState ();
			}
		}
	}

	/// <summary>
	/// Fades the foreground to white over one second, then iTween calls PlayWonAnimationForReal on
	/// this object.
	/// </summary>
	public void PlayWonAnimation() {
		Debug.Log ("PlayWonAnimation");

		FindObjectOfType<TopBar>().GoToWonState();

		var tweenInterval = new Hashtable ();
		tweenInterval.Add ("color", Color.white);
		tweenInterval.Add ("time", 1.0f);
		tweenInterval.Add ("looptype", iTween.LoopType.none);
		tweenInterval.Add ("oncomplete", "PlayWonAnimationForReal");
		tweenInterval.Add ("oncompletetarget", gameObject);
		iTween.ColorTo(foreground, tweenInterval);
	}

	/// <summary>
	/// Fades the foreground back in, shows the end screen and points each lookup button at its
	/// word, lowercased with spaces as plus signs. It then runs the next step with a one-second
	/// tween delay.
	/// </summary>
	public void PlayWonAnimationForReal() {
		Debug.Log ("PlayWonAnimationForReal");

		foreground.GetComponent<Image>().CrossFadeAlpha(1, 0.5f, false);

		endGameElement.SetActive (true);

		clearedText1.GetComponentInChildren<UrlButton> ().SetUrl ("https://www.google.co.th/#q=define+" + fullAnswerString.ToLower ().Replace (' ', '+'));
		clearedText2.GetComponentInChildren<UrlButton> ().SetUrl ("https://www.google.co.th/#q=define+" + wordText1.GetComponent<Text> ().text.ToLower ().Replace (' ', '+'));
		clearedText3.GetComponentInChildren<UrlButton> ().SetUrl ("https://www.google.co.th/#q=define+" + wordText2.GetComponent<Text> ().text.ToLower ().Replace (' ', '+'));
		clearedText4.GetComponentInChildren<UrlButton> ().SetUrl ("https://www.google.co.th/#q=define+" + wordText3.GetComponent<Text> ().text.ToLower ().Replace (' ', '+'));
		clearedText5.GetComponentInChildren<UrlButton> ().SetUrl ("https://www.google.co.th/#q=define+" + wordText4.GetComponent<Text> ().text.ToLower ().Replace (' ', '+'));

		PlayWonAnimationPart2(1);
	}

	/// <summary>
	/// If Player is still saving, the sync message fades in over delay seconds and WaitForWonArcade
	/// calls back with delay 0. Otherwise it fills the cleared texts, grows the cleared text, and
	/// grows the continue button 0.2 s later. The end of the continue button's tween is what gives
	/// input back.
	/// </summary>
	void PlayWonAnimationPart2(float delay) {
		Debug.Log ("PlayWonAnimationPart2: " + delay);

		if (FindObjectOfType<Player> ().IsSyncing()) {
			syncText.GetComponent<Text> ().CrossFadeAlpha (1, delay, false);
			StartCoroutine (WaitForWonArcade(FindObjectOfType<Player>()));
		} else {
			clearedText.SetActive(true);
			clearedText.transform.localScale = new Vector3 (0, 0, 1);

			if (currentGameMode == GameState.modeArcade) {
				clearedText2.GetComponent<Text> ().text = wordText1.GetComponent<Text> ().text;
				clearedText3.GetComponent<Text> ().text = wordText2.GetComponent<Text> ().text;
				clearedText4.GetComponent<Text> ().text = wordText3.GetComponent<Text> ().text;
				clearedText5.GetComponent<Text> ().text = wordText4.GetComponent<Text> ().text;
				// Arcade mode shows the answer between dashes plus the four clue words; random
				// mode writes one combined message into clearedText.
				clearedText1.GetComponent<Text> ().text = "-  " +  WebLevel.GetSingleton ().getFullAnswerOfLevel (currentLevel) + "  -";
			} else if (currentGameMode == GameState.modeRandom) {
				clearedText.GetComponent<Text> ().text = "The answer was\n\n" +  WebLevel.GetSingleton ().getFullAnswerOfLevel (currentLevel) + "\n" + "\n" + "Cleared!";
			}

			var tweenInterval = new Hashtable ();
			tweenInterval.Add ("scale", new Vector3 (1, 1, 1));
			tweenInterval.Add ("time", 0.6);
			tweenInterval.Add ("delay", delay);
			tweenInterval.Add ("looptype", iTween.LoopType.none);
			tweenInterval.Add ("easeType", iTween.EaseType.easeOutBack);
			tweenInterval.Add ("onstart", "PlayStars");
			tweenInterval.Add ("onstarttarget", gameObject);
			iTween.ScaleTo(clearedText, tweenInterval);

			continueButton.SetActive (true);
			syncText.GetComponent<Text> ().CrossFadeAlpha (0, 0, false);
			continueButton.transform.localScale = new Vector3 (0, 0, 1);
			tweenInterval = new Hashtable ();
			tweenInterval.Add ("scale", new Vector3 (1, 1, 1));
			tweenInterval.Add ("time", 0.6);
			tweenInterval.Add ("delay", delay + 0.2f);
			tweenInterval.Add ("looptype", iTween.LoopType.none);
			tweenInterval.Add ("easeType", iTween.EaseType.easeOutBack);
			tweenInterval.Add ("oncomplete", "DoneContinueButtonTween");
			tweenInterval.Add ("oncompletetarget", gameObject);
			iTween.ScaleTo(continueButton, tweenInterval);
		}
	}

	/// <summary>
	/// Polls every second until syncing ends.
	/// </summary>
	IEnumerator WaitForWonArcade(Player player) {
		while (player.IsSyncing()) {
			yield return new WaitForSeconds (1);
		}

		// On a sync error the save is tried again, and the continue button appears once it goes
		// through.
		if (player.GotSyncError ()) {
			syncText.GetComponent<Text> ().text = "Connection Lost";
			player.Save ();
			StartCoroutine (WaitForWonArcade (player));
		} else {
			PlayWonAnimationPart2(0);
		}
	}

	/// <summary>
	/// Called by iTween when the continue button finishes growing; it is the only place in this
	/// class that turns input back on after a win.
	/// </summary>
	void DoneContinueButtonTween() {
		GlobalState.allowUserInput = true;
	}

	/// <summary>
	/// Spawns a one-shot star burst at the cleared text, placed in front at z -3, adds
	/// ParticleSystemAutoDestroy to it and plays the victory sound at quarter volume.
	/// </summary>
	void PlayStars(){
		var manyStarsEffect = Instantiate (Resources.Load("Prefabs/StarsYellow")) as GameObject;
		manyStarsEffect.transform.position = new Vector3 (clearedText.transform.position.x, clearedText.transform.position.y, -3);
		manyStarsEffect.GetComponent<ParticleSystem> ().startSize = 1.2f * GlobalState.MinRatio;
		manyStarsEffect.GetComponent<ParticleSystem> ().startSize = 1.6f * GlobalState.MinRatio;
		manyStarsEffect.GetComponent<ParticleSystem> ().loop = false;
		manyStarsEffect.AddComponent<ParticleSystemAutoDestroy> ();

		FindObjectOfType<AppDirector>().PlaySfx("victory", 0.25f);
	}

	void UpdateSubLevelState() {
	}

	/// <summary>
	/// Runs every frame: keeps rate and like visibility in step with Player, pulses the hints
	/// button, refreshes the free-coins label and handles finished rewarded ads.
	/// </summary>
	void Update() {
		var player = FindObjectOfType<Player>();
		rateButton.SetActive (player.rateMode != GameState.rateDone);
		likeButton.SetActive (false);

		timeLeft -= Time.deltaTime;
		// Every 6 seconds the hints button jumps to 1.15 and eases back to 1 over 0.6 s.
		if (timeLeft < 0) {
			hintsButton.transform.localScale = new Vector3 (1.15f, 1.15f, 1);
			float time = 0.6f;
			var scaleTweenInterval = new Hashtable ();
			scaleTweenInterval.Add ("name", "top-bar-tween");
			scaleTweenInterval.Add ("scale", new Vector3 (1.0f, 1.0f, 1));
			scaleTweenInterval.Add ("time", time);
			scaleTweenInterval.Add ("looptype", iTween.LoopType.none);
			scaleTweenInterval.Add ("easeType", iTween.EaseType.easeOutExpo);
			iTween.ScaleTo (hintsButton, scaleTweenInterval);

			timeLeft = 6;
		}

		// freeGoldRegenCounter is compared against Unix time in milliseconds, so deltaSeconds
		// holds milliseconds until the division below. A negative value means coins can be
		// claimed, and the label then depends on whether a rewarded ad is ready.
		// OnFreeCoinsButtonPressed compares against this exact text, so both strings must change
		// together.
		if (player.playerId >= 1 || player.dbMode == "mobile") {
			AdsHelper.GetSingleton ().LoadRewardedIfNeeded ();
			AdsHelper.GetSingleton ().LoadInterstitialIfNeeded ();

			System.DateTime epochStart = new System.DateTime (1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);  
			long currentEpochTime = (long)(System.DateTime.UtcNow - epochStart).TotalMilliseconds;  
			long deltaSeconds = player.freeGoldRegenCounter - currentEpochTime;
			if (deltaSeconds < 0) {
				if (AdsHelper.GetSingleton ().IsThereAnyRewardedAdsReady ()) {
					freeCoinsButton.GetComponentInChildren<Text> ().text = "Ads -> 60 Coins";
				} else {
					freeCoinsButton.GetComponentInChildren<Text> ().text = "No Ads available";
				}

				if (freeCoinsButton.GetComponentInChildren<Text> ().fontSize != 38) { 
					freeCoinsButton.GetComponentInChildren<Text> ().fontSize = 38;
				}
			} else {
				if (freeCoinsButton.GetComponentInChildren<Text> ().fontSize != 56) {
					freeCoinsButton.GetComponentInChildren<Text> ().fontSize = 56;
				}
				// Example: 3,725,000 ms left becomes 3725 s, which is 1 hour, 2 minutes and 5
				// seconds, shown as 01:02:05.
				deltaSeconds = deltaSeconds / 1000;
				long hours = deltaSeconds / 3600;  
				long minutes = (deltaSeconds - (hours * 3600))/60;  
				long seconds = deltaSeconds - ((hours * 3600) + (minutes * 60));

				string hoursString = string.Empty;
				if (hours < 10) {
					hoursString = "0" + hours;
				} else {
					hoursString = string.Empty + hours;
				}
				string minutesString = string.Empty;
				if (minutes < 10) {
					minutesString = "0" + minutes;
				} else {
					minutesString = string.Empty + minutes;
				}
				string secondsString = string.Empty;
				if (seconds < 10) {
					secondsString = "0" + seconds;
				} else {
					secondsString = string.Empty + seconds;
				}

				freeCoinsButton.GetComponentInChildren<Text> ().text = hoursString + ":" +  minutesString + ":" + secondsString;
			}
		}

		// The completion flag is static and checked each frame; clearing it first makes each
		// completion handled once.
		if (AdsHelper.completedAdmobRewarded) {
			AdsHelper.completedAdmobRewarded = false;
			if (watchingAdType == GameState.freeCoinsGetType) {
				WatchedAdsForFreeCoins ();
			} else if (watchingAdType == GameState.freeBoosterGetType) {
			} else {
				//wrong type
			}
			watchingAdType = 0;
		}
	}

	/// <summary>
	/// Scales and places the screen's elements from GlobalState ratios. Portrait uses MinRatio as a
	/// uniform scale; landscape scales the word texts, trays and end screen by 0.73 of HeightRatio
	/// and anchors them to the bottom of the screen.
	/// </summary>
	public override void UpdateSize() {
		float minWidthRatio = GlobalState.MinRatio;
		float widthRatio = GlobalState.WidthRatio;
		float heightRatio = GlobalState.HeightRatio;

		Vector3 scaleVector = new Vector3 (minWidthRatio, minWidthRatio, 1);

		background.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
		foreground.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);

		freeCoinsButton.transform.localScale = scaleVector;
		likeButton.transform.localScale = scaleVector;
		rateButton.transform.localScale = scaleVector;
		shuffleButton.transform.localScale = scaleVector;
		clearButton.transform.localScale = scaleVector;
		shareButton.transform.localScale = scaleVector;

		freeCoinsButton.transform.localPosition = new Vector3 (Screen.width * 0.5f - 192 * widthRatio, Screen.height * 0.5f - 210 * heightRatio, 0);
		likeButton.transform.localPosition = new Vector3 (-Screen.width * 0.5f + 192 * widthRatio, Screen.height * 0.5f - 210 * heightRatio, 0);
		// The rate button takes the like button's spot; Update keeps the like button hidden.
		rateButton.transform.localPosition = likeButton.transform.localPosition;

		if (GlobalState.IsVertical) {
			wordText1.transform.localScale = scaleVector;
			wordText2.transform.localScale = scaleVector;
			wordText3.transform.localScale = scaleVector;
			wordText4.transform.localScale = scaleVector;

			wordText1.transform.localPosition = new Vector3 (0, 518 * minWidthRatio, 0);
			wordText2.transform.localPosition = new Vector3 (0, 318 * minWidthRatio, 0);
			wordText3.transform.localPosition = new Vector3 (0, 118 * minWidthRatio, 0);
			wordText4.transform.localPosition = new Vector3 (0, -82 * minWidthRatio, 0);

			characterTray.transform.localScale = scaleVector;
			answerTray.transform.localScale = scaleVector;

			characterTray.transform.localPosition = new Vector3 (0 * widthRatio, -861 * heightRatio, 0);
			answerTray.transform.localPosition = new Vector3 (0 * widthRatio, -538 * heightRatio, 0);

			// Dividing by the tray's scale makes the tray span the full screen width after
			// scaling. Example: a 1080-pixel screen at scale 0.5 gives width 2160.
			characterTray.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width/characterTray.transform.localScale.x, characterTray.GetComponent<RectTransform>().sizeDelta.y);
			answerTray.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width/answerTray.transform.localScale.x, answerTray.GetComponent<RectTransform>().sizeDelta.y);

			shuffleButton.transform.localPosition = new Vector3 (-525 * widthRatio, -370 * heightRatio, 0);
			clearButton.transform.localPosition = new Vector3 (-386 * widthRatio, -370* heightRatio, 0);
			shareButton.transform.localPosition = new Vector3 (525 * widthRatio, -370 * heightRatio, 0);

			endGameElement.transform.localScale = scaleVector;
		} else {
			float myInScreenRatio = 0.73f;
			Vector3 myInScreenVector = new Vector3 (heightRatio * myInScreenRatio, heightRatio * myInScreenRatio, 1);
			wordText1.transform.localScale = myInScreenVector;
			wordText2.transform.localScale = myInScreenVector;
			wordText3.transform.localScale = myInScreenVector;
			wordText4.transform.localScale = myInScreenVector;

			wordText1.transform.localPosition = new Vector3 (0, -Screen.height*0.5f + 925 * heightRatio, 0);
			wordText2.transform.localPosition = new Vector3 (0, -Screen.height*0.5f + 800 * heightRatio, 0);
			wordText3.transform.localPosition = new Vector3 (0, -Screen.height*0.5f + 675 * heightRatio, 0);
			wordText4.transform.localPosition = new Vector3 (0, -Screen.height*0.5f + 550 * heightRatio, 0);

			characterTray.transform.localScale = myInScreenVector;
			answerTray.transform.localScale = myInScreenVector;

			characterTray.transform.localPosition = new Vector3 (0 * widthRatio, -Screen.height * 0.5f + 243 * heightRatio * myInScreenRatio, 0);
			answerTray.transform.localPosition = new Vector3 (0 * widthRatio, -Screen.height * 0.5f + 566 * heightRatio * myInScreenRatio, 0);

			characterTray.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width/characterTray.transform.localScale.x, characterTray.GetComponent<RectTransform>().sizeDelta.y);
			answerTray.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width/answerTray.transform.localScale.x, answerTray.GetComponent<RectTransform>().sizeDelta.y);

			// In landscape these three buttons share the free-coins button's height.
			shuffleButton.transform.localPosition = new Vector3 (-Screen.width * 0.5f + 465 * widthRatio, freeCoinsButton.transform.localPosition.y, 0);
			clearButton.transform.localPosition = new Vector3 (-Screen.width * 0.5f + 604 * widthRatio, freeCoinsButton.transform.localPosition.y, 0);
			shareButton.transform.localPosition = new Vector3 (Screen.width * 0.5f - 465 * widthRatio, freeCoinsButton.transform.localPosition.y, 0);

			endGameElement.transform.localScale = myInScreenVector;
		}
	}

	public void OnClearedTextPressed() {
		if (!GlobalState.allowUserInput || won) {
			return;
		}
		FindObjectOfType<AppDirector>().PlaySfx("place", 1.0f);
	}

	/// <summary>
	/// Starts a rewarded ad only when the label shows the claimable text and an ad is ready;
	/// watchingAdType records why, for Update's completion path. Otherwise it plays the pull-back
	/// sound.
	/// </summary>
	public void OnFreeCoinsButtonPressed() {
		if (!GlobalState.allowUserInput || won) {
			return;
		}
		FindObjectOfType<AppDirector>().PlaySfx("place", 1.0f);

		if (freeCoinsButton.GetComponentInChildren<Text>().text  == "Ads -> 60 Coins" && AdsHelper.GetSingleton().IsThereAnyRewardedAdsReady()) {
			FindObjectOfType<AppDirector> ().PlaySfx ("place", 1.0f);
			watchingAdType = GameState.freeCoinsGetType;
			AdsHelper.GetSingleton().ShowRewardedAds(WatchedAdsForFreeCoins);
		} else {
			FindObjectOfType<AppDirector> ().PlaySfx ("pull-back", 1.0f);
		}
	}

	/// <summary>
	/// Grants the coins through AppDirector.
	/// </summary>
	void WatchedAdsForFreeCoins() {
		FindObjectOfType<AppDirector>().ClaimFreeCoins();
	}
}
