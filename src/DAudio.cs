/*
 * Describes a sound or music entry whose files, volumes and delays are newline-separated lists
 * matched by position. Play takes the next file, loads it from Resources under "Audio/" or from
 * Assets, scales its volume for cast or mobile and hands it to Sfx; PlayMusic and StopMusic do the
 * same on the music channel. The lists are parsed on first use and cached.
 */
using UnityEngine;

public class DAudio {

	public string id;
	public string files;
	public bool isResources;
	public string volumes;
	public string delays;
	public float volMobile;
	public float volCast;
	public float timeBetweenPlays;

	/// <summary>
	/// An empty array marks a list as not yet parsed; once filled it is not read again, so later
	/// changes to the source strings have no effect.
	/// </summary>
	string[] parsedFiles = new string[]{};
	float[] parsedVolumes = new float[]{};
	float[] parsedDelays = new float[]{};
	SfxInstance sfxInstance;
	float lastPlayedTime;
	int lastChosenFileIndex;

	bool isChromecast { get { return UIManagerCast.instance != null && UIManagerCast.isConnected && UIManagerCast.isEnabled; } }



	public string[] GetParsedFiles() {
		if(parsedFiles.Length == 0) parsedFiles = files.Split(new [] {"\n"[0]});
		return parsedFiles;
	}

	public SfxInstance Play() {
		// Throttles by real time, so a call within timeBetweenPlays seconds of the last play
		// returns null.
		if(Time.realtimeSinceStartup - lastPlayedTime < timeBetweenPlays) return null;
		lastPlayedTime = Time.realtimeSinceStartup;

		float volume, delay;
		
		var clip = GetRandomAudioItem(out volume, out delay);
		// A volume of 0, from the list or from the platform factor, skips playback.
		if(clip != null && volume > 0) {
			sfxInstance = Sfx.Play(clip, volume, delay);
			return sfxInstance;
		} else return null;
	}

	/// <summary>
	/// Shared by every instance, so PlayMusic skips a track that is already current. StopMusic
	/// clears it.
	/// </summary>
	static string lastMusicId = string.Empty;

	public void PlayMusic() {
		if(id == lastMusicId) return;
		lastMusicId = id;
		
		float volume, delay;
		var clip = GetRandomAudioItem(out volume, out delay);
		// Clearing the id lets a later call retry when the clip is missing or silent.
		if(clip != null && volume > 0) Sfx.PlayMusic(clip, true, volume);
		else lastMusicId = string.Empty;
	}

	public void StopMusic() {
		if(id == lastMusicId) lastMusicId = string.Empty;
		foreach(var s in parsedFiles){
			var clip = isResources ? Resources.Load<AudioClip>("Audio/" + s) : Assets.Get<AudioClip>(s);
			Sfx.StopMusic(clip);
		}
	}

	public static void OnChromecastChange(){
	}

	public void Stop(){
		if(sfxInstance != null) sfxInstance.Stop();
	}

	AudioClip GetRandomAudioItem(out float volume, out float delay){
		ParseElements();
		// Files are taken in rotation rather than at random: with three files successive calls use
		// 0, 1, 2, 0.
		var r = lastChosenFileIndex++;
		r %= parsedFiles.Length;
		// A file with no matching volume or delay entry yields no clip and zero volume.
		if(		r < parsedFiles.Length
			&&	r < parsedDelays.Length
			&&	r < parsedVolumes.Length) {
			
			AudioClip clip = null;
			
			if(isResources) clip = Resources.Load<AudioClip>("Audio/" + parsedFiles[r]);
			else clip = Assets.Get<AudioClip>(parsedFiles[r]);
			
			// Example: a list volume of 0.5 and volMobile of 0.8 give 0.4 when no cast session is
			// active.
			volume = parsedVolumes[r] * (isChromecast ? volCast : volMobile);
			delay = parsedDelays[r];
			return clip;
			
		} else {
			volume = 0;
			delay = 0;
			return null;
		}
	}
	
	void ParseElements () {
		parsedFiles = GetParsedFiles();
		
		if(parsedVolumes.Length == 0){
			var a = volumes.Split(new [] {"\n"[0]});
			parsedVolumes = new float[a.Length];
			for(int i = 0; i < a.Length; i++) parsedVolumes[i] = float.Parse(a[i].Trim());
		}
		
		if(parsedDelays.Length == 0){
			var a = delays.Split(new [] {"\n"[0]});
			parsedDelays = new float[a.Length];
			for(int i = 0; i < a.Length; i++) parsedDelays[i] = float.Parse(a[i].Trim());
		}
	}
}
