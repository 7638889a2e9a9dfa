/*
 * Reads a Photon player's custom properties by fixed key, returning an empty string or 0 when the
 * key is absent.
 */
using ExitGames.Client.Photon;

public static class PhotonPlayerExtentions
{
    public static string GetDeviceId(this PhotonPlayer photonPlayer)
    {
        if (photonPlayer.customProperties.ContainsKey("deviceId"))
        {
            return (string)photonPlayer.customProperties["deviceId"];
        }
        return string.Empty;
    }

    public static string GetName(this PhotonPlayer photonPlayer)
    {
        if (photonPlayer.customProperties.ContainsKey("name"))
        {
            return (string)photonPlayer.customProperties["name"];
        }
        return string.Empty;
    }

    public static int GetAvatarIdx(this PhotonPlayer photonPlayer)
    {
        if (photonPlayer.customProperties.ContainsKey("avatarIdx"))
        {
            // The stored value must be a boxed int; any other type makes the cast throw instead of
            // falling back to 0, and the same holds for the string casts above.
            return (int)photonPlayer.customProperties["avatarIdx"];
        }
        return 0;
    }

    public static string GetAvatarUrl(this PhotonPlayer photonPlayer)
    {
        if (photonPlayer.customProperties.ContainsKey("avatarUrl"))
        {
            return (string)photonPlayer.customProperties["avatarUrl"];
        }
        return string.Empty;
    }
}
