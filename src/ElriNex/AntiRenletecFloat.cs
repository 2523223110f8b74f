/*
 * Holds a float as three random doubles whose sum is the value, plus a SHA-1 checksum over the
 * parts, the creation time and a key. ReadValue recomputes the checksum and throws
 * RenletecException on a mismatch before summing the parts. ReadUnsafe sums them without checking.
 * The explicit casts use the default key, and the static Test methods round-trip sample values
 * through both casts and log any mismatch or exception.
 */
using System;
using UnityEngine;
using ElriNex;

namespace ElriNex
{
	public class RenletecException : System.Exception
	{
		public RenletecException(string message) : base(message)
		{
		}
	}
	
	
	
	
	public class AntiRenletecFloat
	{
		[SerializeField]	private double		a;
		[SerializeField]	private double		b;
		[SerializeField]	private double		c;
		[SerializeField]	private DateTime	updateTime;
		[SerializeField]	private string		cs;
		
		
		
		public AntiRenletecFloat(float value, string cliKey=null)
		{
			// a and b each get a random offset plus a random amount within ±value, and c is chosen
			// so that a + b + c equals value. For value 2.5 with a = 812.0 and b = -93.5, c comes
			// out as -716.0.
			this.a = UnityEngine.Random.Range(-10000f, 10000f) + UnityEngine.Random.Range(-value, value);
			this.b = UnityEngine.Random.Range(-10000f, 10000f) + UnityEngine.Random.Range(-value, value);
			this.c = value - a - b;

			// updateTime feeds into the checksum, so identical parts stored with a different time
			// give a different checksum.
			this.updateTime = DateTime.Now;
			this.cs = CalcCheck(cliKey);
		}
		
		
		
		public float ReadValue(string cliKey=null)
		{
			// The same key used at construction must be passed here. Null on both sides falls back
			// to the built-in default.
			string v_cs = CalcCheck(cliKey);

			if(v_cs != this.cs)
			{
				throw new RenletecException("AntiRenletecNumber Tampered.");
			}
			else
				return (float)(this.a + this.b + this.c);
		}
		
		
		
		public float ReadUnsafe()
		{
			return (float)(this.a + this.b + this.c);
		}
		
		
		
		private string CalcCheck(string key)
		{
			return Crypt.sha1("CHECK_SALT_PLACEHOLDER" + a.ToString() + b.ToString() + "C:" + c.ToString() + updateTime.ToString() + (key==null ? "DEFAULT_KEY_PLACEHOLDER" : key));
		}
		
		
		
		public override string ToString()
		{
			// Uses ReadUnsafe so that printing the value never throws.
			return string.Format("[AXF " + ReadUnsafe() + "]");
		}
		
		
		
		
		static void
		Test(float invalue)
		{
			try
			{
				AntiRenletecFloat	axf		= (AntiRenletecFloat)invalue;
				float			outvalue	= (float)axf;

				if(outvalue != invalue)
					Debug.LogError("AntiRenletecFloat::Test - Mismatch: out value for " +invalue+ " is " +outvalue + "!");
			}
			catch(RenletecException)
			{
				Debug.LogError("AntiRenletecFloat::Test - test with " +invalue+ " gave us RenletecException!");
			}
		}
		
		
		
		public static void
		Test()
		{
			Test(0.0f);
			Test(1.0f);
			Test(-1.0f);
			
			Test(3.1415927f);
			Test(-3.1415927f);
			
			Test(1005550.9f);
			Test(-1005550.9f);
								
			Test(143093420000f);
			Test(-143093420000f);
		}
		
		
		public static explicit operator AntiRenletecFloat(float value)
		{ 
			return new AntiRenletecFloat(value, null);
		}
		
		
		
		public static explicit operator float(AntiRenletecFloat value)
		{ 
			return value.ReadValue(null);
		}
		
	}
	
}
