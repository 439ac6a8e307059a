/*
 * Lets the local player keep running while reloading. Around CanReloadCurrent, the running flag is
 * cleared so the check sees a walking player, then restored from the first-person item holder's
 * run state. During a run's FixedUpdate, the speed scale is cut to 75% while the wielded item is
 * reloading, then put back.
 */
using HarmonyLib;
using Gear;

namespace APEX_Prisoners;

public static class RunReload_Manager
{
    public static bool can_glide_boost = false;
    public static bool is_allowed = false;
    public static float last_speedScale = 1f;
    public static bool last_reloadState = false;
}

[HarmonyPatch(typeof(PlayerInventoryBase))]
internal static class Patch_PlayerInventoryBase
{
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PlayerInventoryBase.CanReloadCurrent))]
    [HarmonyPrefix]
    public static void CanReloadCurrent_prefix(PlayerInventoryBase __instance)
    {
        //force walk when reloading
        if (RunReload_Manager.is_allowed)
        {
            // Only the locally owned player's running flag is changed; the postfix restores it
            // after the check.
            if (__instance.Owner.IsLocallyOwned)
            {
                __instance.Owner.Locomotion.IsRunning = false;
            }
        }
    }

    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PlayerInventoryBase.CanReloadCurrent))]
    [HarmonyPostfix]
    public static void CanReloadCurrent_postfix(PlayerInventoryBase __instance)
    {
        //resume run state when finish reloading
        if (RunReload_Manager.is_allowed)
        {
            if (__instance.Owner.IsLocallyOwned && __instance.Owner.FPItemHolder != null)
            {
                __instance.Owner.Locomotion.IsRunning = __instance.Owner.FPItemHolder.IsRunning;
            }
        }
    }
}

[HarmonyPatch(typeof(PLOC_Run))]
internal static class Patch_PLOC_Run_FixedUpdate
{
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Run.FixedUpdate))]
    [HarmonyPrefix]
    public static void FixedUpdate_prefix(PLOC_Run __instance)
    {
        // Saved on every fixed step, even when disabled, so the postfix restores exactly the value
        // the game had before the cut.
        RunReload_Manager.last_speedScale = __instance.m_speedScale;
        //reduce run speed when reloading
        if (RunReload_Manager.is_allowed)
        {
            if (__instance.m_owner.FPItemHolder.WieldedItem != null && __instance.m_owner.FPItemHolder.WieldedItem.IsReloading)
            {
                // A scale of 1 becomes 0.75 for this step of the original FixedUpdate.
                __instance.m_speedScale *= 0.75f;
            }
        }
    }

    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Run.FixedUpdate))]
    [HarmonyPostfix]
    public static void FixedUpdate_postfix(PLOC_Run __instance)
    {
        //restore run speed
        if (RunReload_Manager.is_allowed)
        {
            if (__instance.m_owner.FPItemHolder.WieldedItem != null && __instance.m_owner.FPItemHolder.WieldedItem.IsReloading)
            {
                // Restoring the saved scale stops the cut compounding each step, which would give
                // 0.75, 0.5625 and so on.
                __instance.m_speedScale = RunReload_Manager.last_speedScale;
            }
        }
    }
}
