// The start: it does the engine's part, as Unity is not on these machines. It builds the play scene
// and the prefabs in code, as the engine would load them, runs the frames and delivers taps and
// keys read from the console, a command a line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the game from the console in place of the engine. Start builds the scene objects, fills
/// their fields, wires their buttons and registers prefab builders. Main then reads one command per
/// line: Run turns it into input or a button's onClick and advances frames, and Show prints a text
/// snapshot of the screen. The static fields hold the built objects and the named buttons, so Start
/// must run before Run or Show, and a second Start replaces them all. Show also drains the URLs
/// opened and the sounds played since its previous call.
/// </summary>
public static class Host {
	public static GamePlayScene scene;
	public static Player player;
	public static AppDirector director;
	static TopBar topBar;
	// The names that "tap" takes, with their buttons.
	static List<KeyValuePair<string, GameObject>> buttons;

	public static void Main () {
		// When GAME_PREFS is set it names the progress file; otherwise playerprefs.txt is used,
		// relative to the working directory.
		Start (Environment.GetEnvironmentVariable ("GAME_PREFS") ?? "playerprefs.txt");
		Console.Write ("menu: arcade | random\n" + Show ());
		string line;
		// The loop ends at end of input, on a line that is quit after trimming, or once Escape has
		// made Application.Quit set hasQuit.
		while (!Application.hasQuit && (line = Console.ReadLine ()) != null && line.Trim () != "quit") {
			// A parse failure or a missing third word ends only that command, e.g. tap tile with
			// no number. Any part already run stays done, and the frames are skipped. Any other
			// exception ends the program.
			try {
				Console.Write (Run (line) + Show ());
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
				Console.WriteLine ("a number is missing or wrong");
			}
		}
	}

