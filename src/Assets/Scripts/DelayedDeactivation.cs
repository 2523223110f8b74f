/*
 * Turns its own game object off delay seconds after it first starts, using Start as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedDeactivation : MonoBehaviour
{
	public float delay = 2f;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(delay);
		gameObject.SetActive(false);
	}
}
