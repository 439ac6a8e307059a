/*
 * Static state shared by the recoil prefix and postfix: the weapon's recoil ranges as saved before
 * the prefix alters them, and the aiming flag with accumulated pitch and yaw that the prefix reads
 * to decide how far to shrink recoil.
 */
using System.Collections.Generic;
using UnityEngine;

namespace APEX_Prisoners
{
    internal static class Internal_Val
    {
        public static Vector2 recoilDir;

        public static float verticalScale_min;
        public static float verticalScale_max;
        public static float horizontalScale_min;
        public static float horizontalScale_max;
        public static float power_min;
        public static float power_max;

        //internal data
        public static float last_yaw;
        public static float last_pitch;


        public static bool is_aiming = false;
        public static float total_pitch = 0;
        public static float total_yaw = 0;
        public static float tem_spread = 0;

        public static Dictionary<float, float> mouse_pitch = new();
        public static Dictionary<float, float> mouse_yaw = new();
    }
}
