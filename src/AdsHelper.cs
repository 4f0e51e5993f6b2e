/*
 * Wraps two ad sources, Unity Advertisements and AdMob interstitial and rewarded video, behind one
 * lazily created static instance. GetSingleton picks the AdMob unit IDs from the application
 * identifier, creates the instance and starts both AdMob loads. Every check and show method tries
 * Unity Ads first and falls back to the loaded AdMob ad. Each refresh flag is cleared when a load
 * is requested and set again by the close or failure handlers, so callers must call the Load
 * methods again after an ad finishes to get a new one.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using System;

public class AdsHelper {

	/// <summary>
	/// Created only by GetSingleton, which also overwrites the placeholder IDs below before any
	/// load uses them.
	/// </summary>
	public static AdsHelper singleton;
	
	private static string admobInterstitialId  = "unused";
	private static string admobRewardedId  = "unused";
	
	/// <summary>
	/// Holds the caller's reward action only between a Unity rewarded show and its result.
	/// </summary>
	private Action _rewardedAdsCallback;
	
	/// <summary>
	/// Makes sure the rewarded AdMob handlers are attached only once, on the first AdMob rewarded
	/// show.
	/// </summary>
	private bool rewardBasedEventHandlersSet = false;
	/// <summary>
	/// The AdMob rewarded path reports its reward only through this static flag, not through the
	/// passed callback. No code in this class resets it.
	/// </summary>
	public static bool completedAdmobRewarded = false;
	/// <summary>
	/// Starts true so that the first Load call really requests an ad.
	/// </summary>
	private bool admobInterstitialRefreshNeeded = true;
	private bool admobRewardedRefreshNeeded = true;
	

	private InterstitialAd interstitial;
	
	public static AdsHelper GetSingleton () {
		if (singleton == null) {
			// Selects one of two ID pairs from GameConfig, depending on the application
			// identifier.
			if (Application.identifier.Contains ("amazon")) {	
				admobInterstitialId = GameConfig.AmazonAdmobInterstitialID;
				admobRewardedId = GameConfig.AmazonAdmobRewardedID;
			} else {
				admobInterstitialId = GameConfig.AndroidAdmobInterstitialID;
				admobRewardedId = GameConfig.AndroidAdmobRewardedID;
			}
			
			singleton = new AdsHelper();
			// A failed load is handled as a close, so the next LoadRewardedIfNeeded requests again.
			RewardBasedVideoAd.Instance.OnAdFailedToLoad += singleton.HandleRewardBasedVideoClosed;
			
			singleton.LoadRewardedIfNeeded();
			singleton.LoadInterstitialIfNeeded();
		}
		
		return singleton;
	}
	
	public void LoadRewardedIfNeeded () {
		// The flag stays false after a request until the rewarded video closes or fails to load, so
		// repeated calls do not issue duplicate loads while one is pending or showing.
		if (admobRewardedRefreshNeeded && !RewardBasedVideoAd.Instance.IsLoaded()) {
			admobRewardedRefreshNeeded = false;
		
			AdRequest request = new AdRequest.Builder()
				.AddTestDevice ("SIMULATOR")
				.AddTestDevice ("0A595E5F2D5F84C6D3DFDDD3C1D6F61F")
				.AddTestDevice ("A38965D338877F5E9D4550C6A3A2BC21")
				.Build ();
			RewardBasedVideoAd.Instance.LoadAd (request, admobRewardedId);
		}
	}
	
	public void LoadInterstitialIfNeeded () {
		if (admobInterstitialRefreshNeeded) {
			admobInterstitialRefreshNeeded = false;
			// Each refresh builds a new ad object and destroys the old one. Because close and load
			// failure share a handler, either one causes a reload on the next call.
			if (interstitial != null) {
				interstitial.Destroy ();
			}
			interstitial = new InterstitialAd (admobInterstitialId);
			interstitial.OnAdClosed += HandleOnAdClosed;
			interstitial.OnAdFailedToLoad += HandleOnAdClosed;
			AdRequest request = new AdRequest.Builder()
				.AddTestDevice ("SIMULATOR")
				.AddTestDevice ("0A595E5F2D5F84C6D3DFDDD3C1D6F61F")
				.AddTestDevice ("A38965D338877F5E9D4550C6A3A2BC21")
				.Build ();
			interstitial.LoadAd(request);
		}
	}
	
	/// <summary>
	/// Returns true if the default Unity placement is ready or an AdMob interstitial is loaded.
	/// </summary>
	public bool IsThereAnyAdsReady() {
		if (Advertisement.isSupported && Advertisement.IsReady()) {
	        return true;
	    } else if (interstitial != null && interstitial.IsLoaded()) {
	        return true;
	    }
		
	    return false;
	}
	
	public bool IsThereAnyRewardedAdsReady() {
		if (Advertisement.isSupported && Advertisement.IsReady("rewardedVideo")) {
	        return true;
	    } else if (RewardBasedVideoAd.Instance.IsLoaded()) {
	        return true;
	    }
		
	    return false;
	}
	
	/// <summary>
	/// Returns whether an ad was started, not whether it was watched.
	/// </summary>
	public bool ShowAds() {
	    if (Advertisement.isSupported && Advertisement.IsReady()) {
	        Advertisement.Show();
			return true;
	    } else if(interstitial != null && interstitial.IsLoaded()) {
	        interstitial.Show();
			return true;
	    }
		
		return false;
	}
	
	/// <summary>
	/// On the Unity path the callback is stored, and HandleShowResult calls it. On the AdMob path
	/// the callback is ignored and completedAdmobRewarded is set instead.
	/// </summary>
	public bool ShowRewardedAds(Action rewardedAdsCallback) {
	    if (Advertisement.isSupported && Advertisement.IsReady("rewardedVideo")) {
			_rewardedAdsCallback = rewardedAdsCallback;
			var options = new ShowOptions {resultCallback = HandleShowResult};
	        Advertisement.Show("rewardedVideo", options);
			return true;
	    } else if (RewardBasedVideoAd.Instance.IsLoaded()) {
			RewardBasedVideoAd rewardBasedEvent = RewardBasedVideoAd.Instance;
			// OnAdFailedToLoad is already attached in GetSingleton. Close and reward are attached
			// here, so they are not active before the first AdMob rewarded show.
			if (!rewardBasedEventHandlersSet) {
				rewardBasedEvent.OnAdRewarded += HandleRewardBasedVideoRewarded;
				rewardBasedEvent.OnAdClosed += HandleRewardBasedVideoClosed;
				rewardBasedEventHandlersSet = true;
			}
			RewardBasedVideoAd.Instance.Show();
			return true;
	    }
		
		return false;
	}
	
	/// <summary>
	/// Reports that an ad source is available, not that an ad is loaded. AdMob counts once an
	/// interstitial object exists, which GetSingleton guarantees.
	/// </summary>
	public bool IsThereAnyAdsSupport() {
		if (Advertisement.isSupported) {
	        return true;
	    } else if (interstitial != null && RewardBasedVideoAd.Instance != null) {
	        return true;
	    }
		
	    return false;
	}
	
	private void HandleShowResult(ShowResult result) {
        // The callback runs only for a video watched to its end, and is cleared so a later result
        // cannot reward twice.
        if (_rewardedAdsCallback != null) {
			if (result == ShowResult.Finished) {
				_rewardedAdsCallback();
			}
			_rewardedAdsCallback = null;
		}
    }
	
	/// <summary>
	/// Only marks the need for a reload. The next LoadInterstitialIfNeeded call does the actual
	/// request.
	/// </summary>
	public void HandleOnAdClosed(object sender, EventArgs args) {
		admobInterstitialRefreshNeeded = true;
	}

	public void HandleRewardBasedVideoClosed(object sender, EventArgs args) {
		admobRewardedRefreshNeeded = true;
	}

	public void HandleRewardBasedVideoRewarded(object sender, Reward args) {
		completedAdmobRewarded = true;
	}
}
