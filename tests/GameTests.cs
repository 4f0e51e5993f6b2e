/*
 * Drives the game end to end through a text host. Each test starts a session on its own temporary
 * prefs file, feeds commands such as "arcade", "type", "tap", "key" and "wait", and checks the
 * screen text, the slots and tiles, the player's fields and the saved file. The helpers turn host
 * state into short strings or tile numbers. Static state such as the Advertisement settings and
 * InterstitialAd.shows is shared across tests, so Dispose resets the ad settings and ad counts are
 * compared as differences.
 */
using System;
using System.IO;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class GameTests : IDisposable {
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own empty prefs file.
	/// </summary>
	readonly string prefs = Path.GetTempFileName ();

	public GameTests () {
		// The prefs path is all that ties sessions together; calling Start again with the same
		// path, as the restart test does, reloads the saved progress.
		Host.Start (prefs);
	}

	public void Dispose () {
		File.Delete (prefs);
		// These static flags are changed by the free-coins test and would otherwise leak into
		// later tests.
		Advertisement.isSupported = false;
		Advertisement.showResult = ShowResult.Finished;
	}

	/// <summary>
	/// Each command's own reply is thrown away and only the screen after the last command is
	/// returned, so with no lines this just shows the current screen.
	/// </summary>
	static string Run (params string[] lines) {
		foreach (var line in lines) {
			Host.Run (line);
		}
		return Host.Show ();
	}

	static WebLevel Levels {
		get { return WebLevel.GetSingleton (); }
	}

	static string Slots () {
		// An empty slot shows as "_", so "A P L E _" means four filled slots and one empty one at
		// the end.
		return string.Join (" ", Host.Slots ().Select (s => s.characterString == string.Empty ? "_" : s.characterString));
	}

	static int TileOf (string letter) {
		// Gives the 1-based number of the first unused tile with that letter, or 0 when there is
		// none, because FindIndex returns -1.
		return Array.FindIndex (Host.Tiles (), t => t.characterString == letter && !t.used) + 1;
	}

	// Arcade: types the level's answer, waits for the results and continues.
	static void WinAndContinue () {
		// Reads the answer from currentArcadeLevel, so the board on screen must be that level's;
		// "wait 1" lets the results appear before continue is tapped.
		Run ("type " + Levels.getAnswerOfLevel (Host.player.currentArcadeLevel), "wait 1", "tap continue");
	}

	[Fact]
	public void ArcadeStartsAtTheSavedLevelAndRefusesPastTheLast () {
		string screen = Run ("arcade");
		// The screen lists the four words by length, then in ordinal order.
		var words = Enumerable.Range (0, 4).Select (i => Levels.getWordOfLevelAtIndex (1, i)).OrderBy (w => w.Length).ThenBy (w => w, StringComparer.Ordinal);
		Assert.Contains ("== Level 1 |", screen);
		Assert.Contains ("words: " + string.Join (" / ", words), screen);
		Assert.Equal (Levels.getAnswerOfLevel (1).Length, Host.Slots ().Length);
		Assert.Equal (13, Host.Tiles ().Length);

		// One past the last level is refused, and the level 1 board stays up.
		Host.player.currentArcadeLevel = Levels.getNumberOfLevels () + 1;
		Assert.Equal ("no level left\n", Host.Run ("arcade"));
		Assert.Contains ("== Level 1 |", Host.Show ());
	}

	[Fact]
	public void RandomStartsAtThePlayersRandomLevel () {
		string screen = Run ("random");
		int level = Host.player.currentRandomLevel;
		Assert.Contains ("== Level " + level + " |", screen);
		Assert.Contains (Levels.getWordOfLevelAtIndex (level, 0), screen);
		Assert.Equal (Levels.getAnswerOfLevel (level).Length, Host.Slots ().Length);
	}

	[Fact]
	public void LettersFillTheSlotsFromTheLeftAndAFullWrongAnswerShowsWrong () {
		// "aP" shows that case is ignored. A tapped tile fills the next empty slot, and "x" has no
		// tile, so it changes nothing.
		Run ("arcade", "type aP");
		Run ("tap tile " + TileOf ("L"), "type xe");
		Assert.Equal ("A P L E _", Slots ());
		// The fifth letter completes "APLEE", which marks every slot wrong.
		Assert.Contains (" L:used", Run ("type e"));
		Assert.Contains ("slots: A:wrong P:wrong L:wrong E:wrong E:wrong", Host.Show ());
		// The slots are already full, so this "p" uses no tile and one P stays unused.
		Run ("type p");
		Assert.Equal (1, Host.Tiles ().Count (t => t.characterString == "P" && !t.used));
	}

	[Fact]
	public void LettersComeOutBySlotBackspaceAndClearButARevealedOneStays () {
		// A reveal count of 1 reveals the first letter, A, before anything is typed.
		Host.player.currentArcadeRevealCount = 1;
		// Tapping slot 2 takes out only that P and leaves a gap; backspace then removes the
		// rightmost letter, the L.
		Run ("arcade", "type ppl", "tap slot 2");
		Assert.Equal ("A _ P L _", Slots ());
		Run ("key backspace");
		Assert.Equal ("A _ P _ _", Slots ());
		Assert.Contains ("can tap: hints shuffle clear", Host.Show ());
		// Clear empties the typed slots and backspace cannot remove the revealed A, so only A's
		// tile stays used and clear leaves the tap list.
		string screen = Run ("tap clear", "key backspace");
		Assert.Equal ("A _ _ _ _", Slots ());
		Assert.DoesNotContain ("clear", screen.Split ('\n').First (l => l.StartsWith ("can tap")));
		Assert.Equal (1, Host.Tiles ().Count (t => t.used));
	}

	[Fact]
	public void ShuffleKeepsTheSameTiles () {
		Run ("arcade", "type ap");
		var before = Host.Tiles ().Select (t => t.characterString + t.used).ToList ();
		Run ("tap shuffle");
		var after = Host.Tiles ().Select (t => t.characterString + t.used).ToList ();
		// Comparing letter-and-used pairs in order and then sorted shows the order changed but not
		// the set of tiles; 13 distinct positions mean no two tiles share a place.
		Assert.NotEqual (before, after);
		Assert.Equal (before.OrderBy (t => t), after.OrderBy (t => t));
		Assert.Equal (13, Host.Tiles ().Select (t => t.transform.localPosition).Distinct ().Count ());
	}

	[Fact]
	public void AnArcadeWinIsSavedAndShowsTheResultsWithDefineLinks () {
		// Level 10's answer is HOT DOG.
		Host.player.currentArcadeLevel = 10;
		string screen = Run ("arcade", "type hotdog", "wait 1");
		Assert.Contains ("Level 10 Cleared | 205 coins", screen);
		// The results line shows the answer between dashes, followed by the four words.
		Assert.Contains ("results: -  HOT DOG  - / BUN / KETCHUP / MUSTARD / SAUSAGE", screen);
		Assert.Contains ("currentArcadeLevel\t11", File.ReadAllText (prefs));
		Assert.Contains ("coins\t205", File.ReadAllText (prefs));
		// define1 is the answer and define3 the second word, so the define links follow the
		// results line in order, with spaces sent as "+".
		Assert.Contains ("opened: https://www.google.co.th/#q=define+hot+dog", Run ("tap define1"));
		Assert.Contains ("opened: https://www.google.co.th/#q=define+ketchup", Run ("tap define3"));
		// Space acts like continue and opens the next level.
		Assert.Contains ("== Level 11 |", Run ("key space"));
	}

	[Fact]
	public void ARandomWinPicksANewLevelAndShowsTheAnswer () {
		Run ("random");
		int level = Host.player.currentRandomLevel;
		string screen = Run ("type " + Levels.getAnswerOfLevel (level), "wait 1");
		Assert.Contains ("results: The answer was  " + Levels.getFullAnswerOfLevel (level) + "  Cleared!", screen);
		Assert.Contains ("currentRandomLevel\t" + Host.player.currentRandomLevel, File.ReadAllText (prefs));
		Assert.Contains ("== Level " + Host.player.currentRandomLevel + " |", Run ("tap continue"));
	}

	[Fact]
	public void InterstitialsComeEveryTenthContinueFromLevel10AndNoRateDialogBefore17 () {
		// Three wins continue into levels 8, 9 and 10, and only the continue into level 10 shows
		// an interstitial.
		Host.player.currentArcadeLevel = 7;
		Run ("arcade");
		int shows = InterstitialAd.shows;
		WinAndContinue ();
		WinAndContinue ();
		Assert.Equal (shows, InterstitialAd.shows);
		Assert.DoesNotContain ("dialog:", Host.Show ());
		WinAndContinue ();
		// The first screen line carries the level and the coins after three wins.
		Assert.Equal ("== Level 10 | 215 coins", Host.Show ().Split ('\n') [0]);
		Assert.Equal (shows + 1, InterstitialAd.shows);
	}

	[Fact]
	public void TheRateDialogComesFromLevel17AndTakesTheAdsStep () {
		// Two wins from 16 bring up the rate dialog and no interstitial; after it is closed, the
		// next win and continue shows one.
		Host.player.currentArcadeLevel = 16;
		Run ("arcade");
		int shows = InterstitialAd.shows;
		WinAndContinue ();
		WinAndContinue ();
		Assert.Contains ("dialog: rate the game", Host.Show ());
		Assert.Equal (shows, InterstitialAd.shows);
		Run ("tap close");
		WinAndContinue ();
		Assert.Equal (shows + 1, InterstitialAd.shows);
	}

	[Fact]
	public void APaidPlayerSeesNoInterstitial () {
		Host.player.currentArcadeLevel = 11;
		// A purchased value of 1 means no continue counts an interstitial.
		Host.player.purchased = 1;
		Run ("arcade");
		int shows = InterstitialAd.shows;
		WinAndContinue ();
		WinAndContinue ();
		Assert.Equal (shows, InterstitialAd.shows);
	}

	[Fact]
	public void HintsOfferBombsWhileSpareTilesLastAndRulesNotYetBought () {
		Host.player.currentArcadeLevel = 20;
		string screen = Run ("arcade", "tap hints");
		// The bomb entry shows how many letters it will remove and disappears once used; each rule
		// disappears once bought.
		Assert.Contains ("can tap: close bomb(Remove 1 letters) reveal skip hidecharacters hiderevealbutton", screen);
		screen = Run ("tap bomb", "tap hints");
		Assert.Contains ("can tap: close reveal skip hidecharacters hiderevealbutton", screen);
		screen = Run ("tap hidecharacters", "tap hints");
		Assert.Contains ("can tap: close reveal skip hiderevealbutton", screen);
	}

	[Fact]
	public void BoostersChangeTheBoardAndTakeTheirPrice () {
		Host.player.currentArcadeLevel = 2;
		// Level 2's answer is MOON. Reveal puts M in the first slot, and the O typed before it
		// comes back out.
		Run ("arcade", "type o", "tap hints", "tap reveal");
		Assert.Equal ("M _ _ _", Slots ());
		Assert.True (Host.Slots () [0].revealed);
		Run ("tap hints", "tap bomb");
		var bombed = Host.Tiles ().Where (t => t.bombed).ToList ();
		// The bomb takes away three tiles, but the tiles left still spell MOON.
		Assert.Equal (3, bombed.Count);
		var left = Host.Tiles ().Where (t => !t.bombed).Select (t => t.characterString).ToList ();
		foreach (char letter in "MOON") {
			Assert.True (left.Remove (letter.ToString ()));
		}
		Run ("tap hints", "tap hidecharacters", "tap hints", "tap hiderevealbutton");
		// The two rules are bit flags; together they are saved as sub-level 3.
		Assert.Equal (GameState.ruleHideCharacters | GameState.ruleHideRevealButton, Host.player.currentArcadeSubLevel);
		Assert.Equal (GameConfig.StartCoins - GameConfig.RevealPrice - GameConfig.BombPrice - 2 * GameConfig.RulePrice, Host.player.coins);
		Assert.Contains ("currentArcadeSubLevel\t3", File.ReadAllText (prefs));
	}

	[Fact]
	public void SkipWinsTheLevelOnce () {
		// Skip fills every slot as revealed and counts as a win: the level advances and the win
		// coins are paid after the skip price.
		Run ("arcade", "type ap", "tap hints", "tap skip", "wait 1");
		Assert.Contains ("slots: A:revealed P:revealed P:revealed L:revealed E:revealed", Host.Show ());
		Assert.Equal (2, Host.player.currentArcadeLevel);
		Assert.Equal (GameConfig.StartCoins - GameConfig.SkipPrice + GameConfig.ArcadeWinCoins, Host.player.coins);
		Assert.Contains ("== Level 2 |", Run ("tap continue"));
	}

	[Fact]
	public void ABoosterTheCoinsDontCoverOpensTheCoinDialog () {
		// One coin short of the skip price.
		Host.player.coins = GameConfig.SkipPrice - 1;
		string screen = Run ("arcade", "tap hints", "tap skip");
		Assert.Contains ("dialog: not enough coins", screen);
		Assert.Equal (1, Host.player.currentArcadeLevel);
		Assert.DoesNotContain ("dialog:", Run ("tap close"));
	}

	[Fact]
	public void AFailedSaveKeepsTheDialogAndTheBoardAndAWinShowsConnectionLost () {
		Run ("arcade", "type ap", "tap hints");
		// A path inside a directory that does not exist makes every save fail.
		PlayerPrefs.path = Path.Combine (prefs + ".missing", "prefs");
		string screen = Run ("tap reveal", "wait 1");
		// The failed reveal leaves the hints dialog open and the board as it was.
		Assert.Contains ("dialog: hints", screen);
		Assert.Contains ("slots: A:normal P:normal _:normal _:normal _:normal", screen);
		screen = Run ("tap close", "type ple", "wait 1");
		Assert.Contains ("sync: Connection Lost", screen);
		Assert.DoesNotContain ("continue", screen);
		// The save is tried again, and once it goes through the results come.
		PlayerPrefs.path = prefs;
		Assert.Contains ("continue", Run ("wait 1"));
		Assert.Contains ("currentArcadeLevel\t2", File.ReadAllText (prefs));
	}

	[Fact]
	public void FreeCoinsCountDownThenComeFromTheRewardedAd () {
		// 3725 seconds is 1:02:05; only the leading digit of the seconds is checked because the
		// clock is running.
		Host.player.freeGoldRegenCounter = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds () + 3725 * 1000;
		Assert.Contains ("freecoins(01:02:0", Run ("arcade", "tap freecoins"));
		Assert.Equal (GameConfig.StartCoins, Host.player.coins);
		Host.player.freeGoldRegenCounter = 0;
		// A counter of 0 means the coins are ready, and the label changes after a wait.
		Assert.Contains ("freecoins(Ads -> 60 Coins)", Run ("wait 0.1"));
		RewardBasedVideoAd.Instance.offline = true;
		// Watching the video pays 60 coins and starts a new countdown just under an hour.
		Assert.Contains ("freecoins(00:59:5", Run ("tap freecoins"));
		Assert.Equal (GameConfig.StartCoins + 60, Host.player.coins);
		// The reload after that video failed; it is requested again until one loads.
		Host.player.freeGoldRegenCounter = 0;
		Assert.Contains ("freecoins(No Ads available)", Run ("wait 0.1"));
		RewardBasedVideoAd.Instance.offline = false;
		Assert.Contains ("freecoins(Ads -> 60 Coins)", Run ("wait 0.1"));
		// A skipped Unity Ads video gives nothing.
		Advertisement.isSupported = true;
		Advertisement.showResult = ShowResult.Skipped;
		Run ("tap freecoins");
		Assert.Equal (GameConfig.StartCoins + 60, Host.player.coins);
	}

	[Fact]
	public void RateOpensTheStoreOnceLikeIsHiddenAndShareHoldsTheWords () {
		string screen = Run ("arcade", "tap rate");
		// Rating opens the store page for the app's identifier once and saves rateDone; after that
		// neither rate nor like can be tapped.
		Assert.Contains ("opened: market://details?id=" + Application.identifier, screen);
		Assert.Contains ("rateMode\t" + GameState.rateDone, File.ReadAllText (prefs));
		Assert.Equal ("nothing to tap there\n", Host.Run ("tap rate"));
		Assert.Equal ("nothing to tap there\n", Host.Run ("tap like"));
		// The share text is URL-escaped and holds level 1's words.
		screen = Uri.UnescapeDataString (Run ("tap share"));
		Assert.Contains ("PIE, TREE, RED and CIDER? https://play.google.com/store/apps/details?id=", screen);
	}

	[Fact]
	public void TheLayoutFollowsTheScreen () {
		Run ("arcade");
		// The default screen gives the tray a scale of 1 and a height of -861.
		Assert.Equal (1f, Host.scene.characterTray.transform.localScale.x);
		Assert.Equal (-861f, Host.scene.characterTray.transform.localPosition.y);
		Run ("screen 2208 1242");
		Assert.Equal (0.73f, Host.scene.characterTray.transform.localScale.x, 3);
		// At 2208 by 1242 the scale is 0.73, so y is -621 + 243 * 0.73, which is -443.61.
		Assert.Equal (-621 + 243 * 0.73f, Host.scene.characterTray.transform.localPosition.y, 3);
		Assert.Equal (2208f, Host.scene.background.GetComponent<RectTransform> ().sizeDelta.x);
		Run ("screen 621 1104");
		Assert.Equal (0.5f, Host.scene.characterTray.transform.localScale.x, 3);
		Assert.Equal (1242, Host.scene.characterTray.GetComponent<RectTransform> ().sizeDelta.x, 3);
	}

	[Fact]
	public void EscapeQuitsOnlyWhenTheBoardCanBeLeft () {
		// While the results are up, escape does not quit; after continue it does.
		Run ("arcade", "type apple", "key escape");
		Assert.False (Application.hasQuit);
		Run ("tap continue", "key escape");
		Assert.True (Application.hasQuit);
	}

	[Fact]
	public void ProgressAndCoinsSurviveARestart () {
		// A collected free reward and a win must both survive a restart from the same prefs file,
		// including the free-coins countdown.
		Run ("arcade", "tap freecoins", "type apple");
		Host.Start (prefs);
		Assert.Contains ("== Level 2 | " + (GameConfig.StartCoins + GameConfig.ArcadeWinCoins + 60) + " coins", Run ("arcade"));
		Assert.Contains ("freecoins(00:59:5", Host.Show ());
	}

	[Fact]
	public void EveryLevelHasFourWordsAndThirteenTilesThatSpellTheAnswer () {
		Assert.True (Levels.getNumberOfLevels () >= 20);
		for (int level = 1; level <= Levels.getNumberOfLevels (); level++) {
			var tiles = Levels.getAvailableCharactersOfLevel (level).ToList ();
			Assert.Equal (13, tiles.Count);
			// Each answer letter is removed from the tile list in turn, so repeated letters need
			// their own tiles.
			Assert.All (Levels.getAnswerOfLevel (level), letter => Assert.True (tiles.Remove (letter), "level " + level));
			Assert.NotEmpty (Levels.getWordOfLevelAtIndex (level, 3));
		}
	}
}
