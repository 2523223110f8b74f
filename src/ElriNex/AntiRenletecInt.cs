/*
 * Holds an int as three random long parts that sum to it, with a SHA-1 checksum over the parts,
 * the creation time and a key. ReadValue verifies the checksum and throws RenletecException on a
 * mismatch; ReadUnsafe skips the check. Conversion from int is implicit and conversion back is
 * explicit and checked. Test round-trips fixed and random values and logs any problem.
 */
using System;
using UnityEngine;

using UnityEngine;
using ElriNex;

namespace ElriNex
{
	public class AntiRenletecInt
	{
		[SerializeField] private long		a;
		[SerializeField] private long		b;
		[SerializeField] private long		c;
		[SerializeField] private DateTime	updateTime;
		[SerializeField] private string		cs;

		
		
		public AntiRenletecInt(int value, string cliKey=null)
		{	
			// Example with value 5: a = 1200 + 3 = 1203, b = -400 - 2 = -402, and c = 5 - 1203 +
			// 402 = -796. The parts sum back to 1203 - 402 - 796 = 5.
			this.a = UnityEngine.Random.Range(-10000, 10000) + UnityEngine.Random.Range(-value, value);
			this.b = UnityEngine.Random.Range(-10000, 10000) + UnityEngine.Random.Range(-value, value);
			this.c = value - a - b;

			this.updateTime = DateTime.Now;
			this.cs = CalcCheck(cliKey);
		}
		
		
		
		public int ReadValue(string cliKey=null)
		{
			// Passing a different key than the one used at construction also yields a mismatch and
			// throws.
			string v_cs = CalcCheck(cliKey);

			if(v_cs != this.cs)
			{
				throw new RenletecException("AntiRenletecInt Tampered.");
			}
			else
				return (int)this.a + (int)this.b + (int)this.c;
		}
		
		
		
		public int ReadUnsafe()
		{
			return (int)this.a + (int)this.b + (int)this.c;
		}
		
		
		
		private string CalcCheck(string key)
		{
			return Crypt.sha1("CHECK_SALT_PLACEHOLDER" + a.ToString() + b.ToString() + "C:" + c.ToString() + updateTime.ToString() + (key==null ? "DEFAULT_KEY_PLACEHOLDER" : key));
		}
		
		
		
		public override string ToString()
		{
			return string.Format("[AXI " + ReadUnsafe() + "]");
		}
		
		
		
		static void
		Test(int invalue)
		{
			try
			{
				AntiRenletecInt	axi			= (AntiRenletecInt)invalue;
				int			outvalue	= (int)axi;
				
				if(outvalue != invalue)
					Debug.LogError("AntiRenletecInt::Test - Mismatch: out value for " +invalue+ " is " +outvalue + "!");
			}
			catch(RenletecException)
			{
				Debug.LogError("AntiRenletecFloat::Test - test with " +invalue+ " gave us RenletecException!");
			}
		}
		
		
		
		public static void
		Test()
		{
			Test(0);
			Test(1);
			Test(-1);
			
			Test(1005550);
			Test(-1005550);
			
			Test(1430349409);
			Test(-1430349409);
			
			for(int i=0; i<10; i++)
			{
				Test(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
			}
		}
		
		
		
		/// <summary>
		/// Because this conversion is implicit, any int assigned where an AntiRenletecInt is
		/// expected gets wrapped with the default key.
		/// </summary>
		public static implicit operator AntiRenletecInt(int value)
		{ 
			return new AntiRenletecInt(value, null);
		}
		
		
		
		public static explicit operator int(AntiRenletecInt value)
		{ 
			return value.ReadValue(null);
		}

	}
}
