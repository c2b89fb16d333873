/*
 * Finds and caches the object tagged ForwardCamera, and returns its EffectLayer child, falling
 * back to that object itself.
 */
using UnityEngine;

namespace LuaFramework
{
    public class BattleManager : MonoBehaviour
    {
        private static Transform forwardParent;

        /// <summary>
        /// ForwardCamera标签的物体，找到后缓存
        /// </summary>
        public static Transform ForwardParent
        {
            get
            {
                // Unity's null check also treats a destroyed cached transform as null, so the tag
                // search runs again after the object is destroyed.
                if (forwardParent == null)
                {
                    GameObject go = GameObject.FindWithTag("ForwardCamera");
                    if (go != null)
                    {
                        forwardParent = go.transform;
                    }
                }
                return forwardParent;
            }
        }

        /// <summary>
        /// 特效层：ForwardParent下的EffectLayer，没有时为ForwardParent本身
        /// </summary>
        public static Transform GetEffectLayer()
        {
            Transform layer = ForwardParent.Find("EffectLayer");
            // The Unity null check is used here too, so a destroyed layer also falls back.
            return layer != null ? layer : ForwardParent;
        }
    }
}
