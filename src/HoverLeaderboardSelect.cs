/*
 * Invisible cursor over a leaderboard list: up and down moves jump five rows at a time and place
 * this object at that row's y. Other directions use normal navigation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HoverLeaderboardSelect : InvisibleHoverSelectable
{
    public HoverSelectable hover;

    ScrollRect scroller;
    RectTransform scrollRect;
    Vector3 pos;
    int currentIndex;

    protected override void Awake()
    {
        base.Awake();
        this.enabled = false;

        // Needs a ScrollRect on this object or a parent; pos keeps the starting x and z, so later
        // moves change only y.
        scroller = GetComponentInParent<ScrollRect>();
        scrollRect = scroller.GetComponent<RectTransform>();
        pos = transform.localPosition;
    }

    public void Reset()
    {
        pos.y = (UIManager.current as LeaderboardScreen).GetLeaderboardItemYPos(4);
        transform.localPosition = pos;
        currentIndex = 0;
    }

    public override void OnMove(AxisEventData eventData)
    {
        if (eventData.moveDir == MoveDirection.Down)
        {
            MoveSelection(1);
        }
        else if (eventData.moveDir == MoveDirection.Up)
        {
            MoveSelection(-1);
        }
        else
        {
            base.OnMove(eventData);
        }
    }

    void MoveSelection(int direction)
    {
        int count = (UIManager.current as LeaderboardScreen).GetLeaderboardsCount();

        if (count == 0)
            return;

        // Keeps the index in 4..count-4, so the cursor stays four rows from either end. With fewer
        // than eight rows both bounds are held inside the existing rows.
        int low = Mathf.Min(4, count - 1);
        // Example with 20 rows: from index 14 a down move gives 19, which is clamped to 16. With
        // five rows both bounds are 4, so the index stays 4.
        currentIndex = Mathf.Clamp(currentIndex + direction * 5, low, Mathf.Max(low, count - 4));
        pos.y = (UIManager.current as LeaderboardScreen).GetLeaderboardItemYPos(currentIndex);
        transform.localPosition = pos;
    }
}
