/*
 * Describes one opponent type as an asset: its looks, text lines, collider and hand settings,
 * tuning for thinking, moving and throwing, and optional extra-life and vertical-movement
 * settings. Each of the three look properties returns the only entry of a one-element array
 * directly. Otherwise it draws from a MagicBag built from that array on the first read. Most
 * tuning fields are held to 0–1 in the inspector.
 */
using System;
using UnityEngine;

public class EnemyClass : ScriptableObject
{
    [Header("Hands")]
    public HandSize leftHandSize = HandSize.Normal;
    public HandSize rightHandSize = HandSize.Normal;

    [Header("Info")]
    public string enemyName;
    public string enemyTitle;
    public string[] defeatMessages;
    public bool isBoss;

    [Header("Sprites")]
    public Sprite[] bodySprites;
    public FaceSpriteSet[] faceSpriteSets;
    public Texture2D[] backgroundTextures;
    public Sprite handSprite;

    /// <summary>
    /// Private and unmarked, so Unity does not save these with the asset; each is created on the
    /// first read of its property.
    /// </summary>
    MagicBag<Sprite> bodySpriteBag;
    MagicBag<Sprite> faceSpriteBag;
    MagicBag<FaceSpriteSet> faceSpriteSetBag;
    MagicBag<Texture2D> backgroundTextureBag;

    public Sprite BodySprite
    {
        get
        {
            // A single sprite skips the bag; otherwise one bag is made and reused for every later
            // read.
            if (bodySprites.Length == 1)
            {
                return bodySprites[0];
            }
            if (bodySpriteBag == null)
            {
                bodySpriteBag = new MagicBag<Sprite>(bodySprites);
            }
            return bodySpriteBag.Pick();
        }
    }

    public FaceSpriteSet FaceSpriteSet
    {
        get
        {
            if (faceSpriteSets.Length == 1)
            {
                return faceSpriteSets[0];
            }
            if (faceSpriteSetBag == null)
            {
                faceSpriteSetBag = new MagicBag<FaceSpriteSet>(faceSpriteSets);
            }
            return faceSpriteSetBag.Pick();
        }
    }

    public Texture2D BackgroundTexture
    {
        get
        {
            if (backgroundTextures.Length == 1)
            {
                return backgroundTextures[0];
            }
            if (backgroundTextureBag == null)
            {
                backgroundTextureBag = new MagicBag<Texture2D>(backgroundTextures);
            }
            return backgroundTextureBag.Pick();
        }
    }

    [Header("Collider")]
    public EnemyColliderType colliderType;
    [Range(0, 1)]
    public float handForegroundBlend;
    [Range(0, 1)]
    public float handBackgroundBlend;
    public float lefthandedness;

    [Header("Animation")]
    public float idleAnimationPeriod = 1;

    [Space(10)]
    public float minThinkDuration;
    public float maxThinkDuration;
    [Range(0, 1)]
    public float restlessness;

    [Range(0, 1)]
    [Space(10)]
    public float cowardice;

    [Space(10)]
    [Range(0, 1)]
    public float trickiness;
    [Range(0, 1)]
    public float tendencyToRicochet;
    [Range(0, 1)]
    public float tendencyToCurve;
    [Range(0, 1)]
    public float tendencyToAccelerate;

    [Space(10)]
    [Range(0, 1)]
    public float movementAccuracy;
    public float xSmoothTime;

    [Space(10)]
    public int power;
    public int counterPowerBonus;
    public int powerVolatility;

    [Range(0, 1)]
    [Space(10)]
    public float accuracy;
    /// <summary>
    /// Limited to 0–10 in the inspector, unlike the 0–1 tendencies.
    /// </summary>
    [Range(0, 10)]
    public float missFactor;
    [Range(0, 1)]
    public float bodyTargetingPreference;

    [Header("Attributes")]
    public float scale = 1;

    [Space(10)]
    public int maxHitPoints = 1;

    /// <summary>
    /// These fields group the body, face and message for the extra life.
    /// </summary>
    [Space(10)]
    [Header("ExtraLife")]
    public bool hasAnExtraLife;
    public Sprite extraLifeBodySprite;
    public FaceSpriteSet extraLifeFaceSpriteSet;
    public string cheatDeathMessage;

    [Header("Vertical Position & Movement")]

    public float initialY;
    public VerticalMovementMode verticalMovementMode;
    public float yForwardLimit;
    public float yBackwardLimit;
    public float yIncrement;
    public float yIncrementDuration;
}
