/*
 * On Android and iOS the button toggles the continent overlay on a tap and shows it only while
 * held, with 0.15 s separating a tap from a hold. On tvOS a Button click toggles it instead.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GameFooterContinentButton : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler
{
	private const float TIME_HOLD_THRESHOLD = 0.15f;

	private float _timeDown;

	private bool _isDown;

	private void Start()
	{
		_timeDown = 0f;
		_isDown = false;
		if (Platform.isTvOS)
		{
			Button component = GetComponent<Button>();
			component.onClick.AddListener(new UnityAction(OnTvOSClick));
		}
	}

	private void Update()
	{
		if ((Platform.isAndroid || Platform.isIOS) && _isDown)
		{
			float num = Time.time - _timeDown;
			// Holding past the threshold turns continents on, and Update repeats this each frame.
			if (num > TIME_HOLD_THRESHOLD)
			{
				PackManager.map.isShowContinents = true;
			}
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (Platform.isAndroid || Platform.isIOS)
		{
			_timeDown = Time.time;
			_isDown = true;
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (Platform.isAndroid || Platform.isIOS)
		{
			_isDown = false;
			float num = Time.time - _timeDown;
			// Releasing after 0.1 s toggles and plays a sound; releasing after 0.4 s turns
			// continents off, which ends the hold.
			if (num <= TIME_HOLD_THRESHOLD)
			{
				PackManager.map.isShowContinents = !PackManager.map.isShowContinents;
				Data.audio.sfx_GameTapContinents.Play();
			}
			else
			{
				PackManager.map.isShowContinents = false;
			}
		}
	}

	private void OnTvOSClick()
	{
		PackManager.map.isShowContinents = !PackManager.map.isShowContinents;
	}
}
