/*
 * The scene's one owner of Time.timeScale. AnimateTimeScale and PlaySlowMotionEffect queue steps
 * that Update plays on unscaled (real) time: a step eases the scale linearly from whatever it is
 * when the step begins to its target, a hold step leaves the scale alone. A slow-motion effect is
 * ease in to the slow scale, hold for its duration, ease out back to normal; a new animation
 * replaces the running one. RestoreTimeScale sets the normal scale at once without stopping an
 * animation (callers stop it first when they mean to). Pause sets the scale to 0 and freezes the
 * animation; Resume brings back the scale it had. Time.fixedDeltaTime is left as it is.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeScaleManager : MonoBehaviour
{
    public const float NormalTimeScale = 1f;

    public static TimeScaleManager Instance;

    struct Step
    {
        public float target;
        public float duration;
        public bool hold;
    }

    readonly Queue<Step> steps = new Queue<Step>();
    bool stepStarted;
    float stepFrom;
    float stepTime;

    bool isPaused;
    float timeScaleBeforePause = NormalTimeScale;

    public bool IsInNormalTimeScale => Mathf.Approximately(isPaused ? timeScaleBeforePause : Time.timeScale, NormalTimeScale);

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        if (isPaused)
        {
            return;
        }

        float deltaTime = Time.unscaledDeltaTime;
        while (steps.Count > 0)
        {
            Step step = steps.Peek();
            if (!stepStarted)
            {
                stepStarted = true;
                stepFrom = Time.timeScale;
                stepTime = 0;
            }

            stepTime += deltaTime;
            float progress = step.duration > 0 ? Mathf.Min(stepTime / step.duration, 1f) : 1f;
            if (!step.hold)
            {
                Time.timeScale = Mathf.Lerp(stepFrom, step.target, progress);
            }
            if (progress < 1)
            {
                return;
            }

            // The time left over after this step goes to the next one
            deltaTime = stepTime - step.duration;
            steps.Dequeue();
            stepStarted = false;
        }
    }

    public void Pause()
    {
        if (isPaused)
        {
            return;
        }
        timeScaleBeforePause = Time.timeScale;
        Time.timeScale = 0;
        isPaused = true;
    }

    public void Resume()
    {
        if (!isPaused)
        {
            return;
        }
        Time.timeScale = timeScaleBeforePause;
        isPaused = false;
    }

    public void PlaySlowMotionEffect(float timeScale, float duration, float easeIn, float easeOut)
    {
        StopTimeAnimation();
        AddStep(timeScale, easeIn, false);
        AddStep(timeScale, duration, true);
        AddStep(NormalTimeScale, easeOut, false);
    }

    public void AnimateTimeScale(float target, float duration)
    {
        StopTimeAnimation();
        AddStep(target, duration, false);
    }

    public void StopTimeAnimation()
    {
        steps.Clear();
        stepStarted = false;
    }

    // Back to normal time at once, also out of a pause
    public void RestoreTimeScale()
    {
        isPaused = false;
        Time.timeScale = NormalTimeScale;
    }

    void AddStep(float target, float duration, bool hold)
    {
        steps.Enqueue(new Step { target = target, duration = duration, hold = hold });
    }
}
