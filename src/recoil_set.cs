/*
 * Recoil is reduced for aimed shots according to recent mouse movement. Each mouse-look update
 * records absolute pitch and yaw input keyed by Clock.Time and drops entries older than 0.1 s. An
 * aimed, locally owned Fire sums the last 0.07 s, marks the shot and clears the history. The
 * ApplyRecoil prefix saves the weapon's recoil ranges, overwrites them with one reduced value, and
 * the postfix restores them. The edit therefore lasts a single ApplyRecoil call.
 */
using System.Collections.Generic;
using Gear;
using HarmonyLib;

namespace APEX_Prisoners;

public static class Recoil_Manager
{

    /// <summary>
    /// Set by the Fire prefix and cleared at the end of every enabled ApplyRecoil prefix, so it
    /// covers one shot.
    /// </summary>
    public static bool is_aiming = false;
    public static bool is_allowed = false;

    /// <summary>
    /// Saved copies of the recoil data's ranges, written back by the ApplyRecoil postfix.
    /// </summary>
    public static float verticalScale_min;
    public static float verticalScale_max;
    public static float horizontalScale_min;
    public static float horizontalScale_max;
    public static float power_min;
    public static float power_max;

    public static float last_yaw;
    public static float last_pitch;
    public static float total_pitch = 0f;
    public static float total_yaw = 0f;
    public static float tem_spread = 0f;
    /// <summary>
    /// Both dictionaries share the same time keys; two updates at the same Clock.Time overwrite one
    /// entry.
    /// </summary>
    public static Dictionary<float, float> mouse_pitch = new Dictionary<float, float>();
    public static Dictionary<float, float> mouse_yaw = new Dictionary<float, float>();
}

[HarmonyPatch(typeof(BulletWeapon), nameof(BulletWeapon.Fire))]
internal static class Patch_BulletWeaponFire
{
    [HarmonyWrapSafe]
    public static void Prefix(BulletWeapon __instance)
    {
        if (Recoil_Manager.is_allowed)
        {
            if (__instance.FPItemHolder.ItemAimTrigger && __instance.Owner.IsLocallyOwned)
            {
                Recoil_Manager.is_aiming = true;
                Recoil_Manager.total_yaw = 0;
                Recoil_Manager.total_pitch = 0;
                // Only pitch keys are walked, and yaw is read with the same key because both are
                // always written together.
                foreach (var key in Recoil_Manager.mouse_pitch.Keys)
                {
                    if (key >= Clock.Time - 0.07f)
                    {
                        Recoil_Manager.total_yaw += Recoil_Manager.mouse_yaw[key];
                        Recoil_Manager.total_pitch += Recoil_Manager.mouse_pitch[key];
                    }
                }
                Recoil_Manager.mouse_pitch.Clear();
                Recoil_Manager.mouse_yaw.Clear();
            }
        }
    }
}

[HarmonyPatch(typeof(LookCameraController), nameof(LookCameraController.MouseLookUpdate))]
internal static class Patch_LookCameraControllerMouseLookUpdate
{
    //Mouse data (dictionary)
    [HarmonyWrapSafe]
    public static void Postfix(LookCameraController __instance)
    {
        if (Recoil_Manager.mouse_pitch.Count > 0)
        {
            // The keys are copied first, because removing entries while enumerating Keys directly
            // would throw.
            var keys = new List<float>(Recoil_Manager.mouse_pitch.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                float key = keys[i];
                if (key + 0.1f < Clock.Time)
                {
                    Recoil_Manager.mouse_pitch.Remove(key);
                    Recoil_Manager.mouse_yaw.Remove(key);
                }
            }
        }
        // Absolute values, so movement in either direction counts; the signed values are kept
        // separately in last_pitch and last_yaw.
        Recoil_Manager.mouse_pitch[Clock.Time] = System.Math.Abs(__instance.m_lookInputMouse.y);
        Recoil_Manager.mouse_yaw[Clock.Time] = System.Math.Abs(__instance.m_lookInputMouse.x);

        Recoil_Manager.last_pitch = __instance.m_lookInputMouse.y;
        Recoil_Manager.last_yaw = __instance.m_lookInputMouse.x;
    }
}

