/*
 * Extension-method forms of the Collections helpers on ICollection, so a call like set.AsArray()
 * forwards to the static version. AddRange and RemoveAll modify the target in place and return it
 * for chaining.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


namespace ElriNex
{
	public static class ICollectionExtensions
	{
		public static T[]
		AsArray<T>(this ICollection<T> collection)
		{
			return Collections.AsArray(collection);
		}
		
		
		
		public static T
		RandomSelect<T>(this ICollection<T> collection)
		{
			return Collections.RandomSelect<T>(collection);
		}

		
		
		public static ICollection<T>
		AddRange<T>(this ICollection<T> target, IEnumerable<T> source, bool ignoreDuplicates = false)
		{
			Collections.AddRange(target, source, ignoreDuplicates);
			return target;
		}
		
		
		
		public static ICollection<T>
		RemoveAll<T>(this ICollection<T> target, IEnumerable<T> source)
		{
			Collections.RemoveAll(target, source);
			return target;
		}
	}
}