	// A process start: the scene built anew and a first frame run, progress read from prefsPath.
	public static void Start (string prefsPath) {
		// The path must be set before Engine.Reset, which loads PlayerPrefs from it. Player's
		// Awake reads those values in the frame at the end of Start.
		PlayerPrefs.path = prefsPath;
		Engine.Reset ();
		// These statics outlive Engine.Reset, so each Start sets them back as a fresh process
		// would.
		GlobalState.allowUserInput = true;
		AdsHelper.singleton = null;
		AdsHelper.completedAdmobRewarded = false;
		GoogleMobileAds.Api.RewardBasedVideoAd.Instance = new GoogleMobileAds.Api.RewardBasedVideoAd ();
		// The portrait design size of GlobalState, so its ratios start at 1; the screen command
		// changes these.
		Screen.width = 1242;
		Screen.height = 2208;
		// Button appends to this list, so it is renewed before any button is made; otherwise the
		// buttons of an earlier Start would still be listed.
		buttons = new List<KeyValuePair<string, GameObject>> ();
		// Resources.Load wraps these builders as prefabs and Instantiate calls them, so each
		// instance is built anew with its own frames and text.
		Resources.prefabs ["Prefabs/AnswerSlot"] = () => Letter (typeof (AnswerSlot));
		Resources.prefabs ["Prefabs/CharacterButton"] = () => Letter (typeof (CharacterButton));
		Resources.prefabs ["Prefabs/StarsYellow"] = () => New (null, typeof (ParticleSystem));

		var canvas = New (null);
		player = New (null, typeof (Player)).GetComponent<Player> ();
		// PlaySfx needs the AudioSource, and Show reads and clears its played list.
		director = New (null, typeof (AppDirector), typeof (AudioSource)).GetComponent<AppDirector> ();
		director.hintsDialog = Dialog (canvas);
		director.bombButton = Button ("bomb", director.hintsDialog, _ => scene.ConfirmUsingBooster (GameState.boosterBomb));
		// OpenHintsDialog writes the bomb count into the first Text it finds in the bomb button's
		// children, and Show prints that text as the button's label.
		New (director.bombButton, typeof (Text));
		Button ("reveal", director.hintsDialog, _ => scene.ConfirmUsingBooster (GameState.boosterReveal));
		Button ("skip", director.hintsDialog, _ => scene.ConfirmUsingBooster (GameState.boosterSkip));
		director.hideCharactersButton = Button ("hidecharacters", director.hintsDialog, _ => scene.ConfirmUsingBooster (4));
		director.hideRevealButtonButton = Button ("hiderevealbutton", director.hintsDialog, _ => scene.ConfirmUsingBooster (5));
		director.coinDialog = Dialog (canvas);
		director.rateDialog = Dialog (canvas);
		// This button shares the name rate with scene.rateButton. While this dialog is open, only
		// its children are tappable; while it is closed, this button is inactive. Either way, tap
		// rate reaches exactly one of the two.
		Button ("rate", director.rateDialog, _ => { scene.OnRateButtonPressed (); director.CloseDialog (); });

		var bar = New (canvas, typeof (TopBar));
		topBar = bar.GetComponent<TopBar> ();
		topBar.levelText = New (bar, typeof (Text));
		topBar.coinText = New (bar, typeof (Text));

		// Awake and Start run only in Engine.RunFrame, so every field set below is in place before
		// the scene's own start-up runs at the end of Start.
		scene = New (canvas, typeof (GamePlayScene)).GetComponent<GamePlayScene> ();
		scene.background = New (canvas, typeof (Image));
		scene.foreground = New (canvas, typeof (Image));
		scene.characterTray = New (canvas);
		scene.answerTray = New (canvas);
		scene.answerSlotLayer = New (scene.answerTray);
		scene.wordText1 = New (canvas, typeof (Text));
		scene.wordText2 = New (canvas, typeof (Text));
		scene.wordText3 = New (canvas, typeof (Text));
		scene.wordText4 = New (canvas, typeof (Text));
		scene.syncText = New (canvas, typeof (Text));
		scene.endGameElement = New (canvas);
		// The cleared text is itself a button. Its Text comes first among its components, so
		// GetComponent<Text> finds its own text, and Label shows no label for it.
		scene.clearedText = Button ("cleared", scene.endGameElement, _ => scene.OnClearedTextPressed (), typeof (Text));
		// Builds five result lines, each a Text child of the cleared text holding a define button
		// with a UrlButton. Reflection fills clearedText1 to clearedText5; a name with no public
		// field makes SetValue throw.
		for (int i = 1; i <= 5; i++) {
			var clearedTextN = New (scene.clearedText, typeof (Text));
			Button ("define" + i, clearedTextN, define => define.GetComponent<UrlButton> ().OnButtonPressed (), typeof (UrlButton));
			typeof (GamePlayScene).GetField ("clearedText" + i).SetValue (scene, clearedTextN);
		}
		scene.continueButton = Button ("continue", scene.endGameElement, _ => scene.OnContinueButtonPressed ());
		scene.hintsButton = Button ("hints", canvas, _ => scene.OnHintButtonPressed ());
		scene.shuffleButton = Button ("shuffle", canvas, _ => scene.OnShuffleButtonPressed ());
		scene.clearButton = Button ("clear", canvas, _ => scene.OnClearButtonPressed ());
		scene.rateButton = Button ("rate", canvas, _ => scene.OnRateButtonPressed ());
		scene.likeButton = Button ("like", canvas, _ => scene.OnLikeButtonPressed ());
		scene.shareButton = Button ("share", canvas, _ => scene.OnShareButtonPressed ());
		scene.freeCoinsButton = Button ("freecoins", canvas, _ => scene.OnFreeCoinsButtonPressed ());
		// A child Text, so the free coins button shows a label in the can tap line.
		New (scene.freeCoinsButton, typeof (Text));
		// The first frame runs Awake and Start on the behaviours of active objects; those under
		// the hidden dialogs wait until a dialog is shown.
		Engine.RunFrame (1 / 30f);
	}

	/// <summary>
	/// Each GameObject joins Engine.objects in its constructor, so it is found by FindObjectsOfType
	/// and updated each frame. Components are added in the order given, which is the order
	/// GetComponent&lt;T&gt; searches.
	/// </summary>
	static GameObject New (GameObject parent, params Type[] components) {
		var gameObject = new GameObject ();
		if (parent != null) {
			gameObject.transform.SetParent (parent.transform, false);
		}
		foreach (var component in components) {
			gameObject.AddComponent (component);
		}
		return gameObject;
	}

	// A button as the inspector wires it: onClick calls the handler, which gets the button's object.
	static GameObject Button (string name, GameObject parent, Action<GameObject> onClick, params Type[] components) {
		// The extra components come before Image and Button, which Clickable needs: it reads
		// Image.raycastTarget and Button.interactable.
		var button = New (parent, components.Concat (new[] { typeof (Image), typeof (Button) }).ToArray ());
		button.GetComponent<Button> ().onClick = () => onClick (button);
		// Unnamed buttons, the letter frames, are not listed; tap tile and tap slot reach them
		// through LetterAt instead.
		if (name != null) {
			buttons.Add (new KeyValuePair<string, GameObject> (name, button));
		}
		return button;
	}

	/// <summary>
	/// Starts hidden with its own close button. The three dialogs give three close entries, and
	/// Tappable lets through only the open dialog's one.
	/// </summary>
	static GameObject Dialog (GameObject canvas) {
		var dialog = New (canvas);
		dialog.SetActive (false);
		Button ("close", dialog, _ => director.CloseDialog ());
		return dialog;
	}

