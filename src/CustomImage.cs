/*
 * Swaps an Image's sprite by name. Awake turns the serialized stateList into a lookup, and setting
 * state picks the matching sprite. Enabling or disabling this component does the same to the
 * Image.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(Image))]
[ExecuteInEditMode]
public class CustomImage : MonoBehaviour {
    public Image img;
    [Serializable]
    public struct ImageState
    {
        public string state;
        public Sprite sprite;
    }
    public ImageState[] stateList;
    Dictionary<string, Sprite> spriteDict ;
    private string m_state;

    protected void Awake()
    {
        img = gameObject.GetComponent<Image>();
        spriteDict = new Dictionary<string, Sprite>();
        if(stateList!=null && stateList.Length>0)
        {
            for (int i = 0; i < stateList.Length; ++i)
            {
                ImageState sp = stateList[i];
                // Dictionary.Add throws on a repeated state name, so every entry needs a distinct
                // name.
                spriteDict.Add(sp.state, sp.sprite);
            }
        }
        Sprite _sp;
        // Applies a state that was set before Awake, when the lookup did not exist yet.
        if(state != null && spriteDict.TryGetValue(state, out _sp))
        {
            img.sprite = _sp;
        }
    }

    /// <summary>
    /// 属性同一更改状态
    /// </summary>
    public string state
    {
        set
        {
            m_state = value;
            Sprite _sp;
            // An unknown name is still stored as the state, but the current sprite is kept.
            if (spriteDict != null && spriteDict.TryGetValue(value, out _sp))
            {
                img.sprite = _sp;
            }
        }
        get { return m_state; }
    }

    protected void OnEnable()
    {
        if (img && !img.IsDestroyed())
        {
            img.enabled = true;
        }
    }

    protected void OnDisable()
    {
        if (img && !img.IsDestroyed())
        {
            img.enabled = false;
        }
    }
}
