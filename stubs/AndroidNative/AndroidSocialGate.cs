// Stand-in for the native plug-in's AndroidSocialGate (the system share sheet). No mail app is
// here: SendMail prints the address and subject it was given.
using UnityEngine;

public class AndroidSocialGate
{
	public static void SendMail(string caption, string message, string subject, string recipients)
	{
		Debug.Log("AndroidSocialGate: " + caption + ": mail to " + recipients + ", subject: " + subject + (string.IsNullOrEmpty(message) ? string.Empty : ", text: " + message));
	}
}
