/*
 * Maps each ColorType to a fixed Unity Color and to a matching rich-text opening tag of the form
 * <color=#rrggbb>, which is closed with s_colorEnd. Both tables are filled by InitColors on the
 * first call to either getter. InitColors parses hex strings into colors and then writes each
 * color back out as hex. GetColorByFloat and GetColorByOxStr also convert raw byte values or hex
 * text on their own.
 */
using System;
using UnityEngine;

public class Colors
{
    /// <summary>
    /// 颜色类型枚举
    /// </summary>
    public enum ColorType
    {
        None = -1,

        Default,                        // 默认颜色
        MainIcon_1,
        MainIcon_2,
        ButtonGrey,
        ButtonGolden,
        Wheat,
        LightGrey,
        DarkGrey,
        QualityWhite,
        QualityGreen,
        QualityBlue,
        QualityPurple,
        QualityGolden,
        QualityRed,

        Count,
    }

    //颜色结束标记
    static public string s_colorEnd = "</color>";

    /// <summary>
    /// The getters set this to true after calling InitColors, and until then both tables hold only
    /// default values.
    /// </summary>
    static public bool s_has_init = false;

    // 定义好所有颜色类型数组
    static private readonly Color[] s_arr_color = new Color[(int)ColorType.Count];

    private static readonly string[] s_arr_colorStr = new string[(int)ColorType.Count];

    /// <summary>
    /// 获取颜色
    /// </summary>
    static public Color GetColorByColorType(ColorType _type)
    {
        if (!s_has_init)
        {
            InitColors();
            s_has_init = true;
        }
        // None (-1) and Count fall outside the table, so they return a transparent color instead
        // of causing an index error.
        if (_type < ColorType.Default || _type >= ColorType.Count)
        {
            return Color.clear;
        }
        return s_arr_color[(int)_type];
    }

    static public string GetColorStrByColorType(ColorType _type)
    {
        if (!s_has_init)
        {
            InitColors();
            s_has_init = true;
        }
        if (_type < ColorType.Default || _type >= ColorType.Count)
        {
            // An out-of-range type falls back to a white tag instead of null, so text built from
            // it still gets a valid tag.
            return "<color=#ffffff>";
        }
        return s_arr_colorStr[(int) _type];
    }

    static public Color GetColorByFloat(int r, int g, int b, int a)
    {
        // Turns 0-255 channel values into Unity's 0-1 range, so 255 becomes 1 and 51 becomes 0.2.
        return new Color((float)r / 255, (float)g / 255, (float)b / 255, (float)a / 255);
    }

    /// <summary>
    /// Expects six hex digits with no leading '#'. For example, "ff8000" gives r 1, g 128/255 ≈
    /// 0.502 and b 0, and alpha is always 1. Empty text returns white, and shorter non-empty text
    /// makes Substring throw.
    /// </summary>
    static public Color GetColorByOxStr(string input)
    {
        if (input.Length == 0)
        {
            return Color.white;
        }
        string strr = input.Substring(0, 2);
        string strg = input.Substring(2, 2);
        string strb = input.Substring(4, 2);
        int r = Convert.ToInt32(strr, 16);
        int g = Convert.ToInt32(strg, 16);
        int b = Convert.ToInt32(strb, 16);
        return new Color((float)r / 255, (float)g / 255, (float)b / 255, 1);
    }

    static public void InitColors()
    {
        s_arr_color[(int)ColorType.Default] = GetColorByOxStr("a9b2bc");
        s_arr_color[(int) ColorType.MainIcon_1] = GetColorByOxStr("cfbf9a");
        s_arr_color[(int) ColorType.MainIcon_2] = GetColorByOxStr("bfb8b9");
        s_arr_color[(int) ColorType.ButtonGrey] = GetColorByOxStr("dce7f7");
        s_arr_color[(int) ColorType.ButtonGolden] = GetColorByOxStr("f4e3da");
        s_arr_color[(int) ColorType.Wheat] = GetColorByOxStr("f3e5bd");
        s_arr_color[(int) ColorType.LightGrey] = GetColorByOxStr("bac2cc");
        s_arr_color[(int) ColorType.DarkGrey] = GetColorByOxStr("8c9199");
        s_arr_color[(int) ColorType.QualityWhite] = GetColorByOxStr("a9b2bc");
        s_arr_color[(int) ColorType.QualityGreen] = GetColorByOxStr("8db73a");
        s_arr_color[(int) ColorType.QualityBlue] = GetColorByOxStr("369bcf");
        s_arr_color[(int) ColorType.QualityPurple] = GetColorByOxStr("c345c5");
        s_arr_color[(int) ColorType.QualityGolden] = GetColorByOxStr("f0db2b");
        s_arr_color[(int) ColorType.QualityRed] = GetColorByOxStr("ff3b3b");

        // Each channel is scaled by 255, cast to int (which truncates), written in hex and padded
        // if it is a single digit, so 10 becomes "a" and then "0a".
        for (int i = 0; i < (int)ColorType.Count; ++i)
        {
            string strr = Convert.ToString((int)(s_arr_color[i].r * 255), 16);
            if (strr.Length <= 1)
            {
                strr = "0" + strr;
            }
            string strg = Convert.ToString((int)(s_arr_color[i].g * 255), 16);
            if (strg.Length <= 1)
            {
                strg = "0" + strg;
            }
            string strb = Convert.ToString((int)(s_arr_color[i].b * 255), 16);
            if (strb.Length <= 1)
            {
                strb = "0" + strb;
            }
            s_arr_colorStr[i] = string.Format("<color=#{0}{1}{2}>", strr, strg, strb);
        }
    }
}
