// Stand-in for the iOS haptic feedback plug-in (no device here): logs each feedback it is asked for.
using UnityEngine;

public class iOSHapticFeedback : MonoBehaviour
{
    public enum iOSFeedbackType { SelectionChange, ImpactLight, ImpactMedium, ImpactHeavy, Success, Warning, Failure, None }

    static iOSHapticFeedback instance;
    // The plug-in's object, made on first use (no scene needs to hold it).
    public static iOSHapticFeedback Instance => instance ? instance : (instance = new GameObject("iOSHapticFeedback").AddComponent<iOSHapticFeedback>());

    public void Trigger(iOSFeedbackType feedbackType) => Engine.Print("[Haptic] " + feedbackType);
}
