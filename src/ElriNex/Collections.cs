/*
 * Static helpers for collections. They cover null-tolerant checks, uniform random picks across one
 * or several collections, in-place adding and removing, element-wise comparison and type
 * conversion. They also provide typed readers for Dictionary<string, object> data such as MiniJSON
 * output. The readers return null for a missing store or key, convert values with
 * Convert.ChangeType, and throw when a value cannot be read as the requested type.
 * ICollectionExtensions forwards to several of these helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;


namespace ElriNex
{
	
	public static class Collections
	{		
		public static bool
		IsNullOrEmpty<T>(ICollection<T> collection)
		{
			if(collection == null || collection.Count == 0)
				return true;
			
			return false;
		}		
		
		
		
		public static T
		RandomSelect<T>(ICollection<T> collection)
		{
			// Random.Range with int bounds excludes the maximum, so selection lies in 0..Count-1.
			int	selection	= UnityEngine.Random.Range(0, collection.Count);
			
			//	Streamline for lists - O(1):
			if(collection is IList<T>)
			{
				return ((IList<T>)collection)[selection];
			}
			
			// Collections that are not lists are walked up to the selection-th element. For an
			// empty collection nothing matches and default(T) is returned.
			int	i			= 0;
			T	result		= default(T);
			
			foreach(T entry in collection)
			{
				if(i == selection)
				{
					result = entry;
					break;
				}
				
				i++;
			}
			
			return result;
		}
		
		
		
		public static T
		RandomSelectAny<T>(params ICollection<T>[] collections)
		{
			if(collections == null || collections.Length == 0)
				return default(T);
					
			//	1. Calculate available entries:
			int	totalEntries	= 0;
			
			// Null collections count as having no entries, so each entry of the others is equally
			// likely.
			for(int i=0; i<collections.Length; i++)
			{
				if(collections[i]==null)
					continue;
				
				totalEntries += collections[i].Count;
			}
			
			//	2. Select entry:
			int	selectedEntry	= UnityEngine.Random.Range(0, totalEntries);
			
			for(int i=0; i<collections.Length; i++)
			{
				if(collections[i]==null)
					continue;
				
				// Subtracts each collection's size until the index falls inside one. For sizes 3,
				// null and 4 with selectedEntry 5, the first collection leaves 2, the null is
				// skipped, and element 2 of the third collection is returned.
				if(selectedEntry >= collections[i].Count)
				{
					selectedEntry -= collections[i].Count;
					continue;
				}
				
				if(collections[i] is IList<T>)
					return ((IList<T>)collections[i])[selectedEntry];
					
				int	j	= 0;
				T	selection	= default(T);
				foreach(T entry in collections[i])
				{
					if(j==selectedEntry)
					{
						selection = entry;
						break;
					}
					
					j++;
				}
				
				return selection;						
			}
			
			// Reached when every collection is null or empty: totalEntries is 0, so selectedEntry
			// 0 is never below any count.
			return default(T);
		}
		
		
		
		public static T
		RandomSelectFirst<T>(params ICollection<T>[] collections)
		{
			// Unlike RandomSelectAny, only the first non-empty collection is used and later ones
			// are ignored.
			for(int i=0; i<collections.Length; i++)
			{
				if(collections[i] != null && collections[i].Count > 0)
				{
					return RandomSelect(collections[i]);
				}
			}
			
			return default(T);
		}
		
		
		
		public static T[]
		AsArray<T>(ICollection<T> collection)
		{
			if(collection == null)
				return null;
			
			// The array is sized from Count, so the enumeration must yield exactly Count items.
			T[]	array		= new T[collection.Count];
			int	count		= 0;
			
			foreach(T entry in collection)
			{
				array[count++] = entry;
			}
			
			return array;
		}
		

		
		public static ICollection<T>
		AddRange<T>(ICollection<T> target, IEnumerable<T> source, bool ignoreDuplicates = false)
		{	
			if(target == null)
				throw new System.ArgumentNullException("target is null");
			
			if(source == null)
				return target;
			
			foreach(T entry in source)
			{
				// Contains is checked against the growing target, so an entry repeated inside
				// source is also added only once.
				if(ignoreDuplicates && target.Contains(entry))
					continue;
				
				target.Add(entry);
			}
			
			return target;
		}
		
		
		
		public static ICollection<T>
		RemoveAll<T>(ICollection<T> target, IEnumerable<T> remEntries)
		{	
			if(target == null)
				throw new System.ArgumentNullException("target");
			
			if(remEntries == null)
				return target;
			
			foreach(T entry in remEntries)
			{
				// ICollection.Remove drops one occurrence per call, so the loop repeats until
				// every copy is gone.
				while(target.Contains(entry))
					target.Remove(entry);
			}
			
			return target;
		}
		
		
		
		public static bool
		Contains<T>(ICollection<T> collection, T entry) where T : IEquatable<T>
		{
			if(collection == null)
				return false;
			
			return collection.Contains(entry);
		}
		
		
		
		public static int
		IndexOf<T>(ICollection<T> collection, T entry) where T : IEquatable<T>
		{
			if(collection == null)
				return -1;
			
			int	i	= 0;
			foreach(T value in collection)
			{
				// The index follows the collection's enumeration order.
				if(value.Equals(entry))
					return i;
				
				i++;
			}
			
			return -1;
		}
		
		
		
		public static bool
		SameContents(Array a, Array b)
		{
			// This check also covers the case where both arguments are null.
			if(ReferenceEquals(a, b))
				return true;
			
			if(a == null || b == null)
				return false;
			
			if(a.Length != b.Length)
				return false;
			
			for(int i=0; i<a.Length; i++)
			{
				object	ea	= a.GetValue(i);
				object	eb	= b.GetValue(i);
				
				if(ReferenceEquals(ea, eb))
					continue;
				
				if(ea == null || eb == null)
					return false;
				
				// Elements are compared with Equals, so boxed equal numbers match. Nested arrays
				// match only when they are the same instance.
				if(!ea.Equals(eb))
					return false;
			}
			
			return true;
		}
		
		
		
		public static bool
		SameContents<T>(IList<T> a, IList<T> b)
		{
			if(ReferenceEquals(a, b))
				return true;
			
			if(a == null || b == null)
				return false;
			
			if(a.Count != b.Count)
				return false;
			
			for(int i=0; i<a.Count; i++)
			{
				object	ea	= a[i];
				object	eb	= b[i];
				
				if(ReferenceEquals(ea, eb))
					continue;
				
				if(ea == null || eb == null)
					return false;
				
				if(!ea.Equals(eb))
					return false;
			}
			
			return true;
		}
		
		
		
		public static bool
		SameContents<T, U>(IDictionary<string, T> a, IDictionary<string, U> b)
		{
			if(ReferenceEquals(a, b))
				return true;
			
			if(a == null || b == null)
				return false;

			// Equal counts plus every key of a being present in b means both dictionaries have the
			// same key set.
			if(a.Count != b.Count)
				return false;
			
			foreach(string name in a.Keys)
			{
				if(!b.ContainsKey(name))
					return false;
				
				object	ea	= a[name];
				object	eb	= b[name];
				
				if(ReferenceEquals(ea, eb))
					continue;
				
				if(ea == null || eb == null)
					return false;
				
				if(!ea.Equals(eb))
					return false;
			}
			
			return true;
		}
		
		
		
		public static T[]
		Convert<U, T>(ICollection<U> collection, IFormatProvider formatProvider = null)
		{
			// An empty input returns null rather than an empty array.
			if(collection == null || collection.Count == 0)
				return null;
			
			if(formatProvider == null)
				formatProvider = CultureInfo.InvariantCulture;
			
			T[]	array	= new T[collection.Count];
			int	count	= 0;
			
			foreach(U value in collection)
			{
				// With the invariant culture, the string "1.5" converts to 1.5f for T = float
				// whatever the device locale.
				array[count++] = (T)System.Convert.ChangeType(value, typeof(T), formatProvider);
			}
			
			return array;
		}

		
		
		/*************************************************************************************************************/
		/**
		 * 	GetValue operations - for Dictionary<string, object>.
		 */
		/*************************************************************************************************************/
		public static object
		GetObject(Dictionary<string, System.Object> dataStore, string key)
		{
			if(dataStore == null || !dataStore.ContainsKey(key))
				return null;
				
			return dataStore[key];
		}
		
		
		
		public static T[]
		GetArray<T>(Dictionary<string, System.Object> dataStore, string key)
		{
			if(dataStore == null || !dataStore.ContainsKey(key))
				return null;

			object	retVal	= dataStore[key];
			
			if(retVal == null)
				return null;
			
			// A typed array is returned as is, and a typed collection is copied. An object list,
			// as MiniJSON produces, is converted element-wise, so List<object>{1L, 2L} read as int
			// becomes int[]{1, 2}.
			if(retVal is T[])
				return (T[])retVal;
			
			if(retVal is ICollection<T>)
				return ((ICollection<T>)retVal).AsArray();
			
			// Since Convert returns null for an empty input, an empty list here yields null.
			if(retVal is ICollection<object>)
				return Convert<object, T>((ICollection<object>)retVal, CultureInfo.InvariantCulture);
			
			throw new System.Exception("Collections::GetArray - found " +retVal+ " (" +retVal.GetType().Name+ ") with key " + key + " but it could not be converted to " + typeof(T).Name + "[]");
		}
		
		

		public static Dictionary<T, U>
		GetDictionary<T, U>(Dictionary<string, System.Object> dataStore, string key)
		{
			if(dataStore == null || !dataStore.ContainsKey(key))
				return null;

			object	retVal	= dataStore[key];
			
			if(retVal == null)
				return null;
			
			if(retVal is Dictionary<T, U>)
				return ((Dictionary<T, U>)retVal);
			
			throw new System.Exception("Collections::GetDictionary - found " +retVal+ " (" +retVal.GetType().Name+ ") with key " + key + " while expected type is Dictionary<"+typeof(T).Name+","+typeof(U).Name+">.");
		}
		
		
		
		public static float?
		GetFloat(Dictionary<string, System.Object> dataStore, string key)
		{
			if(dataStore == null || !dataStore.ContainsKey(key))
				return null;

			object	retVal	= dataStore[key];
			
			// JSON numbers may arrive as double and are narrowed to float. The null check can come
			// after these tests because null matches neither type.
			if(retVal is float)
				return (float)retVal;
			
			if(retVal is double)
				return (float)(double)retVal;
			
			if(retVal == null)
				return null;
			
			object	convVal	= System.Convert.ChangeType(retVal, typeof(float), CultureInfo.InvariantCulture);
			return (float)convVal;
		}
		
		
		
		public static int?
		GetInt(Dictionary<string, System.Object> dataStore, string key)
		{
			if(dataStore == null || !dataStore.ContainsKey(key))
				return null;

			object	retVal	= dataStore[key];
			
			if(retVal is int)
				return (int)retVal;
			
			// Long values, as MiniJSON produces for whole numbers, are narrowed to int with a
			// cast.
			if(retVal is long)
				return (int)(long)retVal;
			
			if(retVal == null)
				return null;
			
			// This conversion uses the current culture, whereas GetFloat uses the invariant
			// culture.
			object	convVal	= System.Convert.ChangeType(retVal, typeof(int));
			return (int)convVal;
		}
		
		
		
		public static string
		GetString(Dictionary<string, System.Object> dataStore, string key)
		{
			if(dataStore == null || !dataStore.ContainsKey(key))
				return null;

			object	retVal	= dataStore[key];
			
			if(retVal is string)
				return (string)retVal;
			
			// A null value passes through ChangeType as null. Other types use their string
			// conversion, so 42L becomes "42".
			object	convVal	= System.Convert.ChangeType(retVal, typeof(string));
			return (string)convVal;
		}
		
		
		
		public static bool?
		GetBool(Dictionary<string, object> dataStore, string key)
		{
			if(dataStore == null || !dataStore.ContainsKey(key))
				return null;
			
			object	retVal	= dataStore[key];
			
			if(retVal is bool)
				return (bool)retVal;
			
			if(retVal == null)
				return null;
			
			// No coercion from strings or numbers is done: only a real bool or null is accepted.
			throw new System.Exception("Collections::GetBool - found " +retVal+ " with key '" +key+ "' but it is " +retVal.GetType().Name+ ". Will not convert to bool.");
		}
		
	}
}
