using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadingUI : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public Image animatedCircle;

    void Start()
    {
        CanvasHelper.Hide(canvasGroup);
    }

    public void Show()
    {
        CanvasHelper.DoShow(canvasGroup, 0.5f);
        animatedCircle.DOKill();
        animatedCircle.transform.DOKill();

        animatedCircle.fillAmount = 0.9f;
        animatedCircle.transform.rotation = Quaternion.identity;
        animatedCircle.DOFillAmount(0.1f, 1f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetUpdate(true);
        animatedCircle.transform.DORotate(new Vector3(0, 0, 360), 4f, RotateMode.WorldAxisAdd).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental).SetUpdate(true);
    }

    public void Hide()
    {
        CanvasHelper.DoHide(canvasGroup, 0.25f);

        animatedCircle.DOKill();
        animatedCircle.transform.DOKill();
    }
}
