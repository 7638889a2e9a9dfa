using UnityEngine;
using System.Collections.Generic;
using System;
using Object = System.Object;
using MiniJSON;
using System.Threading;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// A 'session' is a set of related calls from the client to the server
/// that culminates in the server being able to identify the user
/// 
/// This class is responsible for ensuring correct operation of this process
/// 
/// It also provides access to the results of a call at the end of the process
/// </summary>
public class ServerSession
{

    /******************************************************************************************************************
    *                                                                                                                 *
    *  PUBLIC INTERFACE                                                                                               *
    *                                                                                                                 *
    ******************************************************************************************************************/

    public const int CALL_STATUS_NONE = 0; // There has not been, and is not currently any call active
    public const int CALL_STATUS_SENDING = 1; // There is a call currently active (it could be either going to the server or waiting for a response)
    public const int CALL_STATUS_OK = 5; // The last call has completed successfully
    public const int CALL_STATUS_ERROR = 10; // The last call has failed

    /// <summary>
    /// Creates a new session and tries to identify the device
    /// </summary>
    public ServerSession()
    {
        serverUrl = "http://api.boardgame.example/call/";	// This is deliberately no longer HTTPS, since Android does not support it, the data is encrypted anyway
        timeout = 10;
        appVersion = 1;
        clearCallStatus();
        cachedCalls = new List<CachedCall>();
        LoadAllCachedCalls();
    }

    // This is all a little ugly - but it polls to check that the call (with this callID) is still the most recent,
    // even if it doesn't get a response to the call (which is assumed to have timed out) it will stop waiting before
    // the failure screen appears, and stop that call ever being returned
    // Naturally it is possible to go back to sending/receiving a correct call BEFORE the call has timed out

    private string sessionID
    {
        get { return Settings.session; }
        set { Settings.session = value; }
    }

    private string deviceID { get { return Settings.deviceID; } }

    /// <summary>
    /// Can I start a new call to the server?
    /// </summary>
    public bool canStartCall() { return callId.Length == 0; }

    /// <summary>
    /// Start Call to server
    /// </summary>
    public System.Collections.IEnumerator startCall()
    {
        if (canStartCall())
        {
            clearCallStatus();
            string thisCallID = RandomString(8);
            this.callId = thisCallID;

            yield return new WaitForSeconds(timeout);

            if (callStatus == CALL_STATUS_SENDING && callId.Equals(thisCallID))
            {
                Debug.Log("ABORTING! " + callId);
                callStatus = CALL_STATUS_ERROR;
                lastErrorID = RiskErrorCode.CALL_ERROR_ID_TIMEOUT;
                lastErrorMessage = "Timeout";
                clearRequest();
            }
        }
        else
        {
            yield return null;
        }
    }


    /// <summary>
    /// call server
    /// </summary>
    public System.Collections.IEnumerator call(DServerApi callItem, Dictionary<String, Object> callData)
    {
        // The call ID is only changed via startCall/abortCall/timeout
        if (callId.Length > 0 && callStatus == CALL_STATUS_NONE)
        {
            callStatus = CALL_STATUS_SENDING;

            lastCall = callItem;
            lastCallData = DeepClone(callData); // makes a copy
            makeTheCall(callItem, callData);

            // Wait Unity Style
            while (request != null && request.isDone == false)
            {
                yield return null;
            }

            // Do Syncronous Callback
            processTheCall();
        }
        else
        {
            yield return null;
        }
    }

    private static Dictionary<String, Object> DeepClone(Dictionary<String, Object> obj)
    {
        if (obj == null) return null;

        var copy = new Dictionary<String, Object>(obj.Count);
        foreach (var pair in obj)
        {
            copy.Add(pair.Key, CloneValue(pair.Value));
        }
        return copy;
    }

    private static Object CloneValue(Object value)
    {
        var dictionary = value as Dictionary<String, Object>;
        if (dictionary != null) return DeepClone(dictionary);

        var list = value as List<Object>;
        if (list != null) return list.Select(CloneValue).ToList();

        var array = value as Object[];
        if (array != null) return array.Select(CloneValue).ToArray();

        return value;
    }

