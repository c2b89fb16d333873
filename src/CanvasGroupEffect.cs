/*
 * Fades a CanvasGroup's alpha in or out over a set time and can destroy the GameObject when the
 * fade ends. Awake takes the object's CanvasGroup, or adds one if none is found. OpenAlphaEffect
 * sets the mode, duration and starting alpha and turns the switch on. Update then calls
 * AlphaEffect every frame to step the alpha until it reaches its end value. The fields are public,
 * so a fade can also be set up in the inspector without calling OpenAlphaEffect.
 */
using UnityEngine;

/// <summary>
/// 遮罩透明度效果
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupEffect : MonoBehaviour {

    /// <summary>
    /// 遮罩effect类型
    /// </summary>
    public enum AlphaEffType
    {
        None = 0,//正常
        UP = 1, //侧重渐现
        DOWN = 2,//侧重渐隐
    }

    /// <summary>
    /// Awake overwrites this with the object's own CanvasGroup, so both effect methods rely on
    /// Awake having run first.
    /// </summary>
    public CanvasGroup canvasGroup;         //遮罩组件
    public bool alphaSwitch;                //遮罩开关
    public float alphalifetime = 1;         //消散、显现时间
    public AlphaEffType alphaType;          //AlphaEffect 类型
    public bool suicide;                    //消失后摧毁

    void Awake()
    {
        CanvasGroup temp = GetComponent<CanvasGroup>();

        if (temp == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        else
        {
            canvasGroup = temp;
        }
    }

    void Update()
    {
        AlphaEffect();
    }

    /// <summary>
    /// 打开遮罩模式
    /// </summary>
    /// <param name="type">alpha_type</param>
    /// <param name="time">消散、显现时间</param>
    /// <param name="doKill">建议销毁</param>
    public void OpenAlphaEffect(int type, float time, bool doKill = false)
    {
        if (!alphaSwitch)
        {
            alphaSwitch = true;
        }
        // The int is cast with no range check. A value other than 0, 1 or 2 matches no case below,
        // which leaves the switch on while AlphaEffect does nothing.
        alphaType = (AlphaEffType)type;
        // A zero time would divide by zero in AlphaEffect, so it falls back to one second.
        if (time == 0)
        {
            alphalifetime = 1;
        }
        else
        {
            alphalifetime = time;
        }
        suicide = doKill;

        // Each mode starts from the opposite end of its fade, and None turns the effect straight
        // off.
        switch (alphaType)
        {
            case AlphaEffType.None:
                alphaSwitch = false;
                break;
            case AlphaEffType.UP:
                canvasGroup.alpha = 0;
                break;
            case AlphaEffType.DOWN:
                canvasGroup.alpha = 1;
                break;

        }
    }

    /// <summary>
    /// 渐变效果函式
    /// </summary>
    public void AlphaEffect()
    {
        //渐变效果的开关
        if (alphaSwitch)
        {
            //根据不同的状态进行不同的处理
            switch (alphaType)
            {
                case AlphaEffType.None:
                    break;
                case AlphaEffType.UP:
                    // The fade ends only when alpha equals exactly 1. With a time of 0.5 at 60
                    // frames per second, each step adds about 0.033, so the fade takes roughly 30
                    // frames.
                    if (canvasGroup.alpha == 1)
                    {
                        if (suicide)
                        {
                            // Destroys the whole GameObject, not just this component.
                            Destroy(this.gameObject);
                        }
                        else
                        {
                            alphaSwitch = false;
                        }
                    }
                    else
                    {
                        canvasGroup.alpha += Time.deltaTime / alphalifetime;
                    }
                    break;
                case AlphaEffType.DOWN:
                    if (canvasGroup.alpha == 0)
                    {
                        if (suicide)
                        {
                            Destroy(this.gameObject);
                        }
                        else
                        {
                            alphaSwitch = false;
                        }
                    }
                    else
                    {
                        canvasGroup.alpha -= Time.deltaTime / alphalifetime;
                    }

                    break;
            }
        }
    }
}
