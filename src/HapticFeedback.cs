using UnityEngine;

public static class HapticFeedback
{
    private static bool hapticOn = On;

    public static bool On
    {
        get => PlayerPrefs.GetInt("HapticOff") == 0;
        set 
        {
            PlayerPrefs.SetInt("HapticOff", value ? 0 : 1);
            PlayerPrefs.Save();

            hapticOn = value;
        }
    }
    
    public static void ImpactLight()
    {
        if(hapticOn)
        {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactLight);
        }
    }

    public static void ImpactMedium()
    {
        if (hapticOn)
        {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactMedium);
        }
    }

    public static void ImpactHeavy()
    {
        if (hapticOn)
        {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactHeavy);
        }
    }

    public static void Success()
    {
        if (hapticOn)
        {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.Success);
        }
    }

    public static void Failure()
    {
        if (hapticOn)
        {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.Failure);
        }
    }

    public static void Warning()
    {
        if (hapticOn)
        {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.Warning);
        }
    }

    public static void Selection()
    {
        if (hapticOn)
        {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.SelectionChange);
        }
    }
}
