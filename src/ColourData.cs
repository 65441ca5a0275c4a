/*
 * Holds a serializable pair of colours: one background, one foreground.
 */
using UnityEngine;
using System;

[Serializable]
public class ColourData
{
    public Color BgColor;
    public Color FgColor;
}
