/// <summary>
/// The game's modes, booster types, sub-level rule bits, rate modes and the kinds of rewarded ad.
/// </summary>
public class GameState {
	public const int modeArcade = 1;
	public const int modeRandom = 2;

	// 4 and 5 are the two rule purchases of ConfirmUsingBooster.
	public const int boosterReveal = 1;
	public const int boosterBomb = 2;
	public const int boosterSkip = 3;

	public const int ruleHideCharacters = 1;
	public const int ruleHideRevealButton = 2;

	public const int rateDisplay = 0;
	public const int rateDone = 1;

	// 0 means that no rewarded ad is pending.
	public const int freeCoinsGetType = 1;
	public const int freeBoosterGetType = 2;
}
