/*
 * Shuffles a list in place with Fisher–Yates swaps from the end, and returns the same list for
 * chaining.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	public static class IListExtensions
	{
		public static IList<T>
		Shuffle<T>(this IList<T> list)
		{
			int n = list.Count;
			
			while (n > 1)
			{
				n--;
				int k = Random.Range(0, n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
			
			return list;
		}
	}
}
