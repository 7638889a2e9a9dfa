/*
 * A quick tap toggles PackManager.map.isShowContinents and plays a sound, while holding past 0.15
 * s shows continents until release hides them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BtnUiContinents : MonoBehaviour, IPointerDownHandler,IPointerUpHandler {

	private const float	timeHoldThreshold	= 0.15f;
	private float		timeDown;
	private bool		isDown			= false;	

	public void OnPointerDown(PointerEventData eventData){
		timeDown	= Time.time;
		isDown		= true;
	}
	
	void Update(){
		if(isDown){
			float timeCountDown	= Time.time - timeDown;
			// While held, this sets the flag again every frame once the threshold passes.
			if(timeCountDown > timeHoldThreshold){
				PackManager.map.isShowContinents = true;
			}
		}
	}

	public void OnPointerUp(PointerEventData eventData){
		isDown = false;
		float timeCountDown	= Time.time - timeDown;
		// Example: down at 2.00 s and up at 2.10 s gives 0.10, a tap, so the flag toggles.
		if(timeCountDown <= timeHoldThreshold){
			PackManager.map.isShowContinents = !PackManager.map.isShowContinents;
			Data.audio.sfx_GameTapContinents.Play();
		}else{
			PackManager.map.isShowContinents = false;
		}
	}
}