	// The AnswerSlot and CharacterButton prefabs: frames and a letter, the filled frame clickable.
	static GameObject Letter (Type type) {
		// The letter has no parent. Reflection fills the fields, so the type needs public fields
		// emptySlot, filledSlot and characterText.
		var letter = New (null);
		var component = letter.AddComponent (type);
		type.GetField ("emptySlot").SetValue (component, New (letter, typeof (Image)));
		// A click on the filled frame sends OnButtonPressed to every behaviour on the letter
		// object.
		type.GetField ("filledSlot").SetValue (component, Button (null, letter, _ => letter.SendMessage ("OnButtonPressed")));
		type.GetField ("characterText").SetValue (component, New (letter, typeof (Text)));
		return letter;
	}

	public static string Run (string line) {
		// Split(' ') does not merge spaces, so tap followed by two spaces and hints gives an empty
		// argument and nothing to tap. An empty line falls to the default and prints the help
		// without running frames.
		var words = line.Trim ().Split (' ');
		string argument = words.Length > 1 ? words [1] : string.Empty;
		string said = string.Empty;
		switch (words [0]) {
		case "arcade":
		case "random":
			if (!scene.EnterGame (words [0] == "arcade" ? GameState.modeArcade : GameState.modeRandom)) {
				said = "no level left\n";
			}
			break;
		case "type":
			// AppDirector.Update reads the whole string in the next frame, and RunFrame empties it
			// at that frame's end.
			Input.inputString = argument;
			break;
		case "key":
			// Any key name other than escape and backspace types a space, e.g. key enter.
			if (argument == "escape") {
				Input.keysDown.Add (KeyCode.Escape);
			} else {
				Input.inputString = argument == "backspace" ? "\b" : " ";
			}
			break;
		case "tap":
			// Tiles and slots are counted from 1, in the order given by Tiles and Slots. Any other
			// name takes the first tappable button of that name.
			var target = argument == "tile" || argument == "slot" ? LetterAt (argument, int.Parse (words [2])) : Tappable ().FirstOrDefault (b => b.Key == argument).Value;
			// Checked again for tiles and slots, which LetterAt does not filter: a used or bombed
			// tile has its filled frame hidden and not a raycast target.
			if (target != null && Clickable (target)) {
				target.GetComponent<Button> ().onClick ();
			} else {
				said = "nothing to tap there\n";
			}
			break;
		case "screen":
			// AppDirector notices the new size in the next frame and calls UpdateSize on every
			// BasicUI.
			Screen.width = int.Parse (words [1]);
			Screen.height = int.Parse (words [2]);
			break;
		case "wait":
			// Frames rounds up, e.g. wait 0.5 runs 15 frames and wait 0.51 runs 16.
			Frames (float.Parse (argument));
			break;
		default:
			return "commands: arcade, random, type WORD, key backspace|space|escape, tap NAME, tap tile N, tap slot N, screen W H, wait S, quit\n";
		}
		// Every command but the help ends with Frames(3): 3 seconds of game time, 90 frames. So
		// wait 1 runs 120 frames in all.
		Frames (3);
		return said;
	}

	/// <summary>
	/// Runs 1/30 s frames while i &lt; seconds * 30; zero or negative seconds run none.
	/// </summary>
	static void Frames (float seconds) {
		for (int i = 0; i < seconds * 30; i++) {
			Engine.RunFrame (1 / 30f);
		}
	}

	/// <summary>
	/// Higher y first, then left to right, so tap tile 1 is the top left tile. Only active objects
	/// not yet destroyed are counted.
	/// </summary>
	public static CharacterButton[] Tiles () {
		return UnityEngine.Object.FindObjectsOfType<CharacterButton> ().OrderByDescending (t => t.transform.localPosition.y).ThenBy (t => t.transform.localPosition.x).ToArray ();
	}

	public static AnswerSlot[] Slots () {
		return UnityEngine.Object.FindObjectsOfType<AnswerSlot> ().OrderBy (s => s.transform.localPosition.x).ToArray ();
	}

	// The filled frame of the Nth tile or slot; an open dialog covers them.
	static GameObject LetterAt (string kind, int n) {
		var frames = kind == "tile" ? Tiles ().Select (t => t.filledSlot) : Slots ().Select (s => s.filledSlot);
		// ElementAtOrDefault gives null for N below 1 or past the end, which Run reports as
		// nothing to tap.
		return OpenDialog () == null ? frames.ElementAtOrDefault (n - 1) : null;
	}