    /// <summary>
    /// Abort call
    /// </summary>
    public void abortCall()
    {
        if ((request != null) && (callId.Length > 0) && (callStatus == CALL_STATUS_SENDING))
        {
            Debug.Log("Abort Call Requested");
            callStatus = CALL_STATUS_ERROR;
            lastErrorID = RiskErrorCode.CALL_ERROR_ID_ABORTED;
            lastErrorMessage = "Aborted";
            clearRequest();
        }
    }

    /// <summary>
    /// How long do we wait for a call to succeed?
    /// </summary>
    /// <param name="newTimeout">Timeout in seconds before WWW.Dispose() will be called</param>
    /// <returns>Previous timeout</returns>
    public int setTimeout(int newTimeout)
    {
        int previousTimeout = timeout;
        if (newTimeout > 0)
        {
            timeout = newTimeout;
        }
        return previousTimeout;
    }

    /// <summary>
    /// Have we sent our first call to the server, and if so, did it work?
    /// </summary>
    public int getCallStatus() { return callStatus; }

    /// <summary>
    /// Returns the session id used in
    /// </summary>
    public String getSessionID() { return sessionID; }

    /// <summary>
    /// Returns the id of the last function send to the server (not the call id)
    /// </summary>
    public string getLastCallID() { return lastCall.id; }

    /// <summary>
    /// Returns the url the calls are sent to
    /// </summary>
    public string getServerUrl() { return serverUrl; }

    /// <summary>
    /// Returns the error id of the last call.
    /// </summary>
    public RiskErrorCode getLastErrorID() { return lastErrorID; }

    /// <summary>
    /// Error message of last error ( since getCallStatus returns CALL_STATUS_ERROR )
    /// </summary>
    public String getLastErrorMessage() { return lastErrorMessage; }

    /// <summary>
    /// Returns the data from the last sucessful response from the server
    /// </summary>
    public Dictionary<String, Object> getLastPayload() { return lastPayload; }

    /// <summary>
    /// Sets the cache buster
    /// </summary>
    public void setCacheBuster(Boolean isCacheBust) { cacheBust = isCacheBust; }

    /******************************************************************************************************************
    *                                                                                                                 *
    *  PRIVATE FUNCTIONS                                                                                              *
    *                                                                                                                 *
    ******************************************************************************************************************/

    private bool cacheBust = false; // whether to add a No Cache param to url
    public string getLastCallTracker() { return lastCallTracker; }
    private bool sendUnencrypted = false; // Should we encrypt the data?
    private int timeout;
    private string callId = string.Empty; // Unique Identifier for a call, will be different for each call to the server
    private bool reInitialising = false; // Whether we are currently putting the session back in order
    private bool pushingCache = false; // Whether we are currently pushing the call cache
    private int appVersion; // app version number
    private DServerApi lastCall;
    private Dictionary<String, Object> lastCallData = null;
    private int callStatus;
    private RiskErrorCode lastErrorID;
    private String lastErrorMessage;
    private Dictionary<String, Object> lastPayload;
    private string lastCallTracker;
    private string lastRawResponse;

    private string serverUrl = string.Empty;
    private List<CachedCall> cachedCalls;

    private UnityEngine.WWW request;

    private DServerApi pendingCall = null;
    private Dictionary<String, Object> pendingCallData = null;

    /// <summary>
    /// Send data. no feedback yet
    /// </summary>
    private void makeTheCall(DServerApi call, Dictionary<String, Object> callData)
    {
        if (!pushingCache)
        {
            if (cachedCallsCount > 0)
            {
                pendingCall = call;
                pendingCallData = callData;

                PushTheCache();
                return;
            }
        }
        else
        {
            pushingCache = false;
        }

        string url = serverUrl + call.id;

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Risk-Version", appVersion.ToString());
        headers.Add("X-Risk-Session", sessionID);

        string data = EncodeData(callData, !sendUnencrypted);

        // note: the utf8 bom will cause a syntax error for the server
        System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        byte[] bytes = encoding.GetBytes(data);

        request = new UnityEngine.WWW(url, bytes, headers);
    }

    private string EncodeData(Dictionary<String, Object> callData, bool encrypt)
    {
        // Kinda unclear but the deviceid we need is the local one and not the device id send into the server
        if (callData == null)
        {
            callData = new Dictionary<String, Object>();
        }
        callData.Add("c", deviceID);

        string data = MiniJSON.Json.Serialize(callData);

        if (encrypt)
        {
            data = Des56Bit.Encrypt(data, sessionID);
        }
        return data;
    }

