using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

/// <summary>
/// Plays an avatar: which avatar in which colour, the clip running on it, clips waiting for their
/// delay, whether it is popped up, and how dark or bright it is shown. No art is drawn here, so
/// every clip lasts clipSeconds.
/// </summary>
public class CharacterAnimation : MonoBehaviour
{
	/// <summary>
	/// The clip on the avatar. Idle loops; any other clip ends at timeEnd.
	/// </summary>
	public class AnimationTrack
	{
		public string AnimationName { get; private set; }
		public float timeEnd { get; private set; }
		public bool loop { get; private set; }

		public void Play(string name, bool loop)
		{
			AnimationName = name;
			this.loop = loop;
			timeEnd = Time.time + clipSeconds;
		}

		public void Stop()
		{
			AnimationName = string.Empty;
			loop = false;
		}
	}

	class Pending
	{
		public float time;
		public DAvatar.AvatarAnimationType type;
		public DAvatar newAvatar;
		public Config.AvatarColor color;
		public int maskValue;
	}

	public const float clipSeconds = 1f;
	public const float brightnessDark = 0.45f;
	public const string idleName = "idle";

	public DAvatar avatar { get; private set; }
	public Config.AvatarColor AvatarColor { get; private set; }
	public int maskValue = 1;
	public AnimationTrack ani = new AnimationTrack();
	public bool isPoppedUp { get; private set; }

	public bool preventDarken;
	public bool preventLighten;
	public bool canPlayRandomIdle = true;

	/// <summary>
	/// 1 is normal, brightnessDark darkened.
	/// </summary>
	public float brightness = 1f;
	/// <summary>
	/// 0 is normal; a flash raises it for its duration.
	/// </summary>
	public float exposure;

	AvatarMaskShow[] maskObjects = new AvatarMaskShow[0];
	List<Pending> queue = new List<Pending>();
	Texture2D texture;
	Tween tweenBrightness;
	Tween tweenExposure;
	float timeNextRandomIdle;

	void Update()
	{
		while (queue.Count > 0 && queue[0].time <= Time.time) {
			Pending pending = queue[0];
			queue.RemoveAt(0);
			if (pending.newAvatar != null) {
				SetAvatar(pending.newAvatar, pending.color, pending.maskValue);
				Play(DAvatar.AvatarAnimationType.popup);
			}
			else Play(pending.type);
		}

		if (avatar == null) return;

		// A finished clip falls back to idle, except a pop-down, which leaves the avatar hidden.
		if (!ani.loop && ani.AnimationName != DAvatar.AvatarAnimationType.popdown.ToString() && Time.time >= ani.timeEnd) {
			ani.Play(idleName, true);
			ScheduleRandomIdle();
		}

		if (canPlayRandomIdle && isPoppedUp && ani.loop && queue.Count == 0 && Time.time >= timeNextRandomIdle) {
			Play(DAvatar.AvatarAnimationType.idle);
		}
	}

	void OnDestroy()
	{
		if (tweenBrightness != null) tweenBrightness.Kill();
		if (tweenExposure != null) tweenExposure.Kill();
	}

	public void SetMaskObjects(AvatarMaskShow[] masks)
	{
		maskObjects = masks ?? new AvatarMaskShow[0];
		ShowMasks(avatar != null);
	}

	public void SetAvatar(DAvatar avatar, Config.AvatarColor color, int maskValue = 1)
	{
		AvatarColor = color;
		this.maskValue = maskValue;
		if (avatar != this.avatar) {
			this.avatar = avatar;
			texture = avatar != null ? avatar.GetAvatarTexture() : null;
		}
		if (avatar != null) {
			// The clips of a referencing avatar are those of the avatar it refers to.
			avatar.GetReferenceAvatar().InitAnimationClips();
			ani.Play(idleName, true);
			isPoppedUp = true;
			ScheduleRandomIdle();
		}
		ShowMasks(avatar != null);
	}

