// Stand-in for the Unity engine: a plain MonoBehaviour and the two Mathf calls the plug-in makes.
using System;

namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public static class Mathf
    {
        public static float Floor(float f) => MathF.Floor(f);

        public static float Pow(float f, float p) => MathF.Pow(f, p);
    }
}