	static bool Clickable (GameObject button) {
		// All three must hold: the object and its parents are active, the Button is interactable
		// (OpenHintsDialog turns the bomb off at zero), and the Image is a raycast target (turned
		// off for used and bombed tiles).
		return button.activeInHierarchy && button.GetComponent<Button> ().interactable && button.GetComponent<Image> ().raycastTarget;
	}

	static GameObject OpenDialog () {
		// AppDirector's open methods close the others first, so at most one is active.
		return new[] { director.hintsDialog, director.coinDialog, director.rateDialog }.FirstOrDefault (d => d.activeSelf);
	}

	// What a tap can reach: an open dialog takes every tap.
	static IEnumerable<KeyValuePair<string, GameObject>> Tappable () {
		var dialog = OpenDialog ();
		// Only direct children of the dialog pass. The list keeps registration order, which
		// decides which of two same-named buttons Run finds first.
		return buttons.Where (b => Clickable (b.Value) && (dialog == null || b.Value.transform.parent == dialog.transform));
	}

	static string Text (GameObject gameObject) {
		return gameObject.GetComponent<Text> ().text;
	}

	public static string Show () {
		var screen = new StringBuilder ();
		screen.AppendLine ("== " + Text (topBar.levelText) + " | " + Text (topBar.coinText));
		screen.AppendLine ("words: " + string.Join (" / ", new[] { scene.wordText1, scene.wordText2, scene.wordText3, scene.wordText4 }.Select (Text)));
		// An empty slot shows as _, and each slot carries its state from SlotState, e.g.
		// A:correct.
		screen.AppendLine ("slots: " + string.Join (" ", Slots ().Select (s => (s.characterString == string.Empty ? "_" : s.characterString) + ":" + SlotState (s))));
		// A bombed tile is marked bombed even when it is also used.
		screen.AppendLine ("tiles: " + string.Join (" ", Tiles ().Select (t => t.characterString + (t.bombed ? ":bombed" : t.used ? ":used" : string.Empty))));
		screen.AppendLine ("layout: " + Screen.width + " x " + Screen.height + (GlobalState.IsVertical ? " portrait" : " landscape") + ", trays at scale " + scene.characterTray.transform.localScale.x.ToString ("0.00"));
		var dialog = OpenDialog ();
		if (dialog != null) {
			screen.AppendLine ("dialog: " + (dialog == director.hintsDialog ? "hints" : dialog == director.coinDialog ? "not enough coins" : "rate the game"));
		}
		screen.AppendLine ("can tap: " + string.Join (" ", Tappable ().Select (b => b.Key + Label (b.Value))));
		if (scene.endGameElement.activeSelf && scene.clearedText.activeSelf) {
			// Empty result lines are dropped and line breaks become spaces, so the results print
			// on one line.
			screen.AppendLine ("results: " + string.Join (" / ", new[] { scene.clearedText, scene.clearedText1, scene.clearedText2, scene.clearedText3, scene.clearedText4, scene.clearedText5 }.Select (Text).Where (t => t != string.Empty)).Replace ("\n", " "));
		}
		// The sync line shows only while its text is visible and not empty; CrossFadeAlpha sets
		// alpha once its duration has passed.
		if (scene.syncText.GetComponent<Text> ().alpha > 0 && Text (scene.syncText) != string.Empty) {
			screen.AppendLine ("sync: " + Text (scene.syncText));
		}
		foreach (var url in Application.openedUrls) {
			screen.AppendLine ("opened: " + url);
		}
		// Clearing after printing makes each URL, and below each sound, appear once, in the
		// snapshot after the command that caused it.
		Application.openedUrls.Clear ();
		var sounds = director.GetComponent<AudioSource> ().played;
		if (sounds.Count > 0) {
			screen.AppendLine ("played: " + string.Join (" ", sounds));
		}
		sounds.Clear ();
		return screen.ToString ();
	}

	// The text of a button's child label, as "(text)".
	static string Label (GameObject button) {
		// GetComponentInChildren finds the button's own Text first and then searches children
		// depth first, so a button that is itself a Text gets no label.
		var label = button.GetComponentInChildren<Text> ();
		return label == null || label.gameObject == button ? string.Empty : "(" + label.text + ")";
	}

	static string SlotState (AnswerSlot slot) {
		var color = slot.characterText.GetComponent<Text> ().color;
		// Revealed wins. Otherwise the text's green channel decides: g of exactly 1, as in white,
		// reads normal, even for pure green. Greener than red, e.g. (0, 0.8, 0), reads correct.
		// Anything else, e.g. (1, 0, 0), reads wrong.
		return slot.revealed ? "revealed" : color.g == 1 ? "normal" : color.g > color.r ? "correct" : "wrong";
	}
}
