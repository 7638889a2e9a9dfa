/*
 * Holds one shared instance of each of 24 sheet objects in static fields, prepares them all once
 * when the class is first used, and offers a single reload that refreshes every sheet and then
 * notifies the caller. Reload starts all sheet reloads at once and counts their completion
 * callbacks in one local counter. The caller's action runs when that counter reaches 24. Any code
 * that adds or removes a sheet must keep the field list, the static constructor, the Reload calls
 * and the threshold in step.
 */
using UnityEngine;
using DataTypes;

public class Data {
    /// <summary>
    /// Each field is created once and shared by the whole program. Readers see whatever data the
    /// sheet currently holds, including data swapped in by a later Reload.
    /// </summary>
    public static SheetPacks packs = new SheetPacks();
    public static SheetIap iap = new SheetIap();
	public static SheetAutoOffers autoOffers = new SheetAutoOffers();
	public static SheetCopy copy = new SheetCopy();
	public static SheetNotifications notifications = new SheetNotifications();
	public static SheetTutorial tutorial = new SheetTutorial();
	public static SheetHelp help = new SheetHelp();
	public static SheetTooltip tooltip = new SheetTooltip();
	public static SheetNews news = new SheetNews();
	public static SheetNewsCategories newsCategories = new SheetNewsCategories();
	public static SheetMoreGamesLinks moreGamesLinks = new SheetMoreGamesLinks();
	public static SheetAchievements achievements = new SheetAchievements();
	public static SheetAvatars avatars = new SheetAvatars();
	public static SheetAvatarAnimations avatarAnimations = new SheetAvatarAnimations();
	public static SheetAni ani = new SheetAni();
	public static SheetPlayerRating playerRating = new SheetPlayerRating();
    public static SheetServerApi serverApi = new SheetServerApi();
	public static SheetDebugStates debugStates = new SheetDebugStates();
	public static SheetBotNamesM botNamesM = new SheetBotNamesM();
	public static SheetBotNamesF botNamesF = new SheetBotNamesF();
	public static SheetBotNamesSur botNamesSur = new SheetBotNamesSur();
	public static SheetTracking tracking = new SheetTracking();
	public static SheetAudio audio = new SheetAudio();
	public static SheetMusic music = new SheetMusic();

	// initialize all the empty data
	static Data() {
        // The CLR runs this static constructor once, before the first access to any Data member.
        // Callers therefore always see sheets that have had Init called. The calls run in the same
        // order as the field declarations.
        packs.Init();
        iap.Init();
		autoOffers.Init();
		copy.Init();
		notifications.Init();
		tutorial.Init();
		help.Init();
		tooltip.Init();
		news.Init();
		newsCategories.Init();
		moreGamesLinks.Init();
		achievements.Init();
		avatars.Init();
		avatarAnimations.Init();
		ani.Init();
		playerRating.Init();
		serverApi.Init();
		debugStates.Init();
		botNamesM.Init();
		botNamesF.Init();
		botNamesSur.Init();
		tracking.Init();
		audio.Init();
		music.Init();
	}
	/// <summary>
	/// Sheets do not reload one after another. Each Reload is started immediately, and each gets a
	/// callback that reports back. onCallLoaded may be null; in that case the sheets still reload,
	/// but nobody is notified.
	/// </summary>
	public static void Reload(System.Action onCallLoaded) {
		// Every callback closes over this one local, so they all share a single count. Each call
		// to Reload gets a fresh counter. For example, after 23 sheets report, the count is 23 and
		// nothing happens; the 24th report makes it 24 and fires onCallLoaded.
		int countLoaded = 0;
		packs.Reload(delegate {
			countLoaded++;
			// The 24 matches the number of Reload calls in this method. onCallLoaded fires only if
			// every sheet's callback runs. If one sheet never reports, the caller is never
			// notified.
			if(countLoaded == 24) {
				if (onCallLoaded != null)
				onCallLoaded.Invoke();
			}
		});
        iap.Reload(delegate {
            countLoaded++;
            if (countLoaded == 24) {
                if (onCallLoaded != null)
                    onCallLoaded.Invoke();
            }
        });
		autoOffers.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		copy.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		notifications.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		tutorial.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		help.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		tooltip.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		news.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		newsCategories.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		moreGamesLinks.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		achievements.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		avatars.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		avatarAnimations.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		ani.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		playerRating.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		serverApi.Reload(delegate {
			countLoaded++;
			if (countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		debugStates.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		botNamesM.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		botNamesF.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		botNamesSur.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		tracking.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		audio.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
		// The notification comes from whichever callback happens to be the 24th to run. It does
		// not have to come from this last-started sheet.
		music.Reload(delegate {
			countLoaded++;
			if(countLoaded == 24) {
				if (onCallLoaded != null)
					onCallLoaded.Invoke();
			}
		});
	}

}
