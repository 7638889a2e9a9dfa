/*
 * Runs server calls as coroutines on a single shared ServerSession, with a hidden GameObject
 * hosting them. Init must run before any other member. Get starts iMakeCall, which starts the
 * session's timeout coroutine and then waits on the request coroutine. It then reports a payload
 * and an error code to the callback: -1 for success, 903 when the session's last API id differs
 * from the one requested, and 907 when a call is already in progress. Any other failure reports
 * the session's own error id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity Rest Service Binding For Risk
/// </summary>
public class Server : MonoBehaviour
{
    /// <summary>
    /// An error of -1 means success. Other values are either codes set here or the session's error
    /// id.
    /// </summary>
    public delegate void delegateReceive(Dictionary<string, object> result, int error);

    private static Server instance;
    private static ServerSession session;

    public static void Init()
    {
        session = new ServerSession();

        GameObject go = new GameObject("Server");
        instance = go.AddComponent<Server>();
    }

    public static void Get(DServerApi call, Dictionary<string, object> parameters, delegateReceive OnReturnResult)
    {
        // This throws a NullReferenceException if Init has not run, because instance is null.
        instance.StartCoroutine(instance.iMakeCall(call, parameters, OnReturnResult));
    }

    public static void AbortLastCall()
    {
        session.abortCall();
    }

    public static bool canStartCall
    {
        get
        {
            return session.canStartCall();
        }
    }
    IEnumerator iMakeCall(DServerApi call, Dictionary<string, object> parameters, delegateReceive OnReceiveDictionary)
    {
        if (session.canStartCall())
        {
            // This is not awaited. startCall sets the call id before its first yield, which call()
            // needs before it will send. It then waits out the timeout in parallel.
            StartCoroutine(session.startCall());
            yield return StartCoroutine(session.call(call, parameters));

            // We are expecting a different response than that specific to the call; maybe push install chained a request before we had chance.
            if ((session.getLastCallID() != call.id))
            {
                if (OnReceiveDictionary != null)
                {
                    OnReceiveDictionary(session.getLastPayload(), 903);
                }
            }
            else if (session.getCallStatus() == ServerSession.CALL_STATUS_OK)
            {
                if (OnReceiveDictionary != null)
                {
                    OnReceiveDictionary(session.getLastPayload(), -1);
                }
            }
            else    // An error occurred, return null, and send the error code so we know what went wrong
            {
                string info = "<color=#ff332e><b>Error: '" + session.getLastErrorID().ToString() + "'</b></color> = last error message '" + session.getLastErrorMessage() + "' From call id '" + call.id + "'";
                Debug.LogError(info);

                if (OnReceiveDictionary != null)
                {
                    OnReceiveDictionary(session.getLastPayload(), (int)session.getLastErrorID());
                }
            }
        }
        else
        {
            if (OnReceiveDictionary != null)
            {
                // The payload is null here because no request was sent.
                OnReceiveDictionary(null, 907);
            }
        }

        yield return null;
    }

    public static bool isBusy
    {
        get
        {
            // The session is busy from startCall until the call id is cleared on completion,
            // error, abort or timeout.
            return !session.canStartCall();
        }
    }

    public static string PATH
    {
        get
        {
            return session.getServerUrl();
        }
    }

    public static string LastCallId
    {
        get
        {
            return session.getLastCallID();
        }
    }

    /// <summary>
    /// This is send with every initial call
    /// opcode = 2 for Redux
    /// </summary>
    public static Dictionary<string, object> initVars
    {
        get
        {
            int opcode = 2;

            // A new dictionary is built on each read, so EncodeData adding its "c" key never hits
            // a duplicate key on a later call.
            return new Dictionary<string, object>() {
            {"o", (opcode).ToString()},
            {"l", Settings.language.ToString()},
            {"p", Settings.pushNotificationToken},
            {"v", "1.17.54.419" }
        };
        }
    }
}
