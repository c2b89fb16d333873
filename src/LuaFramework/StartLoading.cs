/*
 * Drives the startup loading screen and its popup. The constructor binds child widgets of the two
 * given objects by fixed names, publishes itself as Instance and resets the view through Init.
 * Loading code then updates the tip text and slider. NoNetwork, NoWifi, ClientDisable and
 * ShowDownLoadPopup reuse one popup whose buttons are rewired on each show. The static tip strings
 * hold English defaults until InitLang replaces them, and Dispose hides everything, clears
 * Instance and sets loadDisposed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace LuaFramework
{
    /// <summary>
    /// 启动加载界面：ForwardCamera下的Load(进度、提示)和SystemTips(弹窗)
    /// </summary>
    public class StartLoading
    {
        /// <summary>
        /// Set by the constructor and reset to null by Dispose, so it is null before construction
        /// and after teardown.
        /// </summary>
        public static StartLoading Instance;
        public static bool loadDisposed = false;
        public static string Release_Tips = "Releasing resources ";
        public static string Check_Loading = "Checking resources";
        public static string Loading_Tips = "Loading ";
        public static string UpdateRes_Tips = "Updating resources ";

        public GameObject load;
        public GameObject systemTips;
        public Image imageBg;
        public Image imageLogo;
        public Slider slider;
        public Text PercentTxt;
        Text loadTips;
        Text systemText;
        Button yesButton;
        Button noButton;

        public StartLoading(GameObject load, GameObject systemTips)
        {
            this.load = load;
            this.systemTips = systemTips;
            // Child lookups give null for a missing name, so load must contain Bg, Logo, Slider,
            // Percent and Tips, and systemTips must contain Text, Yes and No.
            imageBg = Util.Child(load, "Bg").GetComponent<Image>();
            imageLogo = Util.Child(load, "Logo").GetComponent<Image>();
            slider = Util.Child(load, "Slider").GetComponent<Slider>();
            PercentTxt = Util.Child(load, "Percent").GetComponent<Text>();
            loadTips = Util.Child(load, "Tips").GetComponent<Text>();
            systemText = Util.Child(systemTips, "Text").GetComponent<Text>();
            yesButton = Util.Child(systemTips, "Yes").GetComponent<Button>();
            noButton = Util.Child(systemTips, "No").GetComponent<Button>();
            Instance = this;
            Init();
        }

        public static void InitCanvas()
        {
            // Gives the Canvas on or above the ForwardCamera-tagged object its own sorting at
            // order 10, so the loading UI draws over canvases with a lower order.
            GameObject forward = GameObject.FindWithTag("ForwardCamera");
            Canvas canvas = forward.GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                canvas.overrideSorting = true;
                canvas.sortingOrder = 10;
            }
        }

        public void InitLang()
        {
            // Each key falls back to the current value, so a missing translation keeps the English
            // default.
            Release_Tips = ClientSettings.getMessageByLang("Release_Tips", Release_Tips);
            Check_Loading = ClientSettings.getMessageByLang("Check_Loading", Check_Loading);
            Loading_Tips = ClientSettings.getMessageByLang("Loading_Tips", Loading_Tips);
            UpdateRes_Tips = ClientSettings.getMessageByLang("UpdateRes_Tips", UpdateRes_Tips);
        }

        public void Init()
        {
            load.SetActive(true);
            systemTips.SetActive(false);
            // The slider stays hidden until ShowSlider is called.
            slider.gameObject.SetActive(false);
            slider.value = 0;
            PercentTxt.text = string.Empty;
            loadTips.text = string.Empty;
        }

        public void SetLoadTips(string text)
        {
            loadTips.text = text;
        }

        public void SetLoadTips(string text, float value, float max)
        {
            loadTips.text = text;
            // Max is set before value because a Slider clamps value to its range. For example,
            // value 30 with max 120 shows 25%, and 1 of 3 shows 33% after the int cast truncates.
            // With max 0 the percent text keeps its old value.
            slider.maxValue = max;
            slider.value = value;
            if (max > 0)
            {
                PercentTxt.text = (int)(100 * value / max) + "%";
            }
        }

        public void ShowSlider()
        {
            slider.gameObject.SetActive(true);
        }

        void ShowTips(string text, Action onYes, bool showNo)
        {
            systemText.text = text;
            systemTips.SetActive(true);
            yesButton.gameObject.SetActive(onYes != null);
            noButton.gameObject.SetActive(showNo);
            // Clearing listeners first keeps handlers from an earlier popup from firing again when
            // the popup is reused.
            yesButton.onClick.RemoveAllListeners();
            noButton.onClick.RemoveAllListeners();
            if (onYes != null)
            {
                yesButton.onClick.AddListener(delegate ()
                {
                    systemTips.SetActive(false);
                    onYes();
                });
            }
            // No always quits the application, whichever popup is shown.
            noButton.onClick.AddListener(delegate ()
            {
                Application.Quit();
            });
        }

        /// <summary>
        /// 停止启动，只显示提示
        /// </summary>
        public void ClientDisable(string text)
        {
            loadTips.text = text;
            // With no action and showNo false, both buttons are hidden and the popup cannot be
            // closed.
            ShowTips(text, null, false);
        }

        public bool NoNetwork()
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                return false;
            }
            ShowTips(ClientSettings.getMessageByLang("NoNetwork_Tips", "Network unavailable, please check your network"), null, false);
            return true;
        }

        /// <summary>
        /// 移动网络下先询问，确定后执行action
        /// </summary>
        public bool NoWifi(Action action, float sizeMB)
        {
            // Returns false on Wi-Fi and also with no network, leaving the caller to go on. Only
            // carrier data shows the prompt, where Yes hides it and runs action.
            if (Application.internetReachability != NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                return false;
            }
            string text = ClientSettings.getMessageByLang("NoWifi_Tips", "Not on Wi-Fi, download {0}M now?");
            ShowTips(string.Format(text, sizeMB), action, true);
            return true;
        }

        public void ShowDownLoadPopup()
        {
            ShowTips(ClientSettings.getMessageByLang("DownLoad_Tips", "A new version is available, please download it"), delegate ()
            {
                Application.OpenURL(AppConst.PackageUrl);
            }, true);
        }

        public void HidLoadTips()
        {
            load.SetActive(false);
        }

        public void Dispose()
        {
            load.SetActive(false);
            systemTips.SetActive(false);
            loadDisposed = true;
            Instance = null;
        }
    }
}
