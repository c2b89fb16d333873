/*
 * Creates, places and removes UI panels under the GUI camera root and a forward layer, and sets
 * the canvas size used for layout. On Awake it registers the static Instance, raises the canvas
 * sorting order and computes Util.CanvasWidth and CanvasHeight from the CanvasScaler. Panels load
 * asynchronously through ResManager, or synchronously from its cache. They are instantiated under
 * Parent or BattleManager.ForwardParent, named after the asset, given a LuaBehaviour and handed to
 * a Lua callback. The duplicate checks and ClosePanel rely on that naming to find them.
 */
using UnityEngine;
using UnityEngine.UI;
using LuaInterface;

namespace LuaFramework
{
    public class PanelManager : Manager
    {
        public static PanelManager Instance;
        UnityEngine.UI.CanvasScaler scaler;


        private Transform parent;

        private Transform mapLayer;
        
        void Awake()
        {
            Init();
        }

        void Init()
        {
            Instance = this;


            CanvasScaler scaler = Parent.GetComponentInParent<CanvasScaler>();
            Canvas canvas = Parent.GetComponentInParent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 2;
            // A ratio above 1 forces width matching; otherwise the scaler keeps its configured
            // match value.
            if (Util.GetResolutionRatio() > 1.0f)
            {
                scaler.matchWidthOrHeight = 0;
            }

            // Only an exact 0 counts as width matching; any other value, including a blend such as
            // 0.5, is treated as height matching. For example, reference 1280x720 on a 2340x1080
            // screen with width matching gives CanvasWidth 1280 and CanvasHeight 1080 * 1280 /
            // 2340 ≈ 590.8.
            if (scaler.matchWidthOrHeight == 0)
            {
                Util.CanvasWidth = scaler.referenceResolution.x;
                Util.CanvasHeight = Screen.height * scaler.referenceResolution.x / Screen.width;
            }
            else {
                Util.CanvasWidth = Screen.width * scaler.referenceResolution.y / Screen.height;
                Util.CanvasHeight = scaler.referenceResolution.y;
            }
        }

        public Transform Parent
        {
            get
            {
                // Looked up by the GuiCamera tag on first use and then cached. While no such
                // object exists, the lookup repeats on every access and null is returned.
                if (parent == null)
                {
                    GameObject go = GameObject.FindWithTag("GuiCamera");
                    if (go != null)
                    {
                        parent = go.transform;
                    }
                }
                return parent;
            }
        }


        public Transform MapLayer
        {
            get
            {
                if (mapLayer == null)
                {
                    // mapLayer is a sibling of the GUI camera object, found by name under that
                    // object's parent.
                    mapLayer = Parent.parent.Find("mapLayer");
                }
                return mapLayer;
            }
        }
    
        public Vector3 WorldToScreenPoint(RectTransform rect)
        {
            // Prefers a camera among the element's own ancestors and falls back to the camera on
            // Parent. z is zeroed so the result is a flat screen position.
            Camera cam = rect.gameObject.GetComponentInParent<Camera>();
            if (cam == null)
            {
                cam = Parent.GetComponent<Camera>();
            }
            Vector3 pos = cam.WorldToScreenPoint(rect.transform.position);
            pos.z = 0;
            return pos;
        }

        /// <summary>
        /// 能够保证罩住整个屏幕
        /// </summary>
        public void ResizeAuto(RectTransform rt)
        {
            //得到屏幕宽高比  
            float targetr = rt.sizeDelta.x / rt.sizeDelta.y;
            float screenr = (float)Screen.width / Screen.height;
            // For example, a 2000x1000 image (ratio 2.0) on a 16:9 screen with CanvasHeight 720
            // gets scale 0.72 and shows 1440 wide, wider than a 1280 canvas. A 1000x1000 image
            // instead gets sizeDelta 1280x1280. One branch changes localScale and the other
            // changes sizeDelta.
            if (targetr > screenr)
            {
                //如果图片宽高比大于目标宽高比，则以height为基础进行缩放  
                float scale = Util.CanvasHeight / rt.sizeDelta.y;
                rt.localScale = new Vector3(scale, scale, 1);
            }
            else
            {
                //反之，则以width为基础进行缩放  
                rt.sizeDelta = new Vector2(Util.CanvasWidth, Util.CanvasWidth / targetr);
            }
        }

        /// <summary>
        /// 罩住整个屏幕
        /// </summary>
        public void ResizeCovered(RectTransform rt)
        {
            // Anchors stretched to the parent's corners with zero offsets make the rect exactly
            // fill its parent. Scale is reset so an earlier scale does not enlarge it.
            rt.localScale = Vector3.one;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }




        private void CreateCustomPanel(string abName, string assetName, LuaFunction func = null, bool topLayer = false, bool fromCache = false)
        {
            
            // Debounce for the Guanka asset only, checked before the Panel suffix is added. Every
            // call stamps lockTime and a finished load clears it, so a Guanka request within three
            // seconds of any still-pending panel request is dropped.
            if (lockTime > 0 && assetName == "Guanka" && Time.time - lockTime < 3)
            {
                return;
            }
            lockTime = Time.time;
            // Bundle names are lowercased before the cache lookup and the load.
            abName = abName.ToLower();
            // Appending Panel makes the name match the one LoadComplete gives the instance, so the
            // existence check below and ClosePanel can find it.
            if (!assetName.EndsWith("Panel"))
                assetName += "Panel";


            //如果面板已经存在正在运作  则不再重复创建面板
            if (topLayer)
            {
                if (BattleManager.ForwardParent.Find(assetName) != null)
                {
                    return;
                }
            }
            else {
                if (Parent.Find(assetName) != null)
                {
                    return;
                }
            }


            if (fromCache)
            {
                // With fromCache set, an already loaded prefab is used synchronously. Otherwise the
                // call falls through to the asynchronous load.
                GameObject cache = ResManager.GetPrefab(abName, assetName);
                if (cache != null)
                {
                    lockTime = 0;
                    LoadComplete(abName, assetName, cache, func, topLayer);
                    return;
                }
            }

            ResManager.LoadPrefab(abName, assetName, delegate (UnityEngine.Object[] objs)
            {
                // The lock is cleared before the result checks, so an empty or non-GameObject
                // result still releases it.
                lockTime = 0;
                if (objs.Length == 0) return;

                GameObject prefab = objs[0] as GameObject;
                if (prefab == null) return;

                LoadComplete(abName, assetName, prefab, func, topLayer);

            });
        }


        private void LoadComplete(string abName, string assetName, GameObject prefab, LuaFunction func = null, bool topLayer = false)
        {
            GameObject go = GameObject.Instantiate(prefab);
            go.name = assetName;

            if (topLayer)
            {
                Util.SetChildLayer(go, "Forward");
                go.transform.SetParent(BattleManager.ForwardParent);
            }
            else
            {
                Util.SetChildLayer(go, "UI");
                go.transform.SetParent(Parent);
            }

            go.transform.localScale = Vector3.one;
            go.transform.localPosition = new Vector3(0, 0, 50);

            // The bundle name is recorded on the LuaBehaviour, and ClearChild later finds panels
            // through this component.
            LuaBehaviour lb = go.AddComponent<LuaBehaviour>();
            lb.abName = abName;
            Util.Log("CreatePanel::>> " + assetName);

            

            if (func != null && go != null) func.Call(go);
        }

        

        /// <summary>
        /// Time of the last CreateCustomPanel call, or 0 once a load or cache hit has finished;
        /// only the Guanka debounce reads it.
        /// </summary>
        float lockTime;
        public void CreatePanel(string abName, LuaFunction func = null)
        {
            // Uses the bundle name as the asset name too, so CreatePanel("shop") loads asset
            // shopPanel from bundle shop.
            CreateCustomPanel(abName, abName, func);
        }

        public void CreatePanel(string abName, string assetName, LuaFunction func = null)
        {
            CreateCustomPanel(abName, assetName, func);
        }

        public void CreatePanel(string abName, string assetName, LuaFunction func = null, bool topLayer = false)
        {
            CreateCustomPanel(abName, assetName, func, topLayer);
        }

        public void CreatePanel(string abName, string assetName, LuaFunction func = null, bool topLayer = false, bool fromCache = false)
        {
            CreateCustomPanel(abName, assetName, func, topLayer, fromCache);
        }

        /// <summary>
        /// Takes the asset name first, unlike CreatePanel. It does no lowercasing, adds no Panel
        /// suffix, skips the duplicate check and adds no LuaBehaviour. It sets the layer on the
        /// root object only and places the object at local z 3.
        /// </summary>
        public void CreatePrefabFromAB(string assetName, string abName, LuaFunction func = null, LuaTable luaT = null, bool topLayer = false)
        {
            ResManager.LoadPrefab(abName, assetName, delegate (UnityEngine.Object[] objs)
            {
                if (objs.Length == 0) return;
                GameObject prefab = objs[0] as GameObject;
                if (prefab == null) return;
                
                GameObject go = GameObject.Instantiate(prefab);
                go.name = assetName;
                if (topLayer)
                {
                    go.layer = LayerMask.NameToLayer("Forward");
                    go.transform.SetParent(BattleManager.ForwardParent);
                }
                else
                {
                    go.layer = LayerMask.NameToLayer("UI");
                    go.transform.SetParent(Parent);
                }
                go.transform.localPosition = new Vector3(0, 0, 3);
                if (func != null)
                {
                    // When a Lua table is given, it is passed to the callback as a second argument
                    // after the instance.
                    if (luaT != null)
                    {
                        func.Call(go, luaT);
                    }
                    else { 
                        func.Call(go);
                    }
                }
            });
        }

        public void ClearChild()
        {
            // Passing true includes inactive objects, so hidden panels also get
            // LuaBehaviour.Destroy before the children are cleared.
            LuaBehaviour[] bList = Parent.GetComponentsInChildren<LuaBehaviour>(true);
            foreach (var b in bList)
            {
                b.Destroy();
            }
            bList = BattleManager.ForwardParent.GetComponentsInChildren<LuaBehaviour>(true);
            foreach (var b in bList)
            {
                b.Destroy();
            }
            Util.ClearChild(Parent, string.Empty);
            Util.ClearChild(MapLayer, string.Empty);
        }

        public void ClosePanel(string panelName)
        {
            if (!panelName.EndsWith("Panel"))
                panelName += "Panel";
            // Searches the direct children of Parent, then of ForwardParent, then of
            // ForwardParent's parent, and destroys only the first match. If no child has the name,
            // nothing happens.
            Transform t = Parent.Find(panelName);
            if (t == null) {
                t = BattleManager.ForwardParent.Find(panelName);
                if (t == null)
                {
                    t = BattleManager.ForwardParent.parent.Find(panelName);
                    if (t == null) return;
                }
                
            }

            GameObject.Destroy(t.gameObject);
        }


        

    }
}