    private Dictionary<String, Object> DecodeData(string callData, bool encrypted)
    {
        if (encrypted)
        {
            callData = Des56Bit.Decrypt(callData, sessionID);
        }
        return MiniJSON.Json.Deserialize(callData) as Dictionary<String, Object>;
    }

    /// <summary>
    /// Read back call, syncronously process
    /// </summary>
    private void processTheCall()
    {
        if (request != null)
        {
            if (string.IsNullOrEmpty(request.error))
            {
                lastRawResponse = request.text;
                try
                {
                    Dictionary<String, Object> o = Json.Deserialize(request.text) as Dictionary<String, Object>;
                    if (o.ContainsKey("error"))
                    {
                        int errorCode = System.Convert.ToInt16(o["error"]);

                        // If it is an invalid session id call.
                        if (errorCode == 32)
                        {
                            Debug.Log("Requesting Init");
                            // get a new session id
                            reInitialising = true; // avoid infinite cache
                            recall(Data.serverApi.sessionInit, Server.initVars);
                        }
                        else
                        {
                            // Error 20 = RequestInvalid (e.g. unrecognised get paramater), clientRequestInvalid: possibly because of HTTPS forcing, browser will only send http request from adobe
                            if (errorCode == 20)
                            {
                                BaseScreen current = UIManager.current;
                                if (current.state != BaseScreen.eState.age &&
                                    current.state != BaseScreen.eState.language &&
                                    current.state != BaseScreen.eState.game &&
                                    current.state != BaseScreen.eState.gameEnd)
                                {
                                    UIManager.Goto(BaseScreen.eState.age, false, true);
                                }
                            }
                            // ENG-10186 (1.17.54) - Login interrupted with application update failure message
                            else if(errorCode == 51 || errorCode == 57) // CLIENTREQUEST_BAD_VERSION && OP_TIMEOUT want this to trump any other game screens
                            {
                                BaseScreen current = UIManager.current;
                                // "Play again" after the end of a team game gives "Update Required" because it's calling for a newer version, so the game end screen is left alone
                                if (current.state != BaseScreen.eState.game &&
                                    current.state != BaseScreen.eState.gameEnd)
                                {
                                    UIManager.Goto(BaseScreen.eState.updateRequired, false, true);
                                }
                            }
                            else if (errorCode == 13)
                            {
                                Settings.isMaintenanceMode = true;

                                if(o.ContainsKey("extra") && !string.IsNullOrEmpty(o["extra"] as string))
                                {
                                    long extra = System.Convert.ToInt64(o["extra"]);
                                    Settings.maintenanceDuration = extra;
                                }
                                else
                                {
                                    Settings.maintenanceDuration = -1;
                                }

                                // Cache maintenance failed calls
                                if (!pushingCache && !reInitialising)
                                {
                                    pushingCache = reInitialising = false;  // Force not normal server call

                                    CacheFailedCall(this.lastCall, this.lastCallData);
                                }
                            }


                            // Save the error so we can investigate it
                            callStatus = CALL_STATUS_ERROR;
                            lastErrorID = (RiskErrorCode)(long)o["error"];
                            lastErrorMessage = (o["message"] as string) + " ,JSON: " + request.text;
                            clearRequest();
                        }
                    }
                    else
                    {
                        Settings.isMaintenanceMode = false;
                        if (o.ContainsKey("s"))
                        {
                            Dictionary<String, Object> sessionData = o["s"] as Dictionary<String, Object>;

                            if (sessionData.ContainsKey("s"))   // This sends back the new session id
                            {
                                sessionID = sessionData["s"] as string;
                            }
                        }

                        if (pushingCache)
                        {
                            Debug.Log("Pushed Cache. Requesting Init");
                            pushingCache = false;

                            RemoveAllCachedCalls();

                            if (pendingCall != null)
                            {
                                recall(pendingCall, pendingCallData);

                                pendingCall = null;
                                pendingCallData = null;
                            }
                            else
                            {
                                reInitialising = true; // avoid infinite cache
                                recall(Data.serverApi.sessionInit, Server.initVars);
                            }
                        }
                        else if (reInitialising)
                        {
                            Debug.Log("Resending initial request");
                            reInitialising = false;
                            recall(lastCall, lastCallData);
                        }
                        else
                        {
                            callStatus = CALL_STATUS_OK;

                            // Save the response so someone can use it
                            if (o.ContainsKey("p"))
                            {
                                if (sendUnencrypted)
                                {
                                    lastPayload = o["p"] as Dictionary<String, Object>;
                                }
                                else
                                {
                                    // Decode the send of payload array
                                    string encryptedPayload = o["p"] as string;

                                    // Decrypt into as much format as we could
                                    string decryptedPayload = Des56Bit.Decrypt(encryptedPayload, sessionID);

                                    // Make the payload if the payload contained json format.
                                    if (decryptedPayload.Length > 0)
                                    {
                                        lastPayload = Json.Deserialize(decryptedPayload) as Dictionary<String, Object>;
                                    }
                                    else // Else flag the payload is broken.
                                    {
                                        callStatus = CALL_STATUS_ERROR;
                                        lastErrorID = RiskErrorCode.CALL_ERROR_ID_INVALID_PAYLOAD;
                                        lastErrorMessage = "JSON: " + request.text;
                                    }
                                }
                            }
                            clearRequest();
                        }
                    }

                    // Server call tracker
                    if (o.ContainsKey("callTracker"))
                    {
                        lastCallTracker = o["callTracker"] as String;
                    }
                }
                catch (Exception e)
                {
                    callStatus = CALL_STATUS_ERROR;
                    lastErrorID = RiskErrorCode.CALL_ERROR_ID_DESERIALISATION_FAILURE;
                    lastErrorMessage = e.Message + " = ";
                    clearRequest();
                }
            }
            else
            {
                //	    this is a real error (some responses from the server can have an HTTP status equal to 404/500 etc.)     
                callStatus = CALL_STATUS_ERROR;
                if (request.error.Contains("resolve host"))
                {
                    lastErrorID = RiskErrorCode.CALL_ERROR_ID_NORESPONSE;
                }
                else
                {
                    lastErrorID = RiskErrorCode.CALL_ERROR_ID_NOTSURE;
                }
                lastErrorMessage = request.error + " ,JSON: " + request.text;
                clearRequest();

                // Cache failed calls as not a normal call
                if (!pushingCache && !reInitialising)
                {
                    pushingCache = reInitialising = false;  // Force not normal server call

                    CacheFailedCall(this.lastCall, this.lastCallData);
                }
            }
        }
        else
        {
            // Call status wasnt what it should be when we've received a response
            // This occurs when we receive a response AFTER the timeout
            if (callStatus == CALL_STATUS_SENDING)
            {
                callStatus = CALL_STATUS_ERROR;
                lastErrorID = RiskErrorCode.CALL_ERROR_ID_NOTSURE;
                lastErrorMessage = string.Empty;
                clearRequest();
            }
        }
    }