[HarmonyPatch(typeof(FPS_RecoilSystem))]
internal static class Patch_FPS_RecoilSystem
{
    //Load the original recoil parameters
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(FPS_RecoilSystem.ApplyRecoil))]
    [HarmonyPrefix]
    public static bool ApplyRecoil_prefix(FPS_RecoilSystem __instance, UnityEngine.Vector2 __result, bool resetSimilarity, GameData.RecoilDataBlock recoilData)
    {
        if (Recoil_Manager.is_allowed)
        {
            //Load Min and Max to prevent changing the gun parameters
            Recoil_Manager.horizontalScale_min = recoilData.horizontalScale.Min;
            Recoil_Manager.horizontalScale_max = recoilData.horizontalScale.Max;
            Recoil_Manager.verticalScale_min = recoilData.verticalScale.Min;
            Recoil_Manager.verticalScale_max = recoilData.verticalScale.Max;
            Recoil_Manager.power_min = recoilData.power.Min;
            Recoil_Manager.power_max = recoilData.power.Max;
            //if player is aiming with the mouse
            if (Recoil_Manager.is_aiming)
            {
                //Roll the dice to determine which direction the gun recoils to and how hard it recoils
                UnityEngine.Vector2 target_vec = new UnityEngine.Vector2(recoilData.verticalScale.GetRandom(), recoilData.horizontalScale.GetRandom());
                float rec_multi = recoilData.power.GetRandom();
                //normalize first, then apply the strength of the recoil to its length
                target_vec.Normalize();
                target_vec = target_vec * rec_multi;

                Logs.debugChat($"V:{target_vec.x}, H:{target_vec.y} ");

                //Calculate how much the player is looking up/down by now.
                float k_pitch = 1f;
                float k_H = 1f;
                // Recent pitch while pitch input is still nonzero halves vertical recoil. A pitch
                // total above 0.26 shrinks horizontal recoil: a total of 0.4 with H 1.6 gives 1 −
                // 0.4/6.4 = 0.9375, floored at 0.3.
                if (Recoil_Manager.total_pitch > 0.0001f)
                {
                    if (System.Math.Abs(Recoil_Manager.last_pitch) > 0.001f)
                        k_pitch = 0.5f;
                    if (Recoil_Manager.total_pitch > 0.26f)
                    {
                        k_H = 1 - Recoil_Manager.total_pitch / (System.Math.Abs(target_vec.y) * 4);
                        if (k_H <= 0.3f)
                            k_H = 0.3f;
                        Logs.debugChat($"pitch:[{Recoil_Manager.last_pitch}]{Recoil_Manager.total_pitch} => H:{target_vec.y}, multi:{k_H} ");
                    }
                }
                float k_yaw = 1f;
                float k_V = 1f;
                // Yaw works crosswise: ongoing yaw halves horizontal recoil. A yaw total above
                // 0.26 shrinks vertical recoil: 0.6 with V 1.2 gives 0.5, floored at 0.2.
                if (Recoil_Manager.total_yaw > 0.001f)
                {
                    if (System.Math.Abs(Recoil_Manager.last_yaw) > 0.0001f)
                        k_yaw = 0.5f;
                    if (Recoil_Manager.total_yaw > 0.26f)
                    {
                        k_V = 1 - Recoil_Manager.total_yaw / System.Math.Abs(target_vec.x);
                        if (k_V <= 0.2f)
                            k_V = 0.2f;
                        Logs.debugChat($"YAW:[{Recoil_Manager.last_yaw}]{Recoil_Manager.total_yaw} => V:{target_vec.x}, multi:{k_V}");
                    }
                }
                //apply calculated recoil multipliers here
                target_vec.x *= k_pitch * k_V;
                target_vec.y *= k_H * k_yaw;

                //Place the calculated values back into the original recoilData
                recoilData.horizontalScale.Min = target_vec.y;
                recoilData.horizontalScale.Max = target_vec.y;
                recoilData.verticalScale.Min = target_vec.x;
                recoilData.verticalScale.Max = target_vec.x;
                float target_pow = target_vec.magnitude;
                recoilData.power.Min = target_pow;
                recoilData.power.Max = target_pow;
            }
            Recoil_Manager.is_aiming = false;
        }
        // The original ApplyRecoil then runs with the edited data.
        return true;//let the function run
    }

    //Restore the original value before subsequent code (e.g. animation) gets a hold of it
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(FPS_RecoilSystem.ApplyRecoil))]
    [HarmonyPostfix]
    public static void ApplyRecoil_postfix(FPS_RecoilSystem __instance, UnityEngine.Vector2 __result, bool resetSimilarity, GameData.RecoilDataBlock recoilData)
    {
        if (Recoil_Manager.is_allowed)
        {
            // Runs after every enabled call, aimed or not, writing back the ranges saved by the
            // prefix.
            recoilData.horizontalScale.Min = Recoil_Manager.horizontalScale_min;
            recoilData.horizontalScale.Max = Recoil_Manager.horizontalScale_max;
            recoilData.verticalScale.Min = Recoil_Manager.verticalScale_min;
            recoilData.verticalScale.Max = Recoil_Manager.verticalScale_max;
            recoilData.power.Min = Recoil_Manager.power_min;
            recoilData.power.Max = Recoil_Manager.power_max;
        }
    }
}
