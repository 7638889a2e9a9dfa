using System;
using System.Linq;

// THIS IS THE BASIC CLASS THAT ALL PACKS INHERIT FROM.
// Is also an enum for all the packs.
// The most common value is the PACK ENUM.
// Sub-Pack classes SHOULD NOT MANIPULATE THIS VALUE.
public class DPack {
	public ePack pack;

	/// <summary>
	/// None and classic share value 0, so a default pack is classic.
	/// </summary>
	public enum ePack {
		None, //this is also classic
		classic = 0,
		france = 1,
		europe = 2,
		pirate = 3,
		usa = 4,
		winter = 5,
		classicAdvanced = 6,
	}
}

// pldyers rating and if adults or children
public class DPlayerRating {
	public string id;
	public int rank;
	public int childRank;
	public eMedal medal;

	// get copy will be a weird one in raing
	public string GetCopy() {
		// Rank names are matched by the rating's position in Data.playerRating.
		var i = 0;
		foreach (var r in Data.playerRating) {
			if (r.id == this.id) {
				return Data.copy.ui_game_rankNamesPlayers.ToArray()[i];
			}
			i++;
		}
		return string.Empty;
	}

	// this is the code to get the LARGE medal - only used sometimes
	// by preference it uses the lobby medal
	public UnityEngine.Sprite GetMedal(bool largeIcon = false) {
		if (largeIcon) {
			return Assets.Get<UnityEngine.Sprite>("medal_" + Enum.GetName(typeof(eMedal), this.medal));
		} else {
			return Assets.Get<UnityEngine.Sprite>("medal_" + Enum.GetName(typeof(eMedal), this.medal) + "_lobby");
		}
	}

	// gets DPlayerRank Based on a player's rank points
	// working downwards means we get the largest rank they have
	public static DPlayerRating GetRatingFromRank(long rank, bool isAdult) {
		// Ratings must be sorted by ascending threshold for the downward scan to find the highest
		// earned.
		if (isAdult) {
			for (var i = Data.playerRating.Length - 1; i >= 0; i--) {
				if (rank >= Data.playerRating [i].rank) {
					return Data.playerRating [i];
				}
			}
		} else {
			for (var i = Data.playerRating.Length - 1; i >= 0; i--) {
				if (rank >= Data.playerRating [i].childRank) {
					return Data.playerRating [i];
				}
			}
		}
		// Ranks below every threshold fall back to the first rating.
		return Data.playerRating [0];
	}

	public enum eMedal {
		bronze,
		silver,
		gold
	}
}


public struct Dimension {
	public DimensionIndexes dIndexes;
	public string dValue;
	public static Dimension Set(DimensionIndexes _dIndexes, string _dValue) {
		Dimension d;
		d.dIndexes = _dIndexes;
		d.dValue = _dValue;
		return d;
	}
}

public struct Metric {
	public MetricIndexes mIndexes;
	public float mValue;
	public static Metric Set(MetricIndexes _mIndexes, float _mValue) {
		Metric m;
		m.mIndexes = _mIndexes;
		m.mValue = _mValue;
		return m;
	}
}
