/*
 * Orders Vector2 values by x alone and ignores y.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	public class Vector2xComparer : IComparer<Vector2>
	{
		public int Compare(Vector2 a, Vector2 b)
		{
			return a.x.CompareTo(b.x);
		}
	}
}
