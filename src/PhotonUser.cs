/*
 * Models one networked player's profile. SetPhotonData publishes the local user's settings as
 * custom properties on the Photon player, SetLocalPhotonData copies the same settings straight
 * into an instance, and GetPhotonData rebuilds an instance from another player's properties. The
 * name goes through a setter that strips accents and non-ASCII text on every assignment.
 */
using System;
using ExitGames.Client.Photon;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;

public class PhotonUser
{
    public long userId;
    public string deviceId = string.Empty;
    public string serverSession = string.Empty;
    private string _name = string.Empty;
    public int avatarIdx;
    public int rank;
    public bool isAdult;
    public string avatarUrl = string.Empty;
    public bool respondedOkStart = false;
    private static Regex unsafeCharacters = new Regex(@"[^a-zA-Z0-9 -]");

    public string name
    {
        get
        {
            return this._name;
        }
        set
        {
            // Accents are removed first, so "Zoë" becomes "Zoe"; any run of remaining non-ASCII
            // characters then becomes a single "?", so a name of two CJK characters becomes "?".
            this._name = Regex.Replace(RemoveDiacritics(value), @"[^\u0000-\u007F]+", "?").Trim();
        }
    }

    private static string RemoveDiacritics(string text)
    {
        // FormD splits an accented letter into its base letter plus a combining mark; the marks
        // are dropped and FormC recombines what is left.
        var normalizedString = text.Normalize(NormalizationForm.FormD);
        var stringBuilder = new StringBuilder();

        foreach (var c in normalizedString)
        {
            var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
            if (unicodeCategory != UnicodeCategory.NonSpacingMark)
            {
                stringBuilder.Append(c);
            }
        }

        return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
    }

    public string multiplayerId
    {
        get
        {
            // Joins the device id and the sanitized name with an underscore, e.g. "abc" and "Ann"
            // give "abc_Ann".
            return this.deviceId + "_" + this.name;
        }
    }

    public static void SetPhotonData()
    {
        ExitGames.Client.Photon.Hashtable propsToSet = new ExitGames.Client.Photon.Hashtable() { 
            { "userId", RiskUser.UserID }, 
            { "deviceId", Settings.deviceID }, 
            { "serverSession", Settings.session},
            { "name", Settings.name },
            { "rank", RiskUser.Rank},
            { "isAdult", RiskUser.IsAdult },
            { "avatarIdx", RiskUser.RiskAvatarID },
            { "avatarUrl",  RiskUser.avatarUrl }
        };

        NetworkManager.player.SetCustomProperties(propsToSet, null, false);
    }

    public void SetLocalPhotonData()
    {
        this.userId = RiskUser.UserID;
        this.deviceId = Settings.deviceID;
        this.serverSession = Settings.session;
        this.name = Settings.name;
        this.rank = Settings.rank;
        this.isAdult = RiskUser.IsAdult;
        this.avatarIdx = RiskUser.RiskAvatarID;
        this.avatarUrl = RiskUser.avatarUrl;
    }

    public void GetPhotonData(PhotonPlayer photonPlayer)
    {
        this.userId = GetCustomProperty<long>(photonPlayer, "userId");
        this.deviceId = GetCustomProperty<string>(photonPlayer, "deviceId");
        this.serverSession = GetCustomProperty<string>(photonPlayer, "serverSession");
        // The name gets an empty default because the setter normalizes the value; missing string
        // keys elsewhere come back as null, userId and the ints as 0, and isAdult as true.
        this.name = GetCustomProperty<string>(photonPlayer, "name", string.Empty);
        this.rank = GetCustomProperty<int>(photonPlayer, "rank");
        this.isAdult = GetCustomProperty<bool>(photonPlayer, "isAdult", true);
        this.avatarIdx = GetCustomProperty<int>(photonPlayer, "avatarIdx");
        this.avatarUrl = GetCustomProperty<string>(photonPlayer, "avatarUrl");
    }

    private T GetCustomProperty<T>(PhotonPlayer photonPlayer, string key, T defaultValue = default(T))
    {
        if (photonPlayer.customProperties.ContainsKey(key))
        {
            // The unboxing cast needs the exact stored type, so a userId stored as int rather than
            // long throws InvalidCastException.
            return (T)photonPlayer.customProperties[key];
        }
        else
        {
            return defaultValue;
        }
    }
}
