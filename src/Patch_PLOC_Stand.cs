/*
 * Harmony hooks on the standing locomotion state that adjust the wielded item's reloading flag and
 * track stand entry for sliding. Around each Update, when run-reload is allowed and an item is
 * wielded, the prefix saves and clears IsReloading and the postfix restores it. Enter raises a
 * flag that every Update postfix lowers, and Exit reads it.
 */
using Agents;
using HarmonyLib;

namespace APEX_Prisoners
{
    [HarmonyPatch(typeof(PLOC_Stand))]
    internal static class Patch_PLOC_Stand
    {
        [HarmonyPatch(nameof(PLOC_Stand.Update))]
        [HarmonyPrefix]
        [HarmonyWrapSafe]
        public static void Update_prefix(PLOC_Stand __instance)
        {
            if (RunReload_Manager.is_allowed &&
                __instance.m_owner.FPItemHolder.WieldedItem != null)
            {
                // The postfix writes this saved value back, so the cleared flag lasts only through
                // the original Update.
                RunReload_Manager.last_reloadState =
                    __instance.m_owner.FPItemHolder.WieldedItem.IsReloading;

                __instance.m_owner.FPItemHolder.WieldedItem.IsReloading = false;
            }
        }

        [HarmonyPatch(nameof(PLOC_Stand.Update))]
        [HarmonyPostfix]
        [HarmonyWrapSafe]
        public static void Update_postfix(PLOC_Stand __instance)
        {
            if (RunReload_Manager.is_allowed &&
                __instance.m_owner.FPItemHolder.WieldedItem != null)
            {
                __instance.m_owner.FPItemHolder.WieldedItem.IsReloading =
                    RunReload_Manager.last_reloadState;
            }

            // Cleared after every Update, so Exit sees true only if no Update ran since Enter.
            Slide_Manager.stand_exit_check = false;
        }

        [HarmonyPatch(nameof(PLOC_Stand.Enter))]
        [HarmonyPostfix]
        [HarmonyWrapSafe]
        public static void Enter(PLOC_Stand __instance)
        {
            Slide_Manager.stand_exit_check = true;
            // Stores the horizontal velocity at the moment of entering the stand state.
            Slide_Manager.jump_end_hvec = __instance.m_owner.Locomotion.HorizontalVelocity;
        }

        [HarmonyPatch(nameof(PLOC_Stand.Exit))]
        [HarmonyPostfix]
        [HarmonyWrapSafe]
        public static void Exit(PLOC_Stand __instance)
        {
            if (Slide_Manager.is_allowed)
            {
                // After a stand that lasted at least one Update, glide boosting is turned off.
                if (!Slide_Manager.stand_exit_check)
                {
                    Slide_Manager.can_glide_boost = false;
                }
            }

            // Logged on every Exit, whether or not sliding is allowed.
            Logs.debugChat($"Stand Exit to {__instance.m_owner.Locomotion.m_currentStateEnum}");
        }
    }
}
