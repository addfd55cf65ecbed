/*
 * Game-over overlay: it starts hidden, shows the defeated-opponent count and level with a fade and
 * pop-in plus two staggered tones, restarts the game from its button and recolors its graphics on
 * each skin change.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameOverUI : MonoBehaviour, ISkinChangeListener
{
    [Header("Controllers")]
    public GameManager gameManager;
    public AudioManager audioManager;

    [Header("UI Elements")]
    public CanvasGroup canvasGroup;
    public Text scoreText;
    public Text levelText;

    [Space(10)]
    public CanvasGroup[] elementCGs;
    public Graphic[] coloredGraphics;
 
    void Start()
    {
        gameManager.skinManager.AddSkinChangeListener(this);
        CanvasHelper.Hide(canvasGroup);
    }

    public void Show()
    {
        // The score shown is the number of opponents defeated.
        scoreText.text = gameManager.opponentsDefeated.ToString();
        levelText.text = "关卡 " + gameManager.LevelNo;

        CanvasHelper.DoShow(canvasGroup, 0.5f, 0f);
        CanvasHelper.DoPop(elementCGs, true, 0.5f, 0.1f, 0f);

        // Two button sounds a quarter second apart, the second pitched one step higher.
        Invoke("PlayGameOverAudio", 0.25f);
        Invoke("PlayGameOverAudioHigher", 0.5f);
    }

    void PlayGameOverAudio()
    {
        AudioManager.Instance.PlayButton(-4);
    }

    void PlayGameOverAudioHigher()
    {
        AudioManager.Instance.PlayButton(-3);
    }

    public void Hide()
    {
        CanvasHelper.DoHide(canvasGroup, 0.25f, 0f);
    }

    public void PressRestartButton()
    {
        // Fades out before restarting the game.
        Hide();
        gameManager.RestartGame();

        audioManager.PlayButton(1);
    }

    #region ISkinChangeListener methods
    public void UpdateSkin(Skin skin)
    {
        // Every listed graphic takes the skin's single color.
        for (int i = 0; i < coloredGraphics.Length ; i++)
        {
            coloredGraphics[i].color = skin.color;
        }
    }
    #endregion
}