    /// <summary>
    /// Call with no further checks
    /// </summary>
    private void recall(DServerApi call, Dictionary<String, Object> callData)
    {
        makeTheCall(call, callData);

        DateTime giveUp = DateTime.UtcNow.AddSeconds(timeout);
        while (request != null && request.isDone == false)
        {
            if (DateTime.UtcNow >= giveUp) clearRequest();
        }

        processTheCall();
    }

    /// <summary>
    /// Clear call data
    /// </summary>
    private void clearRequest()
    {
        if (request != null) { request.Dispose(); request = null; }
        callId = string.Empty;
    }

    /// <summary>
    /// Clears the call status and resets the last error
    /// </summary>
    private void clearCallStatus()
    {
        callStatus = CALL_STATUS_NONE;
        callId = string.Empty;
        lastErrorID = (RiskErrorCode)(-1);
        lastErrorMessage = string.Empty;
        lastPayload = null;
        lastCallTracker = string.Empty;
        lastRawResponse = string.Empty;
        reInitialising = false;
    }

    private static string RandomString(int length, string allowedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789")
    {
        if (length < 0) throw new ArgumentOutOfRangeException("length", "length cannot be less than zero.");
        if (string.IsNullOrEmpty(allowedChars)) throw new ArgumentException("allowedChars may not be empty.");

        const int byteSize = 0x100;
        var allowedCharSet = new HashSet<char>(allowedChars).ToArray();
        if (byteSize < allowedCharSet.Length) throw new ArgumentException(String.Format("allowedChars may contain no more than {0} characters.", byteSize));

        // Guid.NewGuid and System.Random are not suitable for cryptographic use cases; they do not provide sufficient entropy.
        var rng = new RNGCryptoServiceProvider();
        var result = new StringBuilder();
        var buf = new byte[128];
        while (result.Length < length)
        {
            rng.GetBytes(buf);
            for (var i = 0; i < buf.Length && result.Length < length; ++i)
            {
                // Divide the byte into allowedCharSet-sized groups. If the random value falls into the last group and the last group is too small to choose from the entire allowedCharSet, ignore the value in order to avoid biasing the result.
                var outOfRangeStart = byteSize - (byteSize % allowedCharSet.Length);
                if (outOfRangeStart <= buf[i]) continue;
                result.Append(allowedCharSet[buf[i] % allowedCharSet.Length]);
            }
        }
        return result.ToString();
    }



    //## Cache

    private void CacheFailedCall(DServerApi call, Dictionary<String, Object> callData)
    {
        if (call.cacheOffline == DServerApi.eCacheOffline.Never)
            return;

        string saveData = EncodeData(callData, !sendUnencrypted);

        switch (call.cacheOffline)
        {
            case DServerApi.eCacheOffline.Always:
                AddCachedCall(call.id, saveData);
                break;

            case DServerApi.eCacheOffline.Latest:

                for (int i = cachedCalls.Count - 1; i >= 0; --i)
                {
                    if (cachedCalls[i].callID == call.id)
                    {
                        RemoveCachedCall(i);
                        AddCachedCall(call.id, saveData);
                        return;
                    }
                }
                AddCachedCall(call.id, saveData);
                break;

            case DServerApi.eCacheOffline.Special:

                if (call == Data.serverApi.profileSetAvatar || call == Data.serverApi.profileSetAvatarConnection)
                {
                    for (int i = cachedCalls.Count - 1; i >= 0; --i)
                    {
                        if (cachedCalls[i].callID == Data.serverApi.profileSetAvatar.id || cachedCalls[i].callID == Data.serverApi.profileSetAvatarConnection.id)
                        {
                            RemoveCachedCall(i);
                            AddCachedCall(call.id, saveData);
                            return;
                        }
                    }
                    AddCachedCall(call.id, saveData);
                }
                else if (call == Data.serverApi.gameUpdate)
                {
                    Dictionary<string, object> compareDictionary = null;

                    for (int i = cachedCalls.Count - 1; i >= 0; --i)
                    {
                        if (cachedCalls[i].callID == Data.serverApi.gameStart.id)
                        {
                            compareDictionary = DecodeData(cachedCalls[i].callData, !sendUnencrypted);

                            if (Equals(compareDictionary["key"], callData["key"]))
                            {
                                break;
                            }
                        }
                        else if (cachedCalls[i].callID == Data.serverApi.gameUpdate.id)
                        {
                            compareDictionary = DecodeData(cachedCalls[i].callData, !sendUnencrypted);

                            if (Equals(compareDictionary["key"], callData["key"]))
                            {
                                ReplaceCachedCall(i, call.id, saveData);
                                return;
                            }
                        }
                    }
                    AddCachedCall(call.id, saveData);
                }
                break;
        }
    }

    private int cachedCallsCount
    {
        set
        {
            Settings.Set("cachedServerCalls", value);
        }
        get
        {
            return Settings.Get("cachedServerCalls", 0);  // Keep this the same, this is the old offline mode content, and the offline mode is persisted
        }
    }

    private void PushTheCache()
    {
        Debug.Log("Pushing offline call cache to server. Count = " + cachedCalls.Count);
        pushingCache = true;

        string url = serverUrl + "pushCache";
        if (cacheBust) url += "?NoCache";

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Risk-Version", appVersion.ToString());
        headers.Add("X-Risk-Session", sessionID);

        Dictionary<string, object> instructions = new Dictionary<string, object>();

        List<object> calls = new List<object>();

        Dictionary<string, object> thisCall;

        for (int i = 0; i < cachedCalls.Count; ++i)
        {
            thisCall = new Dictionary<string, object>();

            thisCall.Add("name", cachedCalls[i].callID);
            thisCall.Add("timestamp", cachedCalls[i].callTime);
            thisCall.Add("data", cachedCalls[i].callData);  // Not unpacking this and we have to keep the encoding structure!
            thisCall.Add("version", cachedCalls[i].apiVersion);

            calls.Add(thisCall);
        }
        instructions.Add("data", calls.ToArray());
        string data = EncodeData(instructions, !sendUnencrypted);

        // note: the utf8 bom will cause a syntax error for the server
        System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        byte[] bytes = encoding.GetBytes(data);

        request = new UnityEngine.WWW(url, bytes, headers);
    }

    private void LoadAllCachedCalls()
    {
        cachedCalls.Clear();

        CachedCall call = null;

        for (int i = 0; i < cachedCallsCount; ++i)
        {
            call = new CachedCall(Settings.Get("cache_ID_" + i, "ERROR"), 
                Settings.Get("cache_Data_" + i, "ERROR"), 
                Settings.Get("cache_Time_" + i, 0L), 
                Settings.Get("cache_Api_" + i, appVersion));

            if (call.callID != "ERROR")
                cachedCalls.Add(call);
        }
        PrintCache();
    }

    private void RemoveAllCachedCalls()
    {
        for (int i = 0; i < cachedCalls.Count; ++i)
        {
            Settings.Delete("cache_ID_" + i);
            Settings.Delete("cache_Data_" + i);
            Settings.Delete("cache_Time_" + i);
            Settings.Delete("cache_Api_" + i);
        }
        cachedCalls.Clear();
        cachedCallsCount = 0;

        PrintCache();
    }

    private void AddCachedCall(string callID, string callData)
    {
        long timeStamp = System.DateTime.UtcNow.Ticks;

        Settings.Set("cache_ID_" + cachedCalls.Count, callID);
        Settings.Set("cache_Data_" + cachedCalls.Count, callData);
        Settings.Set("cache_Time_" + cachedCalls.Count, timeStamp);
        Settings.Set("cache_Api_" + cachedCalls.Count, appVersion);

        cachedCalls.Add(new CachedCall(callID, callData, timeStamp, appVersion));

        cachedCallsCount = cachedCalls.Count;

        PrintCache();
    }

    private void ReplaceCachedCall(int index, string callID, string callData)
    {
        // Check range
        if (index < 0 || index >= cachedCalls.Count) throw new System.Exception("Cannot replace cached call. Index invalid");

        long timeStamp = System.DateTime.UtcNow.Ticks;

        Settings.Set("cache_ID_" + index, callID);
        Settings.Set("cache_Data_" + index, callData);
        Settings.Set("cache_Time_" + index, timeStamp);
        Settings.Set("cache_Api_" + index, appVersion);

        cachedCalls[index] = new CachedCall(callID, callData, timeStamp, appVersion);

        PrintCache();
    }

    private void RemoveCachedCall(int index)
    {
        // Check range
        if (index < 0 || index >= cachedCalls.Count) throw new System.Exception("Cannot remove cached call. Index invalid");

        for (int i = index; i < cachedCalls.Count - 1; ++i)
        {
            Settings.Set("cache_ID_" + i, Settings.Get("cache_ID_" + (i + 1), string.Empty));
            Settings.Set("cache_Data_" + i, Settings.Get("cache_Data_" + (i + 1), string.Empty));
            Settings.Set("cache_Time_" + i, Settings.Get("cache_Time_" + (i + 1), 0L));
            Settings.Set("cache_Api_" + i, Settings.Get("cache_Api_" + (i + 1), appVersion));
        }

        cachedCalls.RemoveAt(index);
        cachedCallsCount = cachedCalls.Count;

        PrintCache();
    }

    private void PrintCache()
    {
    }
}



/// <summary>
/// A Call Made To The Server
/// </summary>
public class CachedCall
{

    public CachedCall(string callID, string callData, long timeStamp, int apiVersion)
    {
        this.callID = callID;
        this.callData = callData;
        callTime = timeStamp;
        this.apiVersion = apiVersion;
    }

    /// <summary>
    /// Api ID
    /// </summary>
    public string callID;
    /// <summary>
    /// JSON form data if it we decoded it
    /// </summary>
    public string callData;
    /// <summary>
    /// Time call was saved
    /// </summary>
    public long callTime;
    /// <summary>
    /// ApiVersion to call at
    /// </summary>
    public int apiVersion;
}
