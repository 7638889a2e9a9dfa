/*
 * Animated counter that cross-fades between two text objects: the outgoing one slides away and
 * fades out while the incoming one slides in to the resting offset and fades in, after which their
 * roles swap. SetValue only queues values; Update takes them one at a time whenever no animation
 * is running, or jumps straight to the newest one when fastTicker is set. SetNumber picks the
 * slide direction, treating a jump between min and max as a wrap. SetText animates arbitrary
 * strings instead, and ForceValue or ForceIndex bypass the animation. Init must run before values
 * are shown.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Ticker : MonoBehaviour
{
    public enum TickerType
    {
        Numbers,
        Text
    }
    public TickerType tickerType;

    [Header("Cycling Text Objects")]
    public TMPro.TextMeshProUGUI txtA;
    public TMPro.TextMeshProUGUI txtB;

    [Header("Max Count (Not Required)")]
    public TMPro.TextMeshProUGUI txtMax;

    [Space(10)]
    public int min;
    public int max;

    /// <summary>
    /// Last value accepted by SetNumber; -1 means the placeholder dash is shown.
    /// </summary>
    public int currentIndex;

    public bool initialised { get; private set; }

    public bool fastTicker;

    protected int target;
    /// <summary>
    /// Swapped with newCount after each animation, so either may point at txtA or txtB.
    /// </summary>
    protected TMPro.TextMeshProUGUI currentCount;
    protected TMPro.TextMeshProUGUI newCount;
    protected bool isAnimating;

    /// <summary>
    /// Values are stored as strings and parsed back in Update.
    /// </summary>
    protected Queue<string> valueQueue;
    private Tweener oldTween;
    private Tweener newTween;

    [Header("Positioning")]
    public float verticalOffset = .5f;

    public string currentDisplayedText = string.Empty;

    private void Awake()
    {
        if (txtA == null || txtB == null)
        {
            Debug.LogError("Ticker at " + gameObject.name + " does not have required objects assigned. Disabling...");
            // Leaves the queue null, which the null check in Update relies on.
            enabled = false;
            return;
        }

        valueQueue = new Queue<string>();
        currentCount = txtA;
        newCount = txtB;
    }

    public void Init(int _min = 0, int _max = 0)
    {
        // Min is set first because SetMax reads it to decide between a number and the dash.
        SetMin(_min);
        SetMax(_max);

        // Both -1 marks an empty counter shown as a dash.
        if (min == -1 && max == -1)
        {
            currentIndex = -1;
            currentCount.text = "-";
        }
        else
        {
            currentIndex = min;
            currentCount.text = min.ToString();
        }

        initialised = true;
    }

    /// <summary>
    /// Max is updated immediately, but the value is only queued and shown on a later frame.
    /// </summary>
    public void SetValueAndMax(int index, int _max)
    {
        SetMax(_max);
        SetValue(index);
    }

    public void SetMax(int _max)
    {
        max = _max;

        // The max label is optional; without it only the count is shown.
        if (txtMax)
        {
            if (min == -1 && max == -1)
            {
                txtMax.text = "/-";
            }
            else
            {
                txtMax.text = "/" + max.ToString();
            }
        }
    }

    public void SetMin(int _min)
    {
        min = _min;
    }

    private void Update()
    {
        // A queued value waits until the current animation finishes, so values play in order.
        if (valueQueue != null && valueQueue.Count > 0 && !isAnimating)
        {
            if (!fastTicker)
            {
                SetNumber(int.Parse(valueQueue.Dequeue()));
            }
            else
            {
                //A faster ticker will just skip to the last value enqueued
                string holder = valueQueue.Dequeue();
                while (valueQueue.Count > 0)
                {
                    holder = valueQueue.Dequeue();
                }
                SetNumber(int.Parse(holder));
            }
        }
    }

    public void ForceValue(int newIndex)
    {
        // Drops queued values so Update will not animate them after the forced one.
        while (valueQueue.Count > 0)
        {
            valueQueue.Dequeue();
        }

        if (isAnimating)
        {
            isAnimating = false;
        }
        // Kills fades on the text objects and slides on their transforms.
        txtA.DOKill();
        txtA.rectTransform.DOKill();
        txtB.DOKill();
        txtB.rectTransform.DOKill();

        // Restores the starting pairing so txtA is always the visible label after a forced value.
        currentCount = txtA;
        newCount = txtB;
        newCount.color = new Color(newCount.color.r, newCount.color.g, newCount.color.b, 0);
        // Puts the visible text back at the resting offset; any tween still running is killed
        // above.
        currentCount.rectTransform.anchoredPosition = new Vector2(newCount.rectTransform.anchoredPosition.x, verticalOffset);

        currentCount.text = newIndex.ToString();
        currentCount.color = new Color(currentCount.color.r, currentCount.color.g, currentCount.color.b, 1);
        currentIndex = newIndex;
    }

    public void SetValue(int index)
    {
        valueQueue.Enqueue(index.ToString());
    }

    private void SetNumber(int index)
    {
        // Only logs; the value is still applied.
        if (!initialised)
        {
            Debug.LogError("Ticker at " + gameObject.name + " has not been initialised. Objects may not display correctly. Make sure to call Init() on this ticker.");
        }

        if (index == currentIndex) { return; }
        // Values above max are dropped, and currentIndex keeps its old value.
        if (index > max) { return; }

        bool cycleDown = false;
        // Wrap from min to max, e.g. with min 0 and max 5, going from 0 to 5 slides the same way
        // as a decrease.
        if (currentIndex == min && index >= max)
        {
            cycleDown = true;
        }
        else if (index < currentIndex)
        {
            // Wrap from max to min, e.g. going from 5 to 0, slides like an increase; any other
            // decrease slides the other way.
            if (currentIndex == max && index <= min)
            {
                cycleDown = false;
            }
            else
            {
                cycleDown = true;
            }
        }

        if (!isAnimating)
        {
            // A zero or negative value on a counter with no positive max shows a dash.
            if (index <= 0 && max <= 0)
            {
                newCount.text = "-";
            }
            else
            {
                newCount.text = index.ToString();
            }
            Animate(cycleDown);
        }
        currentIndex = index;
    }

    /// <summary>
    /// Sets the visible label and hides the other one without killing tweens or moving either
    /// label.
    /// </summary>
    public void ForceIndex(int newIndex)
    {
        currentCount.text = newIndex.ToString();
        currentCount.color = new Color(currentCount.color.r, currentCount.color.g, currentCount.color.b, 1);
        newCount.color = new Color(currentCount.color.r, currentCount.color.g, currentCount.color.b, 0);
        valueQueue.Clear();
        currentIndex = newIndex;
    }

    public void SetText(string text, bool cycleDown = true)
    {
        // Repeated text is ignored so the same string does not animate twice.
        if (currentDisplayedText == text)
            return;
        currentDisplayedText = text;

        newCount.text = text;
        // During an animation only the incoming label's text changes; no second animation starts.
        if (!isAnimating)
        {
            Animate(cycleDown);
        }
    }

    public void SetFontOutline(float thickness, Color color)
    {
        txtA.SetFontOutline(thickness, color);
        txtB.SetFontOutline(thickness, color);
    }

    private void Animate(bool cycleDown = true)
    {
        isAnimating = true;

        // Durations come from the shared outgoing and incoming curves.
        float oldCurrentTime = Data.ani.mapIndexOldCycle.duration;
        float newCurrentTime = Data.ani.mapIndexNewCycle.duration;

        // With more values waiting, both phases run at 75% length, e.g. 0.4 seconds becomes 0.3,
        // to catch up.
        if (valueQueue.Count > 0)
        {
            newCurrentTime *= .75f;
            oldCurrentTime *= .75f;
        }

        // Not cycling down: outgoing text moves from 0 to -30 and incoming from 20 to the resting
        // offset, both moving down.
        if (!cycleDown)
        {
            currentCount.GetComponent<Graphic>().color += new Color(0, 0, 0, 1);
            currentCount.rectTransform.anchoredPosition = new Vector2(currentCount.rectTransform.anchoredPosition.x, 0);
            currentCount.DOFade(0, oldCurrentTime).SetCurve(Data.ani.mapIndexOldCycle, "alpha"); oldTween = currentCount.rectTransform.DOAnchorPos(new Vector2(currentCount.rectTransform.anchoredPosition.x, -30), oldCurrentTime).SetCurve(Data.ani.mapIndexOldCycle, "y");

            newCount.GetComponent<Graphic>().color += new Color(0, 0, 0, 0);
            newCount.rectTransform.anchoredPosition = new Vector2(newCount.rectTransform.anchoredPosition.x, 20);
            newCount.DOFade(1, newCurrentTime).SetCurve(Data.ani.mapIndexNewCycle, "alpha"); newTween = newCount.rectTransform.DOAnchorPos(new Vector2(newCount.rectTransform.anchoredPosition.x, verticalOffset), newCurrentTime).SetCurve(Data.ani.mapIndexNewCycle, "y").OnComplete(OnAnimComplete);
        }
        else
        {
            // Cycling down: outgoing text moves from 0 to 30 and incoming from -20 to the resting
            // offset, both moving up.
            currentCount.GetComponent<Graphic>().color += new Color(0, 0, 0, 1);
            currentCount.rectTransform.anchoredPosition = new Vector2(currentCount.rectTransform.anchoredPosition.x, 0);
            currentCount.DOFade(0, oldCurrentTime).SetCurve(Data.ani.mapIndexOldCycle, "alpha"); oldTween = currentCount.rectTransform.DOAnchorPos(new Vector2(currentCount.rectTransform.anchoredPosition.x, 30), oldCurrentTime).SetCurve(Data.ani.mapIndexOldCycle, "y");

            newCount.GetComponent<Graphic>().color += new Color(0, 0, 0, 0);
            newCount.rectTransform.anchoredPosition = new Vector2(newCount.rectTransform.anchoredPosition.x, -20);
            // Only the incoming slide has a completion callback, which ends the animation and
            // swaps the labels.
            newCount.DOFade(1, newCurrentTime).SetCurve(Data.ani.mapIndexNewCycle, "alpha"); newTween = newCount.rectTransform.DOAnchorPos(new Vector2(newCount.rectTransform.anchoredPosition.x, verticalOffset), newCurrentTime).SetCurve(Data.ani.mapIndexNewCycle, "y").OnComplete(OnAnimComplete);
        }
    }

    private void OnAnimComplete()
    {
        if (oldTween != null)
        {
            // Completing both slide tweens snaps them to their end positions before the swap.
            oldTween.Kill(true);
        }
        if (newTween != null)
        {
            newTween.Kill(true);
        }

        if (currentCount == txtA)
        {
            currentCount = txtB;
            newCount = txtA;
        }
        else
        {
            currentCount = txtA;
            newCount = txtB;
        }

        // Clearing this lets Update take the next queued value on the following frame.
        isAnimating = false;
    }
}
