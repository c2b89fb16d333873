// Stand-in for AppsFlyer's callback component; it receives nothing here.
public class AppsFlyerTrackerCallbacks : UnityEngine.MonoBehaviour { }
