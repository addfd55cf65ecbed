#if (UNITY_ANDROID)

using UnityEngine;

namespace Fabric.Answers.Internal
{
  /// <summary>
  /// This class represents a shared instance of the com.crashlytics.android.answers.Answers
  /// class, which is a singleton.
  /// </summary>
  class AnswersSharedInstanceJavaObject
  {
    private AndroidJavaObject javaObject;

    public AnswersSharedInstanceJavaObject()
    {
      AndroidJavaClass unityClass = new AndroidJavaClass("com.crashlytics.android.answers.Answers");
      javaObject = unityClass.CallStatic<AndroidJavaObject>("getInstance");
    }

    public void Log(string methodName, AnswersEventInstanceJavaObject eventInstance)
    {
      javaObject.Call(methodName, eventInstance.javaObject);
    }
  }
}
#endif
