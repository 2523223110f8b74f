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
			if (z > 0f)
			{
				return 0f - Vector2.Angle(a, b);
			}
			return Vector2.Angle(a, b);
		}

		public static bool IsLeft(Vector2 a, Vector2 b, Vector2 c)
		{
			return (b.x - a.x) * (c.y - a.y) > (b.y - a.y) * (c.x - a.x);
		}

		public static float GetY(Vector2[] orderedPath, float x)
		{
			searchVector2.x = x;
			int num = Array.BinarySearch(orderedPath, searchVector2, Vector2xComparer);
			if (num < 0)
			{
				num = ~num;
				if (num == 0)
				{
					return 0f;
				}
				if (num == orderedPath.Length)
				{
					return 0f;
				}
				Vector2 vector = orderedPath[num];
				Vector2 vector2 = orderedPath[num - 1];
				return Mathf.Lerp(vector2.y, vector.y, (x - vector2.x) / (vector.x - vector2.x));
			}
			return orderedPath[num].y;
		}

		public static float GetTangentAngle(Vector2[] orderedPath, float x)
		{
			searchVector2.x = x;
			int num = Array.BinarySearch(orderedPath, searchVector2, Vector2xComparer);
			Vector2 vector;
			Vector2 vector2;
			if (num < 0)
			{
				num = ~num;
				if (num == 0)
				{
					return 0f;
				}
				if (num == orderedPath.Length)
				{
					return 0f;
				}
				vector = orderedPath[num - 1];
				vector2 = orderedPath[num];
			}
			else if (num < orderedPath.Length - 1)
			{
				vector = orderedPath[num];
				vector2 = orderedPath[num + 1];
			}
			else
			{
				vector = orderedPath[num - 1];
				vector2 = orderedPath[num];
			}
			Vector2 vector3 = vector2 - vector;
			return Mathf.Atan2(vector3.y, vector3.x);
		}
	}
}
