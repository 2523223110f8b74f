using System;
using UnityEngine;

/// <summary>
/// Helper class for a Vector3 using compact floats, to cut down on bandwidth use
/// when transmitting small Vectors over SmartFox.  This implementation does not provide
/// the full interface of the struct.
/// </summary>
namespace ElriNex
{
    [Serializable]
    public struct SmallVector3
    {
        public SmallFloat x;
        public SmallFloat y;
        public SmallFloat z;
        public SmallVector3(float x, float y, float z)
        {
            this.x = (SmallFloat) x;
            this.y = (SmallFloat) y;
            this.z = (SmallFloat) z;
        }
        
        public static explicit operator Vector3(SmallVector3 sv)
        {
            return new Vector3((float) sv.x, (float) sv.y, (float) sv.z);
        }
        
        /// <summary>
        /// Each component is narrowed to SmallFloat, so converting back to Vector3 may not
        /// reproduce v exactly.
        /// </summary>
        public static explicit operator SmallVector3(Vector3 v)
        {
            return new SmallVector3(v.x, v.y, v.z);
        }
    }
}
