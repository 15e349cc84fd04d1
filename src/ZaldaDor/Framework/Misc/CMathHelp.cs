using UnityEngine;

namespace ZaldaDor.Framework.Misc
{
    public class CMathHelp
    {
        /// <summary>
        /// Goes min -> max -> min as t goes 0 -> 0.5 -> 1; t outside 0..1 is clamped.
        /// </summary>
        public static float GetPingPong(float min, float max, float t)
        {
            float f = 1.0f - Mathf.Abs(Mathf.Clamp01(t) * 2.0f - 1.0f);
            return min + (max - min) * f;
        }
    }
}
