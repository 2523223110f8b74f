/*
 * Provides 2D helpers: a signed angle between vectors, a left-of-line test, and the height and
 * slope along a path whose points are sorted by ascending x. The path lookups binary-search with a
 * comparer that reads only x, using one shared static probe vector.
 */
using System;
using UnityEngine;

namespace ElriNex
{
	public static class Math2d
	{
		private static Vector2xComparer _v2xComparer;

		private static Vector2 searchVector2;

		public static Vector2xComparer Vector2xComparer
		{
			get
			{
				if (_v2xComparer == null)
				{
					_v2xComparer = new Vector2xComparer();
				}
				return _v2xComparer;
			}
		}

		public static float SignedAngle(Vector2 a, Vector2 b)
		{
			float z = Vector3.Cross(a, b).z;
			// A positive cross z means b is counterclockwise of a, and that case is returned
			// negative; for example, a=(1,0) and b=(0,1) give -90 degrees.
			if (z > 0f)
			{
				return 0f - Vector2.Angle(a, b);
			}
			return Vector2.Angle(a, b);
		}

		public static bool IsLeft(Vector2 a, Vector2 b, Vector2 c)
		{
			// The 2D cross product of a→b and a→c is positive; collinear points give false.
			return (b.x - a.x) * (c.y - a.y) > (b.y - a.y) * (c.x - a.x);
		}

		public static float GetY(Vector2[] orderedPath, float x)
		{
			searchVector2.x = x;
			int index = Array.BinarySearch(orderedPath, searchVector2, Vector2xComparer);
			if (index < 0)
			{
				// ~index is the insertion point, and an x before the first point or after the last
				// gives 0. Otherwise y is interpolated, so (0,0),(2,4) at x=1 gives 2.
				index = ~index;
				if (index == 0)
				{
					return 0f;
				}
				if (index == orderedPath.Length)
				{
					return 0f;
				}
				Vector2 after = orderedPath[index];
				Vector2 before = orderedPath[index - 1];
				return Mathf.Lerp(before.y, after.y, (x - before.x) / (after.x - before.x));
			}
			return orderedPath[index].y;
		}

		public static float GetTangentAngle(Vector2[] orderedPath, float x)
		{
			searchVector2.x = x;
			int index = Array.BinarySearch(orderedPath, searchVector2, Vector2xComparer);
			Vector2 start;
			Vector2 end;
			if (index < 0)
			{
				index = ~index;
				if (index == 0)
				{
					return 0f;
				}
				if (index == orderedPath.Length)
				{
					return 0f;
				}
				start = orderedPath[index - 1];
				end = orderedPath[index];
			}
			else if (index < orderedPath.Length - 1)
			{
				start = orderedPath[index];
				end = orderedPath[index + 1];
			}
			else
			{
				// An exact hit on the last point uses the segment that ends there; the angle is
				// returned in radians.
				start = orderedPath[index - 1];
				end = orderedPath[index];
			}
			Vector2 direction = end - start;
			return Mathf.Atan2(direction.y, direction.x);
		}
	}
}
