/*
 * Small effect components: a marker type, self-destruction once all child particle systems have
 * stopped, bundle release on destroy, and a sprite-sheet UV animator that reports every finished
 * pass to an IUVControl.
 */
using UnityEngine;

namespace LuaFramework
{
    /// <summary>
    /// 标记：特效由动画控制时长，不自动销毁
    /// </summary>
    public class AnimtorTimeCtrl : MonoBehaviour
    {
    }

    /// <summary>
    /// 子物体上所有粒子都播完后销毁特效
    /// </summary>
    public class ParticleAutoDestruction : MonoBehaviour
    {
        ParticleSystem[] particleSystems;

        void Start()
        {
            // Includes inactive children and is gathered once, so systems added later are not
            // watched.
            particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        }

        void Update()
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                // Any live system keeps the object for this frame. With no systems at all, the
                // object is destroyed on the first Update.
                if (particleSystems[i].IsAlive()) return;
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 特效销毁时释放它的包
    /// </summary>
    public class ResGCBehaviour : MonoBehaviour
    {
        public string abName;

        void OnDestroy()
        {
            if (!string.IsNullOrEmpty(abName))
            {
                // Passing false keeps assets already loaded from the bundle.
                AppFacade.Instance.GetManager<ResourceManager>("ResourceManager").UnloadAssetBundle(abName, false);
            }
        }
    }

    public interface IUVControl
    {
        void PlayEnd();
    }

    /// <summary>
    /// 序列帧UV动画：Rows x Columns 格，每播完一遍通知控制类
    /// </summary>
    public class UVTextureAnimator : MonoBehaviour
    {
        public int Rows = 4;
        public int Columns = 4;
        public float Fps = 20;
        public bool IsLoop = true;

        IUVControl uvControl;
        Renderer currentRenderer;
        float time;

        public void SetUVControl(IUVControl control)
        {
            uvControl = control;
        }

        void Start()
        {
            currentRenderer = GetComponent<Renderer>();
            if (currentRenderer != null)
            {
                // Scales the texture to one cell. Using material gives this renderer its own
                // material instance.
                currentRenderer.material.SetTextureScale("_MainTex", new Vector2(1f / Columns, 1f / Rows));
            }
        }

        void Update()
        {
            int count = Rows * Columns;
            time += Time.deltaTime;
            int index = (int)(time * Fps);
            if (index >= count)
            {
                if (uvControl != null) uvControl.PlayEnd();
                if (!IsLoop)
                {
                    enabled = false;
                    return;
                }
                // Subtracts one full pass to keep the leftover time. Example: a 4x4 sheet at 20
                // fps with time 0.83 gives index 16, so time becomes 0.03 and index 0.
                time -= count / Fps;
                index %= count;
            }
            if (currentRenderer != null)
            {
                //第一帧在左上角
                Vector2 offset = new Vector2((float)(index % Columns) / Columns, 1f - (float)(index / Columns + 1) / Rows);
                // Example: on a 4x4 sheet, index 5 is column 1, second row from the top, giving
                // offset (0.25, 0.5).
                currentRenderer.material.SetTextureOffset("_MainTex", offset);
            }
        }
    }
}
