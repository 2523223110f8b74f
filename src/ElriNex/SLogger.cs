/*
 * Sends error messages to Unity's console through Debug.LogError.
 */
using UnityEngine;

namespace ElriNex
{
	public static class SLogger
	{
		public static void e(string message)
		{
			Debug.LogError(message);
		}
	}
}
