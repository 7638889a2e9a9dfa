/*
 * Base for popup panels: subclasses override the empty Init, OnOpen and OnClose hooks, and
 * rectTransform casts the assigned gameObject's transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupContent
{
	// Options
	public enum eContent {none, noCastDevices, castDevices, castConnected, friendMessage};

	// Set In Inspector
	public GameObject gameObject;

	public virtual void Init() 
	{
	}

	public virtual void OnOpen() 
	{
	}

	public virtual void OnClose() 
	{
	}

	public RectTransform rectTransform
	{
		get {
			return gameObject.transform as RectTransform;
		}
	}
}
