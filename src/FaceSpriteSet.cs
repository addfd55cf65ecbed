/*
 * One face of an enemy class: the face sprite, its accent, and whether the accent is drawn behind
 * the face.
 */
using System;
using UnityEngine;

[Serializable]
public class FaceSpriteSet
{
    public Sprite faceSprite;
    public Sprite faceAccentSprite;
    public bool accentBehind;
}
