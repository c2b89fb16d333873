/*
 * Panel component that remembers which bundle its panel came from and returns one reference to
 * ResourceManager when it is destroyed, whether the component alone or the whole GameObject goes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// 面板上的组件：记住面板所在的包，销毁时释放包
    /// </summary>
    public class LuaBehaviour : View
    {
        //字体名 -> (Bold/Regular -> Font)，由GameManager.LoadFontSet填充
        public static Dictionary<string, Dictionary<string, Font>> fonts = new Dictionary<string, Dictionary<string, Font>>();
        public string abName;

        //只移除本组件(PanelManager.ClearChild: ForwardParent下的面板保留)，释放在OnDestroy
        public void Destroy()
        {
            GameObject.Destroy(this);
        }

        //直接销毁物体(如ClosePanel)时也会释放
        void OnDestroy()
        {
            // An empty abName releases nothing.
            if (!string.IsNullOrEmpty(abName))
            {
                AppFacade.Instance.GetManager<ResourceManager>("ResourceManager").UnloadAssetBundle(abName, false);
            }
        }
    }
}
