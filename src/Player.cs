/*
 * Keeps the player's progress and coins in public fields, read from PlayerPrefs in Awake. Each
 * change method adjusts the fields for the given mode and then calls Save, which only marks a
 * sync. Update later writes every field and calls PlayerPrefs.Save, retrying on an IOException,
 * while IsSyncing and GotSyncError report the outcome.
 */
using UnityEngine;
using System.IO;

/// <summary>
/// The player's progress and coins, kept in PlayerPrefs. There is no account server (dbMode
/// "mobile", playerId 0): a change is synced by saving PlayerPrefs on the next frame.
/// </summary>
public class Player : MonoBehaviour {

	public int coins;
	public int currentArcadeLevel;
	public int currentArcadeSubLevel;
	public int currentArcadeBombCount;
	public int currentArcadeRevealCount;
	public int currentRandomLevel;
	public int currentRandomSubLevel;
	public int currentRandomBombCount;
	public int currentRandomRevealCount;
	public int rateMode;
	public long freeGoldRegenCounter;
	public int playerId = 0;
	public string dbMode = "mobile";
	// Nothing here buys, so this stays 0 (unpaid) and is not loaded from PlayerPrefs.
	public int purchased = 0;

	private const int syncTries = 3;
	private bool syncing = false;
	private bool syncError = false;
	private int failedSaves = 0;
	/// <summary>
	/// Seconds until the next save try; Save sets it to 0, so the next Update writes at once.
	/// </summary>
	private float retryTime = 0;

	void Awake () {
		coins = PlayerPrefs.GetInt ("coins", GameConfig.StartCoins);
		currentArcadeLevel = PlayerPrefs.GetInt ("currentArcadeLevel", 1);
		currentArcadeSubLevel = PlayerPrefs.GetInt ("currentArcadeSubLevel", 0);
		currentArcadeBombCount = PlayerPrefs.GetInt ("currentArcadeBombCount", 0);
		currentArcadeRevealCount = PlayerPrefs.GetInt ("currentArcadeRevealCount", 0);
		// With no saved random level, one is drawn from 1 to the level count; Range excludes its
		// upper bound, hence the + 1.
		currentRandomLevel = PlayerPrefs.GetInt ("currentRandomLevel", Random.Range (1, WebLevel.GetSingleton ().getNumberOfLevels () + 1));
		currentRandomSubLevel = PlayerPrefs.GetInt ("currentRandomSubLevel", 0);
		currentRandomBombCount = PlayerPrefs.GetInt ("currentRandomBombCount", 0);
		currentRandomRevealCount = PlayerPrefs.GetInt ("currentRandomRevealCount", 0);
		rateMode = PlayerPrefs.GetInt ("rateMode", GameState.rateDisplay);
		// Kept as a string because PlayerPrefs has no long getter; a stored value that is not a
		// number makes long.Parse throw.
		freeGoldRegenCounter = long.Parse (PlayerPrefs.GetString ("freeGoldRegenCounter", "0"));
	}

	/// <summary>
	/// A save that fails is tried again a second later; after syncTries failures the sync ends
	/// with an error.
	/// </summary>
	void Update () {
		if (!syncing) {
			return;
		}
		// Example at 30 frames a second: after a failure sets retryTime to 1, about 30 Updates
		// pass before the next try.
		retryTime -= Time.deltaTime;
		if (retryTime > 0) {
			return;
		}
		// All fields are written on every try, so changes made while a retry waits go out with it.
		PlayerPrefs.SetInt ("coins", coins);
		PlayerPrefs.SetInt ("currentArcadeLevel", currentArcadeLevel);
		PlayerPrefs.SetInt ("currentArcadeSubLevel", currentArcadeSubLevel);
		PlayerPrefs.SetInt ("currentArcadeBombCount", currentArcadeBombCount);
		PlayerPrefs.SetInt ("currentArcadeRevealCount", currentArcadeRevealCount);
		PlayerPrefs.SetInt ("currentRandomLevel", currentRandomLevel);
		PlayerPrefs.SetInt ("currentRandomSubLevel", currentRandomSubLevel);
		PlayerPrefs.SetInt ("currentRandomBombCount", currentRandomBombCount);
		PlayerPrefs.SetInt ("currentRandomRevealCount", currentRandomRevealCount);
		PlayerPrefs.SetInt ("rateMode", rateMode);
		PlayerPrefs.SetString ("freeGoldRegenCounter", freeGoldRegenCounter.ToString ());
		try {
			PlayerPrefs.Save ();
			failedSaves = 0;
			syncError = false;
			syncing = false;
		} catch (IOException) {
			failedSaves ++;
			retryTime = 1;
			// With syncTries 3, the third failure in a row sets syncError and stops syncing; a
			// later success clears the error.
			syncError = (failedSaves >= syncTries);
			syncing = !syncError;
		}
	}

	/// <summary>
	/// Several changes in one frame lead to one write. A new Save also clears the failure count and
	/// any pending delay.
	/// </summary>
	public void Save () {
		syncing = true;
		failedSaves = 0;
		retryTime = 0;
	}

	public bool IsSyncing () {
		return syncing;
	}

	public bool GotSyncError () {
		return syncError;
	}

	public bool CanUseBooster (int boosterType) {
		// BoosterPrices is indexed by type, so types 0 to 5 are in range, with 0 free; any other
		// type throws.
		return coins >= GameConfig.BoosterPrices [boosterType];
	}

	public void UseBooster (int boosterType, int gameMode) {
		coins -= GameConfig.BoosterPrices [boosterType];
		if (gameMode == GameState.modeArcade) {
			// A reveal raises the reveal count, and every other type raises the bomb count. A mode
			// that is neither changes only the coins.
			if (boosterType == GameState.boosterReveal) {
				currentArcadeRevealCount ++;
			} else {
				currentArcadeBombCount ++;
			}
		} else if (gameMode == GameState.modeRandom) {
			if (boosterType == GameState.boosterReveal) {
				currentRandomRevealCount ++;
			} else {
				currentRandomBombCount ++;
			}
		}
		Save ();
	}

	public void SkipLevel (int gameMode, int answerLength) {
		coins -= GameConfig.SkipPrice;
		if (gameMode == GameState.modeArcade) {
			// The reveal count becomes the answer's length, e.g. 7 for a seven-letter answer.
			currentArcadeRevealCount = answerLength;
		} else if (gameMode == GameState.modeRandom) {
			currentRandomRevealCount = answerLength;
		}
		Save ();
	}

	public void BuySubLevel (int gameMode, int subLevel) {
		coins -= GameConfig.RulePrice;
		if (gameMode == GameState.modeArcade) {
			currentArcadeSubLevel = subLevel;
		} else if (gameMode == GameState.modeRandom) {
			currentRandomSubLevel = subLevel;
		}
		Save ();
	}

	public void wonArcade () {
		// Moves to the next level with fresh sub-level, bomb and reveal counts, and pays the
		// arcade win coins.
		currentArcadeLevel ++;
		currentArcadeSubLevel = 0;
		currentArcadeBombCount = 0;
		currentArcadeRevealCount = 0;
		coins += GameConfig.ArcadeWinCoins;
		Save ();
	}

	public int startRandomLevel () {
		// The draw may repeat the level just played.
		currentRandomLevel = Random.Range (1, WebLevel.GetSingleton ().getNumberOfLevels () + 1);
		currentRandomSubLevel = 0;
		currentRandomBombCount = 0;
		currentRandomRevealCount = 0;
		Save ();
		return currentRandomLevel;
	}

	public void SaveRateMode (int inrateMode) {
		rateMode = inrateMode;
		Save ();
	}
}
