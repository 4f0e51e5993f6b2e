// Stand-in for the Google Mobile Ads plugin (an ad service, not on these machines): a load fills an
// ad at once and a show plays it to its end.
using System;

namespace GoogleMobileAds.Api {

	public class AdRequest {
		public class Builder {
			public Builder AddTestDevice (string deviceId) {
				return this;
			}

			public AdRequest Build () {
				return new AdRequest ();
			}
		}
	}

	public class Reward {
	}

	public class InterstitialAd {
		public static int shows;
		bool loaded;
		public event EventHandler<EventArgs> OnAdClosed;

		public InterstitialAd (string adUnitId) {
		}

		public void LoadAd (AdRequest request) {
			loaded = true;
		}

		public bool IsLoaded () {
			return loaded;
		}

		public void Show () {
			loaded = false;
			shows ++;
			OnAdClosed?.Invoke (this, EventArgs.Empty);
		}

		public void Destroy () {
			loaded = false;
		}
	}

	public class RewardBasedVideoAd {
		public static RewardBasedVideoAd Instance = new RewardBasedVideoAd ();
		bool loaded;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;

		public void LoadAd (AdRequest request, string adUnitId) {
			loaded = true;
		}

		public bool IsLoaded () {
			return loaded;
		}

		public void Show () {
			loaded = false;
			OnAdRewarded?.Invoke (this, new Reward ());
			OnAdClosed?.Invoke (this, EventArgs.Empty);
		}
	}
}
