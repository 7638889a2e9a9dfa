/*
 * Describes an avatar's Spine animation, tint colours and textures, loaded from Resources under a
 * folder named by id. An avatar with reference set acts as an alias: each getter forwards to the
 * avatar that reference names in Data.avatars, found once by GetReferenceAvatar.
 * InitAnimationClips must run before GetRandomAnimation on an avatar with no reference, because it
 * fills the lookup that method reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class DAvatar : DMapPack {

	public enum AvatarAnimationType {
		idle,
		victory,
		lose,
		popup,
		popdown,
		talk
	}
	
	
	
	public string id;
	public string reference;
	public string spine;
	public float[] colors;
	public string thumbnail;

	public DataTypes.AvatarAnimations baseIdleAnimation { get; private set; }

	Dictionary<AvatarAnimationType, List<DataTypes.AvatarAnimations>> animations;	


	
	public void InitAnimationClips() {
		// Builds the lookup once; later calls keep the first result.
		if(animations != null) return;
		if(!string.IsNullOrEmpty(reference)) return; // avatar not initialised
		animations = new Dictionary<AvatarAnimationType, List<DataTypes.AvatarAnimations>>();

		AvatarAnimationType animType;
		for(int j = 0; j < Data.avatarAnimations.Length; j++){
			if(Data.avatarAnimations[j].avatar == id){
				// A clip named exactly "idle" becomes the base idle and is kept out of the lists.
				if(Data.avatarAnimations[j].clipName == "idle") baseIdleAnimation = Data.avatarAnimations[j];
				else {
					// The cleaned name must match an enum member exactly, otherwise the clip is
					// logged as an error and skipped.
					string s = ToolsString.GetOnlyAlphabetical(Data.avatarAnimations[j].clipName);
					if(System.Enum.IsDefined(typeof(AvatarAnimationType), s)){
						animType = (AvatarAnimationType) System.Enum.Parse(typeof(AvatarAnimationType), s);
						if(!animations.ContainsKey(animType)) animations.Add(animType, new List<DataTypes.AvatarAnimations>());
						animations[animType].Add(Data.avatarAnimations[j]);
					} else Debug.LogError("Cannot convert string \"" + Data.avatarAnimations[j].clipName + "\" to AvatarAnimationType enum.");
				}
			}
		}
	}

	public DataTypes.AvatarAnimations GetRandomAnimation (AvatarAnimationType type) {
		if(!string.IsNullOrEmpty(reference)) return GetReferenceAvatar().GetRandomAnimation(type);
		// Picks uniformly; the int overload of Random.Range excludes its upper bound, so every
		// index in the list can come up.
		if(animations.ContainsKey(type)) return animations[type][Random.Range(0, animations[type].Count)];
		else return null;
	}

	public SkeletonDataAsset GetAnimationData () {
		if(!string.IsNullOrEmpty(reference)) return GetReferenceAvatar().GetAnimationData();
		return Resources.Load<SkeletonDataAsset>("Avatars/" + id + "/" + spine);
	}
	
	public void SetAvatarColor (Config.AvatarColor color, Material m) { SetAvatarColor((int)color, m); }
	public void SetAvatarColor (int colorIndex, Material m) {
		if(!string.IsNullOrEmpty(reference)) GetReferenceAvatar().SetAvatarColor(colorIndex, m); else
		if(colors.Length == 18){
			m.SetFloat("_Hue", colors[colorIndex*3]);
			m.SetFloat("_Sat", colors[colorIndex*3+1]);
			m.SetFloat("_Val", colors[colorIndex*3+2]);
		}
	}
	
	public Texture2D GetAvatarTexture () {
		if(!string.IsNullOrEmpty(reference)) return GetReferenceAvatar().GetAvatarTexture();
		// Example: id "knight" loads "Avatars/knight/knight"; the mask and alpha getters add
		// "_Mask" and "_alpha_mask" to the same path.
		return Resources.Load<Texture2D>("Avatars/" + id + "/" + id);
	}

	public Texture2D GetMaskTexture () {
		if(!string.IsNullOrEmpty(reference)) return GetReferenceAvatar().GetMaskTexture();
		return Resources.Load<Texture2D>("Avatars/" + id + "/" + id + "_Mask");
	}
	
	public Texture2D GetAlphaTexture () {
		if(!string.IsNullOrEmpty(reference)) return GetReferenceAvatar().GetAlphaTexture();
		return Resources.Load<Texture2D>("Avatars/" + id + "/" + id + "_alpha_mask");
	}
	
	public Texture2D GetThumbnail () {
		if(!string.IsNullOrEmpty(reference)) return GetReferenceAvatar().GetThumbnail();
		return Resources.Load<Texture2D>("Avatars/Thumbnails/" + thumbnail);
	}

	DAvatar avatarData;
	public DAvatar GetReferenceAvatar () {
		// Resolves once and caches the result; an avatar with no reference caches itself.
		if(avatarData == null) avatarData = string.IsNullOrEmpty(reference) ? this : Data.avatars[reference];
		return avatarData;
	}
}
