/*
 * After delay seconds from its first start, turns on every object in targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TheGreatActivator : MonoBehaviour
{
	public GameObject[] targets;
	public float delay = 2.5f;
	
	private IEnumerator Start()
	{
		yield return new WaitForSeconds(delay);
		foreach (var target in targets)
		{
			target.SetActive(true);
		}
	}
}
