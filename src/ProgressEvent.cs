/*
 * Watches a shared game progress counter and, when it meets a configured value, runs one
 * configured action: moving a transform, switching a collider, toggling an object, starting an
 * animation or invoking a UnityEvent. It listens for GameProgress change notifications while
 * enabled, and also checks the current value in Start so an object loaded after progress has
 * advanced still reacts. CheckAndFire applies the exact or at-least test, skips while a save is
 * loading, and with onceOnly stops after the first firing.
 */
using UnityEngine;
using UnityEngine.Events;

public class ProgressEvent : MonoBehaviour
{
    [SerializeField] private TriggerType triggerType;
    [Header("発動条件")]
    [SerializeField] private int triggerProgress = 1;
    [Header("イベント種類")]
    [SerializeField] private EventType eventType;
    [Header("MoveObject設定")]
    [SerializeField] private Transform targetTransform;
    [SerializeField] private Transform moveToTransform;
    [SerializeField] private bool instantMove = true;
    [SerializeField] private float moveDuration = 1f;
    [Header("EnableCollider設定")]
    [SerializeField] private Collider targetCollider;
    [SerializeField] private bool enableCollider = true;
    [SerializeField] private bool disableOnOther = true;
    [Header("ToggleObject設定")]
    [SerializeField] private GameObject targetObject;
    [SerializeField] private bool setActive = true;
    [Header("PlayAnimation設定")]
    [SerializeField] private Animator targetAnimator;
    [SerializeField] private string animationTrigger = "";
    [SerializeField] private string animationStateName = "";
    [Header("Custom設定")]
    [SerializeField] private UnityEvent onTriggered;
    [Header("一度きり")]
    [SerializeField] private bool onceOnly = true;

    /// <summary>
    /// Set on every successful firing, but only blocks later firings when onceOnly is true.
    /// </summary>
    private bool fired = false;

    public enum TriggerType
    {
        OnExact,
        OnOrAbove
    }

    public enum EventType
    {
        MoveObject,
        EnableCollider,
        ToggleObject,
        PlayAnimation,
        Custom
    }

    private void OnEnable()
    {
        // If GameProgress.Instance is null at enable time, subscribing is skipped and is not
        // retried later.
        if (GameProgress.Instance != null)
        {
            GameProgress.Instance.OnProgressChanged += OnProgressChanged;
        }
    }

    private void OnDisable()
    {
        if (GameProgress.Instance != null)
        {
            GameProgress.Instance.OnProgressChanged -= OnProgressChanged;
        }
    }

    private void Start()
    {
        if (GameProgress.Instance != null)
        {
            // Catches up on progress reached before this object existed, since only later changes
            // arrive through the event.
            CheckAndFire(GameProgress.Instance.Current);
        }
    }

    private void OnProgressChanged(int progress)
    {
        // EnableColliderの場合はdisableOnOtherで無効化
        if (eventType == EventType.EnableCollider && disableOnOther && targetCollider != null && enableCollider)
        {
            // With disableOnOther, the collider tracks the condition on every change, ignoring
            // fired; with OnExact and triggerProgress 3, progress 3 enables it and 4 disables it
            // again.
            bool condMet = triggerType == TriggerType.OnExact 
                ? progress == triggerProgress 
                : progress >= triggerProgress;
            targetCollider.enabled = condMet;
        }
        CheckAndFire(progress);
    }

    private void CheckAndFire(int progress)
    {
        if (onceOnly && fired) return;
        // A change during loading does not set fired, so the action can still run on a later
        // change or in Start.
        if (SaveLoadManager.IsLoading) return;

        // With OnOrAbove and triggerProgress 2, progress 5 passes; with OnExact only 2 passes.
        bool conditionMet = triggerType == TriggerType.OnExact 
            ? progress == triggerProgress 
            : progress >= triggerProgress;

        if (!conditionMet) return;

        // Marked before Fire so an action that changes progress cannot make this component fire
        // again.
        fired = true;
        Fire();
    }

    private void Fire()
    {
        switch (eventType)
        {
            case EventType.MoveObject:
                if (targetTransform != null && moveToTransform != null)
                {
                    if (instantMove)
                    {
                        targetTransform.position = moveToTransform.position;
                    }
                    else
                    {
                        StartCoroutine(MoveObject());
                    }
                }
                break;

            case EventType.EnableCollider:
                if (targetCollider != null)
                {
                    targetCollider.enabled = enableCollider;
                }
                break;

            case EventType.ToggleObject:
                if (targetObject != null)
                {
                    targetObject.SetActive(setActive);
                }
                break;

            case EventType.PlayAnimation:
                if (targetAnimator != null)
                {
                    // A trigger name takes precedence over a state name; when both are empty
                    // nothing plays.
                    if (!string.IsNullOrEmpty(animationTrigger))
                    {
                        targetAnimator.SetTrigger(animationTrigger);
                    }
                    else if (!string.IsNullOrEmpty(animationStateName))
                    {
                        targetAnimator.Play(animationStateName);
                    }
                }
                break;

            case EventType.Custom:
                onTriggered?.Invoke();
                break;
        }
    }

    private System.Collections.IEnumerator MoveObject()
    {
        float elapsed = 0f;
        // Both ends are captured once, so later movement of moveToTransform is not followed.
        Vector3 startPos = targetTransform.position;
        Vector3 endPos = moveToTransform.position;

        while (elapsed < moveDuration)
        {
            elapsed += Time.deltaTime;
            // With moveDuration 1 and elapsed 0.5, t is 0.5; SmoothStep clamps an overshoot above
            // 1 to the end point.
            float t = Mathf.SmoothStep(0f, 1f, elapsed / moveDuration);
            targetTransform.position = Vector3.Lerp(startPos, endPos, t);
            yield return null;
        }

        // Places the object exactly at the end after the last frame, and is the only move when
        // moveDuration is 0 or less.
        targetTransform.position = endPos;
    }
}
