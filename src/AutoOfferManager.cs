using System;
using UnityEngine;

/// <summary>
/// Timed purchase offers tied to the number of games played, stored on the user as a tier and a
/// start time.
/// </summary>
public class AutoOfferManager
{
	public const int OFFER_DURATION_SECONDS = 300;

	private static bool _initialized = false;
	private static DataTypes.SheetAutoOffers _offers;

	public static void Initialize()
	{
		if (!_initialized)
		{
			_initialized = true;
			_offers = Data.autoOffers;
		}
	}

	/// <summary>
	/// Gets the current auto offer.
	/// </summary>
	/// <returns>The current offer, or <c>null</c> if no offer found.</returns>
	public static DAutoOffer GetCurrentOffer()
	{
		DAutoOffer offer = null;

		int gamesPlayed = GetGamesPlayed();
		// A cached offer applies only to non-premium adults with a recorded tier, and only while
		// its countdown is strictly between zero and the full duration.
		if (!RiskUser.IsPremium
		    && RiskUser.IsAdult
		    && RiskUser.lastOfferCount != -1)
		{
			DAutoOffer cachedOffer = GetOfferByTier(RiskUser.lastOfferCount);
			if (cachedOffer != null
			    && GetTimeRemainingInSeconds(RiskUser.lastOfferTimeStarted, cachedOffer.duration) < cachedOffer.duration
                && GetTimeRemainingInSeconds(RiskUser.lastOfferTimeStarted, cachedOffer.duration) > 0)
			{
				offer = cachedOffer;
			}
		}

		return offer;
	}

	/// <summary>
	/// Try to start an offer, if it's is possible.
	/// If an offer is started, it is cached into the users current sessions.
	/// </summary>
	/// <returns>The offer started, or <c>null</c> if no offer started.</returns>
	public static DAutoOffer CanStartOffer()
	{
		DAutoOffer offer = null;

		int gamesPlayed = GetGamesPlayed();
		if (!RiskUser.IsPremium
		    && RiskUser.IsAdult
		    && GetCurrentOffer() == null)
		{
			offer = GetHighestOfferValid(gamesPlayed);
			if (offer != null)
			{
				bool started = false;

				DAutoOffer previousOffer = RiskUser.lastOfferCount == -1 ? null : GetOfferByTier(RiskUser.lastOfferCount);
				if (previousOffer != null)
				{
					int offerTier = offer.GetTier(gamesPlayed);
					int previousOfferTier = previousOffer.GetTier(RiskUser.lastOfferCount);

					Debug.Log("Offer Tier: " + offerTier + " | Previous Offer Tier: " + previousOfferTier);

					// A new offer starts only when the tier has moved, so the same tier never
					// repeats.
					if (offerTier != previousOfferTier)
					{
						started = true;
					}
				}
				else
				{
					started = true;
				}

				if (started)
				{
					StartOffer(offer, gamesPlayed);
				}
				else
				{
					offer = null;
				}
			}
		}

		return offer;
	}

	/// <summary>
	/// Get the remaining auto offer time as string format. Uses cached values.
	/// </summary>
	/// <returns>The formatted time remaining, or string.Empty if no offer found.</returns>
	public static string GetCurrentOfferFormattedTimeRemaining()
	{
		string formattedTime;

        DAutoOffer offer = GetOfferByTier(RiskUser.lastOfferCount);
		if (offer != null)
		{
			formattedTime = GetFormattedTimeRemaining(RiskUser.lastOfferTimeStarted, offer.duration);
        }
		else
		{
			formattedTime = string.Empty;
		}

		return formattedTime;
	}

	/// <summary>
	/// Gets the remaining time for the current offer in seconds. Uses cached values.
	/// </summary>
	/// <returns>The remaining time in seconds, or -1 if no offer found.</returns>
	public static int GetCurrentOfferTimeRemainingInSeconds()
	{
		int timeRemaining;

		DAutoOffer offer = GetOfferByTier(RiskUser.lastOfferCount);
		if (offer != null)
		{
			timeRemaining = GetTimeRemainingInSeconds(RiskUser.lastOfferTimeStarted, offer.duration);
        }
		else
		{
			timeRemaining = -1;
		}

		return timeRemaining;
	}

