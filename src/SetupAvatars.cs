/*
 * Drives an avatar preview. Start prepares the animation clips of every entry in Data.avatars,
 * gives each child after the first the AVATAR1MFR avatar in red, and shows "Red" in the first
 * TextMeshPro label it finds. ChangeColors and ChangeAvatars step a shared index with wraparound
 * and apply it to every active CharacterAnimation under this object, and Animate plays a random
 * animation of the given type on each of them.
 */
using UnityEngine;
using TMPro;

public class SetupAvatars : MonoBehaviour
{
    /// <summary>
    /// Starts at 1 and wraps within 1 to Length minus 1, so entry 0 of Data.avatars is never chosen
    /// here.
    /// </summary>
    int avatarIndex = 1;
    Config.AvatarColor colorIndex = 0;
    TextMeshProUGUI color;

    void Start()
    {
        for (int i = 0; i < Data.avatars.Length; i++)
        {
            Data.avatars[i].InitAnimationClips();
        }

        // Starts at child 1, skipping the first child; each remaining child must contain a
        // CharacterAnimation.
        for (int i = 1; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            CharacterAnimation anim;
            anim = child.GetComponentInChildren<CharacterAnimation>();
            anim.SetAvatar(Data.avatars.AVATAR1MFR, Config.AvatarColor.Red, 1);
        }

        color = GetComponentInChildren<TextMeshProUGUI>();
        color.text = "Red";
    }

    CharacterAnimation[] GetAvatars()
    {
        // Passing false leaves out inactive objects.
        return GetComponentsInChildren<CharacterAnimation>(false); // returns parent and all children
    }

    // Update is called once per frame
    void Update()
    {
    }

    void ChangeColors(bool forward)
    {
        if (forward)
        {
            colorIndex++;
            // Red and Purple bound the cycle, so stepping past either end wraps around to the
            // other.
            if (colorIndex > Config.AvatarColor.Purple)
            {
                colorIndex = Config.AvatarColor.Red;
            }
        }
        else
        {
            colorIndex--;
            if (colorIndex < Config.AvatarColor.Red)
            {
                colorIndex = Config.AvatarColor.Purple;
            }
        }

        CharacterAnimation[] anims = GetAvatars();
        for (int i = 0; i < anims.Length; i++)
        {
            // Keeps each avatar's current model and changes only its color.
            anims[i].SetAvatar(anims[i].avatar, colorIndex, 1);
        }
        // The label shows the enum name, e.g. Purple.
        color.text = colorIndex.ToString();
    }

    void ChangeAvatars(bool forward)
    {
        if (forward)
        {
            avatarIndex++;
            // With a Length of 4, stepping forward from 3 returns to 1 and stepping back from 1
            // goes to 3.
            if (avatarIndex >= Data.avatars.Length)
            {
                avatarIndex = 1;
            }
        }
        else
        {
            avatarIndex--;
            if (avatarIndex <= 0)
            {
                avatarIndex = Data.avatars.Length - 1;
            }
        }

        CharacterAnimation[] anims = GetAvatars();
        for (int i = 0; i < anims.Length; i++)
        {
            anims[i].SetAvatar(Data.avatars[avatarIndex], colorIndex, 1);
        }
    }

    void Animate(DAvatar.AvatarAnimationType anim)
    {
        CharacterAnimation[] anims = GetAvatars();
        for (int i = 0; i < anims.Length; i++)
        {
            anims[i].PlayRandomAnimation(anim);
        }
    }

}
