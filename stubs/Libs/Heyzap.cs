// Stand-in for the Heyzap ads SDK: no ad is ever available.
namespace Heyzap
{
    public class HeyzapAds
    {
        public delegate void NetworkCallbackListener(string network, string callback);
        public const int FLAG_NO_OPTIONS = 0;
        static NetworkCallbackListener listener;

        /// <summary>
        /// Kept but never called, whereas the Heyzap SDK reports network events through it.
        /// </summary>
        public static void SetNetworkCallbackListener(NetworkCallbackListener l) { listener = l; }
        public static void Start(string publisherId, int options) { }
        public static void ShowMediationTestSuite() { }
    }

    public class HZIncentivizedAd
    {
        public static void Show() { }
        public static void Fetch() { }
        public static bool IsAvailable() => false;
    }
}
