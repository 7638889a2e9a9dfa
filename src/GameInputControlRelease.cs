/*
 * Turns touch flags into one release callback: setting isTouch true stamps the press time, and a
 * later false can fire the callback once.
 */
using System;
using UnityEngine;

public class GameInputControlRelease
{
    float _isTouchTime;
    float _timeCheckConfirm;
    bool _isTouch;
    Action _onReleaseCallback;

    public GameInputControlRelease(Action onReleaseCallback, float timeCheckConfirm)
    {
        _onReleaseCallback = onReleaseCallback;
        _timeCheckConfirm = timeCheckConfirm;
    }

    public bool isTouch
    {
        set
        {
            if (value)
            {
                _isTouchTime = Time.time;
                _isTouch = true;
            }
            else if (!value && _isTouch && !UIManager.game.camera.isTweening && Time.time - _isTouchTime > _timeCheckConfirm)
            {
                _onReleaseCallback();
                _isTouch = false;
            }
        }
    }

    public void Reset()
    {
        _isTouchTime = 0;
        _isTouch = false;
    }
}
