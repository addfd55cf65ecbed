/*
 * Shows one skin in the skins list and lets the player select or buy it. Assigning the Skin
 * property rebuilds the whole cell (sprites, sizes, colors and name) and then calls
 * UpdateCellState. That method shows one of four views: selected, select button, buy button with
 * price, or unlock instruction. The owner must set skinsUI before SelectSkin or BuySkin run,
 * because both report back to it so the previously selected cell can refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinCell : MonoBehaviour
{
    private Skin skin;
    /// <summary>
    /// Not serialized; SkinsUI assigns it right after creating the cell.
    /// </summary>
    [System.NonSerialized] public SkinsUI skinsUI;

    public Image bodyImage;
    public Image faceImage;
    public Image faceAccentImage;
    public Text skinNameText;
    public Text priceText;
    public Image separator;
    public Image checkMarkImage;
    public Text selectedText;
    public Image selectButtonImage;
    public Text instructionText;
    public Text unlockLabel;

    [Space(10)]
    public GameObject selectButton;
    public GameObject selectedView;
    public GameObject buyButton;
    public GameObject checkmarkView;
    public GameObject instructionView;

    private void Start() {
        skinNameText.color = ColorHelper.ForegroundColor;
        instructionText.color = ColorHelper.ForegroundColor;
    }

    public Skin Skin
    {
        get
        {
            return skin;
        }

        set
        {
            skin = value;
            UpdateSkinContent();
        }
    }

    private void UpdateSkinContent()
    {
        // Make body image fit sprite
        Sprite bodySprite = skin.bodySprite;
        // Images are sized as squares matching the sprite's pixel width, so a 128-wide sprite
        // gives a 128 by 128 rect.
        bodyImage.rectTransform.sizeDelta = Vector2.one * bodySprite.rect.width;
        bodyImage.sprite = bodySprite;
        bodyImage.color = skin.color;

        // A missing face sprite disables the image rather than clearing its sprite. The accent
        // image below follows the same rule.
        if (skin.faceSprite != null)
        {
            Sprite faceSprite = skin.faceSprite;
            faceImage.rectTransform.sizeDelta = Vector2.one * faceSprite.rect.width;
            faceImage.sprite = faceSprite;
        }
        else
        {
            faceImage.enabled = false;
        }

        if (skin.faceAccentSprite != null)
        {
            Sprite faceAccentSprite = skin.faceAccentSprite;
            faceAccentImage.rectTransform.sizeDelta = Vector2.one * faceAccentSprite.rect.width;
            faceAccentImage.sprite = faceAccentSprite;
        }
        else
        {
            faceAccentImage.enabled = false;
        }

        // Set face image color
        if (skin.accentBehind)
        {
            // With accentBehind, the face and accent sprites trade images, and the foreground and
            // background colors are assigned the opposite way from the else branch.
            Sprite faceSprite = faceImage.sprite;
            faceImage.sprite = faceAccentImage.sprite;
            faceAccentImage.sprite = faceSprite;

            faceImage.color = ColorHelper.ForegroundColor;
            faceAccentImage.color = ColorHelper.BackgroundColor;
        }
        else
        {
            faceImage.color = ColorHelper.BackgroundColor;
            faceAccentImage.color = ColorHelper.ForegroundColor;
        }

        skinNameText.text = skin.SkinName;
        separator.color = skin.color;
        unlockLabel.color = skin.color;
        selectedText.color = skin.color;

        UpdateCellState();
    }

    public void SelectSkin()
    {
        // The skin manager is updated before the cell refresh, which reads skin.IsSelected to
        // choose the view.
        SkinManager.Instance.UpdateSkin(skin);
        UpdateCellState();

        skinsUI.SkinCellSelected(this);

        AudioManager.Instance.PlayButton(4);
    }

    public void BuySkin()
    {
        // If the skin can't be bought, the button sound plays with -4 and the method returns with
        // nothing changed.
        if (!skin.CanBeBought)
        {
            AudioManager.Instance.PlayButton(-4);
            return;
        }

        // A purchase also selects the skin, then refreshes the coin labels on the skins screen,
        // main UI and level-complete UI.
        skin.Buy();
        SkinManager.Instance.UpdateSkin(skin);
        UpdateCellState();

        skinsUI.SkinCellSelected(this);
        skinsUI.UpdateCoinsText();

        GameManager gameManager = GameManager.Instance;

        gameManager.mainUI.UpdateCoinsText();
        gameManager.levelCompleteUI.UpdateCoinsText();

        AudioManager.Instance.PlayButton(4);
        AudioManager.Instance.PlayLevelComplete();
    }

    public void UpdateCellState()
    {
        checkmarkView.SetActive(skin.IsOwned);
        checkMarkImage.color = skin.color;

        // The branches are checked in order: selected wins over owned, owned wins over coin price,
        // and any other unlock method falls through to the instruction view.
        if (skin.IsSelected)
        {
            selectedView.SetActive(true);
            selectButton.SetActive(false);
            buyButton.SetActive(false);
            instructionView.SetActive(false);
        }
        else if (skin.IsOwned)
        {
            selectedView.SetActive(false);
            selectButton.SetActive(true);
            buyButton.SetActive(false);
            instructionView.SetActive(false);
            selectButtonImage.color = skin.color;
        }
        else if (skin.unlockMethod == SkinUnlockMethod.Coin)
        {
            selectedView.SetActive(false);
            selectButton.SetActive(false);
            buyButton.SetActive(true);
            instructionView.SetActive(false);
            priceText.text = skin.price.ToString();
        }
        else
        {
            selectedView.SetActive(false);
            selectButton.SetActive(false);
            buyButton.SetActive(false);
            instructionView.SetActive(true);
            instructionText.text = skin.achievement.Instruction;
        }
    }
}
