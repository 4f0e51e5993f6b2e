// Stand-in for Unity Ads (an ad service, not on these machines): not supported, as on a desktop,
// unless a test sets isSupported; a show ends with showResult, played to its end unless a test says
// otherwise.
using System;

namespace UnityEngine.Advertisements {

	public enum ShowResult {
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions {
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		public static bool isSupported = false;
		public static ShowResult showResult = ShowResult.Finished;

		public static bool IsReady () {
			return isSupported;
		}

		public static bool IsReady (string placementId) {
			return isSupported;
		}

		public static void Show () {
		}

		public static void Show (string placementId, ShowOptions options) {
			options.resultCallback (showResult);
		}
	}
}