    /// <summary>
    /// Gets the highest offer that the user has reached.
    /// </summary>
    /// <param name="gamesPlayed">Number of games the user has played</param>
    /// <returns>The offer, or <c>null</c> if no offer found (therefore user has not played the amount of games).</returns>
	private static DAutoOffer GetHighestOfferValid(int gamesPlayed)
	{
		// Later entries win, so the offer list must be ordered from lowest to highest threshold.
		DAutoOffer offer = null;

        for (int i = 0, count = _offers.Length; i < count; i++)
		{
			DAutoOffer data = _offers[i];
			if (data.IsValid(gamesPlayed))
			{
				offer = data;
				continue;
			}
		}

		return offer;
	}

    /// <summary>
    /// Gets the offer by the exact tier.
    /// </summary>
    /// <param name="gamesPlayed">Number of games the user has played</param>
    /// <returns>The offer, or null if no offer found.</returns>
    private static DAutoOffer GetOfferByTier(int gamesPlayed)
    {
        DAutoOffer offer = null;

        for (int i = 0, count = _offers.Length; i < count; i++)
        {
            DAutoOffer data = _offers[i];
            if (data.IsExact(gamesPlayed))
            {
                offer = data;
                break;
            }
        }

        return offer;
    }

	private static void StartOffer(DAutoOffer offer, int gamesCount)
	{
		// Start time comes from the unbiased clock so changing the device clock does not extend or
		// skip an offer.
		long ticks = GetCurrentTime().Ticks;

		RiskUser.lastOfferCount = offer.GetTier(gamesCount);
		RiskUser.lastOfferTimeStarted = ticks;
	}

	private static int GetGamesPlayed()
	{
		return (int)RiskUser.gamesPlayed;
	}

	/// <summary>
	/// Gets the time remaining in seconds.
	/// </summary>
	/// <param name="ticks">Ticks to compare from, must be in UTC!</param>
	/// <param name="duration">The time in seconds this session has to last</param>
	/// <returns>The time remaining in seconds, or 0 for users with premium purchase.</returns>
	private static int GetTimeRemainingInSeconds(long ticks, int duration)
	{
		// Example: duration 300 and 61 seconds passed gives 239; the result goes negative once the
		// offer has expired.
		return RiskUser.IsPremium ? 0 : duration - ConvertTicksToSeconds(ticks);
	}

	private static int ConvertTicksToSeconds(long ticks)
	{
        // Integer division drops partial seconds, so 1.9 seconds elapsed counts as 1.
        return (int)((GetCurrentTime().Ticks - ticks) / TimeSpan.TicksPerSecond);
	}

	private static DateTime GetCurrentTime()
	{
		return UnbiasedTime.Instance.Now();
	}

	/// <summary>
	/// Gets the remaining time as string format , eg. "00:04:59".
	/// </summary>
	/// <param name="ticks">Ticks to calculate from, must be in UTC</param>
	/// <param name="duration">The duration in seconds that the session has to last</param>
	/// <returns>The formatted remaining time.</returns>
	private static string GetFormattedTimeRemaining(long ticks, int duration)
	{
		TimeSpan timespan = TimeSpan.FromSeconds(GetTimeRemainingInSeconds(ticks, duration));

		// Negative remaining time gives negative parts, clamped here to show "00:00:00".
		int hours = Mathf.Max(0, timespan.Hours);
		int minutes = Mathf.Max(0, timespan.Minutes);
		int seconds = Mathf.Max(0, timespan.Seconds);

		string formatted = (hours < 10 ? "0" + hours : hours.ToString()) + ":" +
		                   (minutes < 10 ? "0" + minutes : minutes.ToString()) + ":" +
		                   (seconds < 10 ? "0" + seconds : seconds.ToString());
		return formatted;
	}
}
