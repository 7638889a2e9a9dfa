/*
 * Holds one friend entry and loads its avatar texture on demand. Init stores the fields, clears
 * Avatar and calls GetAvatar with no callback so loading starts at once. GetAvatar only loads
 * while Avatar is null. With a URL it fetches asynchronously; without one it takes a thumbnail
 * from Data.avatars, falling back to the "AvatarMissing" asset. UnloadAvatar destroys the texture,
 * so the next GetAvatar loads it again.
 */
using UnityEngine;
using System;

/// <summary>
/// My Risk Friends Entry
/// </summary>
public class RiskFriend
{
    public long UserID { get; private set; }

    public string Name { get; private set; }

    public int Rank { get; private set; }
    private int riskAvatarIndex;
    private string avatarUrl;
    public bool Online { get; private set; }
    public Texture2D Avatar { get; private set; }

    public bool IsAvatarLoaded
    {
        get { return Avatar != null; }
    }

    public RiskFriend()
    {
    }

    public void Init(long id, string name, long rank, bool online, long riskAvatarIndex, string avatarUrl)
    {
        UserID = id;
        Name = name;
        // The cast is unchecked by default, so a rank beyond int range wraps instead of throwing.
        Rank = (int)rank;
        Online = online;
        this.riskAvatarIndex = (int)riskAvatarIndex;
        this.avatarUrl = avatarUrl;
        Avatar = null;
        GetAvatar(null);
    }

    public void GetAvatar(Action<Texture2D> imageCallback)
    {
        if (Avatar == null)
        {
            if (!string.IsNullOrEmpty(avatarUrl))
            {
                // Avatar stays null, and IsAvatarLoaded false, until this callback runs.
                Assets.GetAvatarTexture(avatarUrl, delegate (Texture2D tex)
                {
                    Avatar = tex;
                    if (imageCallback != null)
                    {
                        imageCallback(Avatar);
                    }
                });
            }
            else
            {
                // Backwards compatibility for RiskFriends/Challenge Servers that dont support Rich Profiles
                if (this.riskAvatarIndex >= 0 && this.riskAvatarIndex < Data.avatars.Length)
                {
                    Avatar = Data.avatars[this.riskAvatarIndex].GetThumbnail();
                }
                else
                {
                    UnloadAvatar();
                }
                // This is reached for an index outside Data.avatars, such as -1, or for a
                // thumbnail that came back null.
                if(Avatar == null)
                {
                    Avatar = Assets.Get<Texture2D>("AvatarMissing");
                }

                if (imageCallback != null)
                {
                    imageCallback(Avatar);
                }
            }
        }
        else if (imageCallback != null)
        {
            imageCallback(Avatar); // Avatar assets aren't released if called before this point so already loaded
        }
    }

    public void UnloadAvatar()
    {
        if (Avatar != null)
        {
            GameObject.DestroyImmediate(Avatar);
            // Clearing the reference makes IsAvatarLoaded false and lets GetAvatar reload.
            Avatar = null;
        }
    }
}
