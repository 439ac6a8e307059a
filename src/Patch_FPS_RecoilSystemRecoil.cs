/*
 * Shrinks recoil for the locally owned camera by rewriting a shared RecoilDataBlock around the
 * recoil call. The prefix saves its ranges into Internal_Val. While aiming, it collapses each
 * range to one rolled value scaled down by total_pitch and total_yaw. The postfix writes the saved
 * ranges back, so the two must pair on each call.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace APEX_Prisoners
{
    // From another version: kept but not registered with Harmony, since Patch_FPS_RecoilSystem in
    // recoil_set.cs holds its place.
    internal static class Patch_FPS_RecoilSystemRecoil
    {
        [HarmonyWrapSafe]
        public static bool Prefix(FPS_RecoilSystem __instance, Vector2 __result, bool resetSimilarity, GameData.RecoilDataBlock recoilData)

        {

            // Remote players' cameras are skipped, so their recoil data is neither saved nor
            // changed.
            if (__instance.m_fpsCamera.m_owner.IsLocallyOwned)
            {
                // These values are saved before any write below, because the postfix restores
                // exactly what is stored here.
                Internal_Val.horizontalScale_min = recoilData.horizontalScale.Min;
                Internal_Val.horizontalScale_max = recoilData.horizontalScale.Max;
                Internal_Val.verticalScale_min = recoilData.verticalScale.Min;
                Internal_Val.verticalScale_max = recoilData.verticalScale.Max;
                Internal_Val.power_min = recoilData.power.Min;
                Internal_Val.power_max = recoilData.power.Max;

                if (Internal_Val.is_aiming == true)
                {
                    float v1 = recoilData.verticalScale.GetRandom();
                    float v2 = recoilData.horizontalScale.GetRandom();
                    float power = recoilData.power.GetRandom();

                    // tem_val is the rolled direction normalized and then scaled to the rolled
                    // power, so neither of its components exceeds power in magnitude.
                    Vector2 val = new Vector2(v1, v2);
                    Vector2 tem_val = val;
                    tem_val.Normalize();
                    tem_val *= power;

                    float factor_spread = 1;
                    // Setting Min and Max to the same rolled value collapses each range to a
                    // single point.
                    recoilData.horizontalScale.Min = val.y;
                    recoilData.horizontalScale.Max = val.y;
                    recoilData.verticalScale.Min = val.x;
                    recoilData.verticalScale.Max = val.x;

                    if (Internal_Val.total_pitch > 0.001f)
                    {
                        recoilData.verticalScale.Min = recoilData.verticalScale.Min * 0.1f;
                        recoilData.verticalScale.Max = recoilData.verticalScale.Max * 0.1f;
                        factor_spread = 0.7f;
                    }
                    float factor_hs = 1;
                    if (Internal_Val.total_pitch > 0.01f)
                    {
                        // Example: total_pitch 0.5 and tem_val.y 0.5 give 1 - 0.5/1.0 = 0.5. A
                        // zero tem_val.y divides to infinity, and the clamp below then leaves
                        // 0.01.
                        factor_hs = 1 - (Internal_Val.total_pitch / (Math.Abs(tem_val.y) * 2));
                        if (factor_hs <= 0.01f)
                        {
                            factor_hs = 0.01f;
                        }
                        recoilData.horizontalScale.Min = recoilData.horizontalScale.Min * factor_hs;
                        recoilData.horizontalScale.Max = recoilData.horizontalScale.Max * factor_hs;

                    }
                    float factor_vs2 = 1;

                    if (Internal_Val.total_yaw > 0.26f)
                    {

                        // Example: total_yaw 0.3 and tem_val.x 1.0 give 1 - 0.3/0.5 = 0.4. That
                        // value also replaces the 0.7 spread factor set above.
                        factor_vs2 = 1 - (Internal_Val.total_yaw / (Math.Abs(tem_val.x) * 0.5f));
                        if (factor_vs2 <= 0.1f)
                        {
                            factor_vs2 = 0.1f;
                        }
                        recoilData.verticalScale.Min = recoilData.verticalScale.Min * factor_vs2;
                        recoilData.verticalScale.Max = recoilData.verticalScale.Max * factor_vs2;
                        factor_spread = factor_vs2;
                        if (factor_spread < 0.2f)
                        {
                            factor_spread = 0.2f;
                        }
                    }

                    // The rolled power is scaled here, not the stored range, so the collapsed
                    // power ends up between 0.2 and 1 times the roll.
                    recoilData.power.Min = power * factor_spread;
                    recoilData.power.Max = power * factor_spread;
                }
                // The flag is cleared on every local call, whether or not aiming was set, so the
                // reduction applies only to the next call after it is set.
                Internal_Val.is_aiming = false;
            }
            // Returning true lets the original recoil method run with the altered block.
            return true;
        }
    }

    // From another version, like the prefix above: kept but not registered.
    internal static class Patch_FPS_RecoilSystemRecoilPost
    {
        [HarmonyWrapSafe]
        public static void Postfix(FPS_RecoilSystem __instance, Vector2 __result, bool resetSimilarity, GameData.RecoilDataBlock recoilData)

        {

            if (__instance.m_fpsCamera.m_owner.IsLocallyOwned)
            {
                // Restores the ranges the prefix saved, undoing its edits to the shared block.
                recoilData.horizontalScale.Min = Internal_Val.horizontalScale_min;
                recoilData.horizontalScale.Max = Internal_Val.horizontalScale_max;
                recoilData.verticalScale.Min = Internal_Val.verticalScale_min;
                recoilData.verticalScale.Max = Internal_Val.verticalScale_max;

                recoilData.power.Min = Internal_Val.power_min;
                recoilData.power.Max = Internal_Val.power_max;

            }
        }
    }
}
