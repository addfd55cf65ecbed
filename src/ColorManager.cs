/*
 * Picks and applies the scene's colors. At start it paints the camera, outlines, background images
 * and foreground graphics. Enemy colors come from color arrays chosen to contrast with the
 * player's current skin color and are indexed by a color index. UpdateEnemyColor tints four
 * background particle systems with faded versions of the enemy and player colors. A single
 * instance is kept through the static Instance, set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorManager : MonoBehaviour, ISkinChangeListener
{

    /// <summary>
    /// Set only at runtime by UpdateEnemyColor, so it is not saved with the scene.
    /// </summary>
    [System.NonSerialized]
    public Color enemyColor;

    public Camera camera;

    public Color[] redColors;

    public Color[] yellowColors;

    public Color[] greenColors;

    public Color[] turquoiseColors;

    public Color[] blueColors;

    public Color[] magentaColors;

    [Space(10f)]
    public Color backgroundColor;

    public Outline[] outlines;

    public Image[] backgroundImages;

    public ParticleSystem currentPlayerBackgroundParticles;

    public ParticleSystem currentEnemyBackgroundParticles;

    public ParticleSystem nextPlayerBackgroundParticles;

    public ParticleSystem nextEnemyBackgroundParticles;


    [Space(10f)]
    public Color foregroundColor;

    public Graphic[] foregroundGraphics;

    [Space(10f)]
    public Color coinColor;

    public Color alternateCoinColor;



    /// <summary>
    /// Read from the current skin on every access, so it follows skin changes without being cached.
    /// </summary>
    public Color PlayerColor
    {
        get { return SkinManager.Instance.currentSkin.color; }
    }


    /// <summary>
    /// Returns an array with each element filled with an eligible enemy
    /// color array for another actor with color color
    /// </summary>
    private Color[][] EligibleColorArrays(Color color)
    {
        // Each group maps to three arrays, and their order matters because GetEnemyColorForIndex
        // picks one by index % 3. Turquoise and any other group not listed fall to the default
        // case.
        var colorGroup = ColorHelper.GetColorGroup(color);

        switch (colorGroup)
        {
            case ColorGroup.Red:
                return new Color[][]
                {
                    blueColors, turquoiseColors, greenColors
                };
            case ColorGroup.Yellow:
                return new Color[][]
                {
                    magentaColors, blueColors, turquoiseColors
                };
            case ColorGroup.Green:
                return new Color[][]
                {
                    redColors, magentaColors, blueColors
                };
            default:
                return new Color[][]
                {
                    redColors, yellowColors, magentaColors
                };
            case ColorGroup.Blue:
                return new Color[][]
                {
                    redColors, yellowColors, greenColors
                };
            case ColorGroup.Magenta:
                return new Color[][]
                {
                    yellowColors, greenColors, turquoiseColors
                };
        }
    }

    void Start()
    {
        // Sets the first enemy color through the same path a skin change uses.
        UpdateSkin(SkinManager.Instance.currentSkin);

        var testMgr = TestManager.Instance;

        // The test override changes only the camera; outlines and images still take the
        // backgroundColor field.
        if (testMgr.isInTestMode && testMgr.overrideBGColor)
        {
            camera.backgroundColor = testMgr.backgroundColor;
        }
        else
        {
            camera.backgroundColor = backgroundColor;
        }

        foreach (Outline outline in outlines)
        {
            outline.effectColor = backgroundColor;
        }

        foreach (var image in backgroundImages)
        {
            // Only the RGB is replaced; each image keeps its own alpha, so partly transparent
            // images stay that way.
            var color = backgroundColor;
            color.a = image.color.a;
            image.color = color;
        }

        foreach (var graphic in foregroundGraphics)
        {
            var color = foregroundColor;
            color.a = graphic.color.a;
            graphic.color = color;
        }
    }

    public Color ColorForActorType(ActorType actorType)
    {
        return actorType == ActorType.Player ? PlayerColor : enemyColor;
    }

    public void UpdateEnemyColor(int colorIndex)
    {
        enemyColor = GetEnemyColorForIndex(colorIndex);

        SetStartColor(currentEnemyBackgroundParticles, enemyColor);
        SetStartColor(nextEnemyBackgroundParticles, enemyColor);

        // Even indices tint the player particles with the player color and odd indices with
        // ColorHelper.AlternateEnemyColor.
        var currentPlayerColor =
            (colorIndex % 2 == 0) ?
                PlayerColor : ColorHelper.AlternateEnemyColor;

        SetStartColor(currentPlayerBackgroundParticles, currentPlayerColor);
        SetStartColor(nextPlayerBackgroundParticles, currentPlayerColor);
    }

    private void SetStartColor(ParticleSystem ps, Color color)
    {
        var main = ps.main;

        // Each key moves the color 75%, 85% or 95% of the way toward backgroundColor, so the
        // particles are faint tints of it. Fixed mode gives three bands instead of a blend.
        var gradient = new Gradient
        {
            mode = GradientMode.Fixed,
            colorKeys = new []
            {
                new GradientColorKey (Color.Lerp(color, backgroundColor, .75f), .33f),
                new GradientColorKey (Color.Lerp(color, backgroundColor, .85f), .66f),
                new GradientColorKey (Color.Lerp(color, backgroundColor, .95f), 1f)
            }
        };

        // RandomColor samples the gradient per particle, so each particle takes one of the three
        // shades.
        main.startColor = new ParticleSystem.MinMaxGradient (gradient)
        {
            mode = ParticleSystemGradientMode.RandomColor
        };
    }

    public Color GetEnemyColorForIndex(int colorIndex)
    {
        // Negative indices are treated as 0.
        colorIndex = Mathf.Max(colorIndex, 0);

        var colorArrays = EligibleColorArrays(PlayerColor);
        // Example: index 7 with a red player gives array 7 % 3 = 1 (turquoiseColors). The element
        // is 7 / 3 = 2 modulo its length, which is element 0 if the array has two colors. Every
        // array must hold at least one color.
        var colorArray = colorArrays[colorIndex % 3];

        return colorArray[colorIndex / 3 % colorArray.Length];
    }

    public static ColorManager Instance { get; private set; }

    private void Awake()
    {
        // A second manager destroys its whole GameObject and leaves the first as Instance.
        if(Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    public void UpdateSkin(Skin skin)
    {
        //Will call UpdateEnemyColor with good color
        GameManager.Instance.UpdateEnemyColor();
    }

    public void UpdateBackgroundIcons(Texture texture, bool currentParticles)
    {
        // The flag picks the current pair or the next pair of player and enemy particle systems.
        if (currentParticles)
        {
            UpdateBackgroundParticleIcon(currentPlayerBackgroundParticles, texture);
            UpdateBackgroundParticleIcon(currentEnemyBackgroundParticles, texture);
        }
        else
        {
            UpdateBackgroundParticleIcon(nextPlayerBackgroundParticles, texture);
            UpdateBackgroundParticleIcon(nextEnemyBackgroundParticles, texture);
        }
    }

    private void UpdateBackgroundParticleIcon(ParticleSystem ps, Texture texture)
    {
        var psRenderer = ps.GetComponent<ParticleSystemRenderer>();
        // Reading renderer.material gives this renderer its own material instance, so the texture
        // change does not touch the shared asset.
        psRenderer.material.mainTexture = texture;
        // Restarting the system makes it emit again after the texture change.
        ps.Stop();
        ps.Play();
    }

}
