using UnityEngine;
using System.Diagnostics;

// Simple wrapper to mute debug log unless debuglogging is defined
public class Logger : MonoBehaviour {
	/// <summary>
	/// Calls, including their argument expressions, are compiled out unless debuglogging is
	/// defined.
	/// </summary>
	[Conditional("debuglogging")]
	public static void Debug(string message) {
		
		UnityEngine.Debug.Log(message);
	}
	
	[Conditional("debuglogging")]
	public static void Warn(string message) {
		UnityEngine.Debug.LogWarning(message);
	}
}
