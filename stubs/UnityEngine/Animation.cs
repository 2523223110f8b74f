// Stand-in for Unity's animation: Animator (nothing blends), AnimatorClipInfo, AnimationClip, AnimationCurve with real Hermite evaluation.
using System;

namespace UnityEngine
{
    public class AnimationClip : Object { }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; private set; }
        public float weight { get; private set; }
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Stores nothing; Unity sets the named parameter on the controller.
        /// </summary>
        public void SetBool(string name, bool value) { }
        /// <summary>
        /// Always empty, as if no clip played; Unity returns the clips of the layer's current
        /// state.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] keyArray = new Keyframe[0];
        public Keyframe[] keys { get { return keyArray; } set { keyArray = value ?? new Keyframe[0]; Array.Sort(keyArray, (a, b) => a.time.CompareTo(b.time)); } }

        // Clamped outside the keys, cubic Hermite between them (an infinite tangent holds the left value).
        public float Evaluate(float time)
        {
            if (keyArray.Length == 0) return 0f;
            if (time <= keyArray[0].time) return keyArray[0].value;
            for (int i = 1; i < keyArray.Length; i++)
            {
                Keyframe k0 = keyArray[i - 1], k1 = keyArray[i];
                if (time > k1.time) continue;
                float dt = k1.time - k0.time;
                if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
                float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                    + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
            }
            return keyArray[keyArray.Length - 1].value;
        }
    }
}
