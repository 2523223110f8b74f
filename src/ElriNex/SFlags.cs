using System;
using System.Collections.Generic;

namespace ElriNex
{
    /// <summary>
    /// Set of helper functions for manipulating 32-bit integers
    /// as bit fields.  Always string together SFlags methods
    /// like so :
    /// 
    ///var flags = SFlags.Raise( SFlags.Raise( 0, 19), 10);
    ///
    /// flags is now an integer with the 20th and 11th least significant bits up.
    ///
    /// </summary>
    public static class SFlags
    {
        /// <summary>
        /// Create a set of flags beginning with flag 0 set and up to the count'th.
        /// </summary>
        /// <returns>The flags.</returns>
        /// <param name="count">Count.</param>
        public static int Set(int count)
        {
            int ret = 0;

            // A count of 32 sets every bit. Bit 31 is the sign bit, so Set(32) is -1, and Set(3)
            // is 7.
            if (count < 0 || count > 32)
                throw new Exception("SFlags::Set - invalid flag count " + count + ". Range from 0 to 32 is allowed.");

            for (int i = 0; i < count; i++)
                ret |= 1 << i;
            
            return ret;
        }
        
        /// <summary>
        /// A null array gives 0, and a repeated flag number has no further effect.
        /// </summary>
        public static int Set(int[] upFlags = null)
        {
            int ret = 0;
            
            if (upFlags == null)
                return ret;
            
            for (int i = 0; i < upFlags.Length; i++)
            {
                int flag = upFlags[i];
                // C# uses only the low five bits of a shift count, so 1 << 32 would quietly equal
                // 1. The range check prevents that.
                if (flag < 0 || flag > 31)
                    throw new Exception("SFlags::Set - invalid flag number " + flag + " in upFlags " + Strings.Join<int>(",", upFlags) + ". Number from 0 to 31 expected.");
                ret |= 1 << flag;
            }
            return ret;
        }
        
        /// <returns>flagVariable with indexed flags raised.</returns>
        /// <param name="flagVariable">Flag variable - integer to manipulate the bits of</param>
        /// <param name="raiseFlags">Set of flags to raise</param>
        public static int Raise(int flagVariable, int[] raiseFlags)
        {
            // A null array returns flagVariable unchanged. Validation happens per element, so an
            // invalid number throws even after earlier flags were applied to the local copy.
            if (raiseFlags == null)
                return flagVariable;
            
            for (int i = 0; i < raiseFlags.Length; i++)
            {
                int flag = raiseFlags[i];
                if (flag < 0 || flag > 31)
                    throw new Exception("SFlags::Raise - invalid flag number " + flag + " in raiseFlags " + Strings.Join<int>(",", raiseFlags) + ". Number from 0 to 31 expected.");
                flagVariable |= 1 << flag;
            }
            return flagVariable;
        }
        
        /// <returns>flagVariable with the indexed flag raised.</returns>
        /// <param name="flagVariable">Flag variable - integer to manipulate the bits of</param>
        /// <param name="flagNum">The flag to raise</param>
        public static int Raise(int flagVariable, int flagNum)
        {
            if (flagNum < 0 || flagNum > 31)
                throw new Exception("SFlags::Raise - invalid flag number " + flagNum + ". Number from 0 to 31 expected.");
            flagVariable |= 1 << flagNum;
            return flagVariable;
        }
        
        /// <returns>flagVariable with indexed flags lowered.</returns>
        /// <param name="flagVariable">Flag variable - integer to manipulate the bits of</param>
        /// <param name="dropFlags">Set of flags to lower</param>
        public static int Drop(int flagVariable, int[] dropFlags)
        {
            if (dropFlags == null)
                return flagVariable;
            
            for (int i = 0; i < dropFlags.Length; i++)
            {
                int flag = dropFlags[i];
                if (flag < 0 || flag > 31)
                    throw new Exception("SFlags::DropFlags - invalid flag number " + flag + " in dropFlags " + Strings.Join<int>(",", dropFlags) + ". Number from 0 to 31 expected.");
                // ~(1 << flag) is a mask with every bit set except the dropped one.
                flagVariable &= ~(1 << flag);
            }
            return flagVariable;
        }

        /// <returns>Whether the flagNum'th flag in flagVariable is 1</returns>
        /// <param name="flagVariable">Flag variable - integer to manipulate the bits of</param>
        /// <param name="flagNum">The flag to check</param>
        public static bool IsUp(int flagVariable, int flagNum)
        {
            if (flagNum < 0 || flagNum > 31)
                throw new Exception("SFlags::Up - invalid flag number parameter value " + flagNum + ". Number from 0 to 31 expected.");
            return ((flagVariable & (1 << flagNum)) != 0);
        }
        
        /// <summary>
        /// Returns indices of flags set to 1 (up)
        /// </summary>
        /// <returns>The indices of ups.</returns>
        /// <param name="flagVariable">Flag variable.</param>
        public static int[] Ups(int flagVariable)
        {
            // Lists set bits from lowest to highest, for example 5 gives {0, 2}. Returns null
            // rather than an empty array when no bit is set.
            List<int> ups = null;
            
            for (int i = 0; i < 32; i++)
            {
                int val = 1 << i;
                if ((flagVariable & val) != 0)
                {
                    if (ups == null)
                        ups = new List<int>();
                    ups.Add(i);
                }
            }
            
            if (ups == null)
                return null;
            
            return ups.ToArray();
        }
        
        /// <summary>
        /// Mirror of Ups for zero bits. Returns null only when every bit is set, that is for -1.
        /// </summary>
        public static int[] Downs(int flagVariable)
        {
            List<int> downs = null;
            
            for (int i = 0; i < 32; i++)
            {
                int val = 1 << i;
                if ((flagVariable & val) == 0)
                {
                    if (downs == null)
                        downs = new List<int>();
                    downs.Add(i);
                }
            }
            
            if (downs == null)
                return null;
            
            return downs.ToArray();
        }
    }
}
