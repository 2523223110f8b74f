/*
 * Static string helpers: joins that accept null, a SQL LIKE matcher, a loose e-mail check, random
 * passwords and white-space tidying of names.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ElriNex
{
	public static class Strings
	{
		/// <summary>
		/// Has no l, I, O, 0 or 1.
		/// </summary>
		const string PasswordChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";

		public static string Join<T>(string separator, IEnumerable<T> values)
		{
			if (values == null)
				return string.Empty;
			return string.Join(separator, values);
		}

		// "a, b or c"
		public static string Join(string separator, List<string> values, string lastSeparator)
		{
			if (values == null || values.Count == 0)
				return string.Empty;
			if (values.Count == 1)
				return values[0];
			return string.Join(separator, values.GetRange(0, values.Count - 1)) + lastSeparator + values[values.Count - 1];
		}

		public static string JoinDict<K, V>(string separator, IDictionary<K, V> dict)
		{
			if (dict == null)
				return string.Empty;
			var items = new List<string>();
			foreach (var item in dict)
				items.Add(item.Key + ":" + item.Value);
			return string.Join(separator, items);
		}

		// SQL LIKE: % is any run of characters, _ any one character; case is ignored.
		public static bool SqlLike(string pattern, string value)
		{
			if (pattern == null || value == null)
				return false;
			// Escaping first makes every other character literal, and Escape leaves % and _ alone,
			// so the Replace calls still find them. Example: "ab%" matches "ABcd" but not "xab".
			string regex = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
			return Regex.IsMatch(value, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		public static bool IsValidEmail(string email)
		{
			return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		public static string GeneratePassword(int length)
		{
			var password = new StringBuilder(length);
			for (int i = 0; i < length; i++)
				password.Append(PasswordChars[RandomNumberGenerator.GetInt32(PasswordChars.Length)]);
			return password.ToString();
		}

		// A display name from a social network, without surrounding or repeated white space.
		public static string TrimName(string name)
		{
			if (name == null)
				return null;
			// Example: "  Jo   Ann " becomes "Jo Ann".
			return Regex.Replace(name.Trim(), @"\s+", " ");
		}
	}
}
