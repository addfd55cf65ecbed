using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogUI : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public Text messageText;
    public GameObject doneButton;
    public GameObject twoButtons;
    public Text acceptButtonText;

    public CanvasGroup[] doneButtonModeCanvasGroups;
    public CanvasGroup[] twoButtonModeCanvasGroups;

    private Action acceptAction;

    void Start()
    {
        CanvasHelper.Hide(canvasGroup);
    }

    public void ShowMessage(string message)
    {
        messageText.text = message;
        twoButtons.SetActive(false);
        doneButton.SetActive(true);

        CanvasHelper.DoShow(canvasGroup, 0.5f);
        CanvasHelper.DoPop(doneButtonModeCanvasGroups);
    }

    public void ShowMessage(string message, Action acceptAction, string acceptText = null)
    {
        if(acceptText == null)
        {
            acceptText = "OK";
        }

        this.acceptAction = acceptAction;
        messageText.text = message;
        acceptButtonText.text = acceptText;
        twoButtons.SetActive(true);
        doneButton.SetActive(false);

        CanvasHelper.DoShow(canvasGroup, 0.5f);
        CanvasHelper.DoPop(twoButtonModeCanvasGroups);
    }

    public void Hide()
    {
        CanvasHelper.DoHide(canvasGroup, 0.25f);
    }

    public void PressDoneButton()
    {
        Hide();
    }

    public void PressAcceptButton()
    {
        acceptAction();
        Hide();
    }

    public void PressRefuseButton()
    {
        Hide();
    }
}
