/// <summary>
/// Ad unit ids (Google's published test units) and the game's numbers.
/// </summary>
public class GameConfig {
	public const string AndroidAdmobInterstitialID = "ca-app-pub-3940256099942544/1033173712";
	public const string AndroidAdmobRewardedID = "ca-app-pub-3940256099942544/5224354917";
	public const string AmazonAdmobInterstitialID = "ca-app-pub-3940256099942544/1033173712";
	public const string AmazonAdmobRewardedID = "ca-app-pub-3940256099942544/5224354917";

	public const int StartCoins = 200;
	public const int RevealPrice = 20;
	public const int BombPrice = 30;
	public const int SkipPrice = 100;
	// Each of the two sub-level rules.
	public const int RulePrice = 50;
	// Indexed by the booster type of ConfirmUsingBooster, 1 to 5.
	public static readonly int[] BoosterPrices = { 0, RevealPrice, BombPrice, SkipPrice, RulePrice, RulePrice };

	public const int ArcadeWinCoins = 5;
	public const int FreeCoins = 60;
	public const long FreeCoinsCooldownMs = 60 * 60 * 1000;
}