	public void ClearAvatar()
	{
		avatar = null;
		queue.Clear();
		ani.Stop();
		isPoppedUp = false;
		ShowMasks(false);
	}

	/// <summary>
	/// Also gives back the avatar's texture.
	/// </summary>
	public void ClearAvatarAndTexture()
	{
		ClearAvatar();
		if (texture != null) Resources.UnloadAsset(texture);
		texture = null;
	}

	/// <summary>
	/// Plays a random clip of the type after delay seconds (a negative delay plays it now). With
	/// clearQueue, clips still waiting are dropped first. Nothing plays without an avatar.
	/// </summary>
	public void PlayRandomAnimation(DAvatar.AvatarAnimationType type, float delay = 0f, bool clearQueue = false)
	{
		if (avatar == null) return;
		if (clearQueue) queue.Clear();

		Pending pending = new Pending();
		pending.time = Time.time + Mathf.Max(0f, delay);
		pending.type = type;
		Enqueue(pending);
	}

	/// <summary>
	/// Pops the current avatar down and the new one up in its place.
	/// </summary>
	public void PopdownToNewAvatar(DAvatar newAvatar, Config.AvatarColor color, int maskValue = 1)
	{
		if (avatar == null || !isPoppedUp) {
			queue.Clear();
			SetAvatar(newAvatar, color, maskValue);
			Play(DAvatar.AvatarAnimationType.popup);
			return;
		}

		PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, 0f, true);
		Pending pending = new Pending();
		pending.time = Time.time + clipSeconds;
		pending.newAvatar = newAvatar;
		pending.color = color;
		pending.maskValue = maskValue;
		Enqueue(pending);
	}

	/// <summary>
	/// Darkens the avatar (or brings it back) along the curve labelled curveID. preventDarken and
	/// preventLighten hold it as it is.
	/// </summary>
	public void DarkenAvatar(bool isDark, DAnimationCurve curve, string curveID = "fade", float additionalDelay = 0f)
	{
		if (isDark && preventDarken) return;
		if (!isDark && preventLighten) return;

		if (tweenBrightness != null) tweenBrightness.Kill();
		tweenBrightness = DOTween.To(() => brightness, x => brightness = x, isDark ? brightnessDark : 1f, curve.duration)
			.SetCurve(curve, curveID, additionalDelay);
	}

	/// <summary>
	/// A flash: the exposure follows the curve from 0 towards amount and is back at 0 when it ends.
	/// </summary>
	public void OverExposeAvatar(float amount, DAnimationCurve curve, string curveID, float additionalDelay)
	{
		if (tweenExposure != null) tweenExposure.Kill();
		exposure = 0f;
		tweenExposure = DOTween.To(() => exposure, x => exposure = x, amount, curve.duration)
			.SetCurve(curve, curveID, additionalDelay)
			.OnComplete(() => exposure = 0f);
	}

	void Play(DAvatar.AvatarAnimationType type)
	{
		if (avatar == null) return;

		DataTypes.AvatarAnimations clip = avatar.GetRandomAnimation(type);
		string clipName = clip != null ? clip.clipName : type.ToString();
		if (type == DAvatar.AvatarAnimationType.popdown) {
			// The pop-down keeps its type name so Update knows the avatar stays hidden after it.
			clipName = type.ToString();
			isPoppedUp = false;
		}
		else isPoppedUp = true;

		ani.Play(clipName, false);
	}

	void Enqueue(Pending pending)
	{
		int index = queue.Count;
		while (index > 0 && queue[index - 1].time > pending.time) index--;
		queue.Insert(index, pending);
	}

	void ScheduleRandomIdle()
	{
		timeNextRandomIdle = Time.time + Random.Range(6f, 12f);
	}

	void ShowMasks(bool isVisible)
	{
		for (int i = 0; i < maskObjects.Length; i++) {
			if (maskObjects[i] != null) maskObjects[i].gameObject.SetActive(isVisible);
		}
	}
}
