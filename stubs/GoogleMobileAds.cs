// Stand-in for the Google Mobile Ads plugin (an ad service, not on these machines): a load fills an
// ad at once, or fails while a test has set offline, and a show plays it to its end.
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
		public event EventHandler<EventArgs> OnAdFailedToLoad;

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
		public bool offline;
		bool loaded;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdFailedToLoad;

		public void LoadAd (AdRequest request, string adUnitId) {
			if (offline) {
				OnAdFailedToLoad?.Invoke (this, EventArgs.Empty);
			} else {
				loaded = true;
			}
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
