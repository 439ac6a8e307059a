/*
 * A Harmony prefix that replaces horizontal input velocity during a slide. It adds a ground vector
 * to the player's velocity and scales it. If both that speed and the last real movement exceed
 * crouch speed, it returns a clamped velocity and skips the original method; otherwise it ends
 * gliding.
 */
using HarmonyLib;
using Player;
using SNetwork;
using UnityEngine;

namespace APEX_Prisoners {

  // From another version: kept but not registered with Harmony, since
  // Patch_PLOC_Base.GetHorizontalVelocityFromInput in PPLog_Jump.cs holds its place.
  internal static class Patch_PLOC_Base_GetHorizontalVelocityFromInput {

    [HarmonyWrapSafe]
    public static bool Prefix(PLOC_Base __instance, out Vector3 __result, float moveSpeed) {
      // Preset so the out parameter is assigned on every return path.
      __result = PLOC_Base.m_horVelInputCurrent;
      if (Slide_Manager.is_allowed && Slide_Manager.is_gliding) {
        Vector3 ground_vector = Slide_Manager.getGroundVector(__instance.m_owner);
        if (ground_vector.magnitude > 0f) {
          Slide_Manager.start_slow_time = Clock.Time;
          __instance.m_owner.Locomotion.HorizontalVelocity += ground_vector;
        }
        float speed_multi = Slide_Manager.getSpeedMulti(__instance.m_owner);
        float velocity = (__instance.m_owner.Locomotion.HorizontalVelocity * speed_multi).magnitude;
        float crouchMoveSpeed = __instance.m_owner.PlayerData.crouchMoveSpeed;
        // For example, a last fixed move of length 0.1 gives 3, which is compared with crouch
        // speed below.
        float actualMove = __instance.m_owner.PlayerCharacterController.m_lastActualFixedMove.magnitude * 30f;
        if (velocity > crouchMoveSpeed && actualMove > crouchMoveSpeed) {
          float MoveSpeedMod = __instance.m_owner.EnemyCollision.MoveSpeedModifier;
          // With velocity 5, crouch speed 2 and modifier 0.5, the upper bound is 2.5, so the clamp
          // gives 2.5; a modifier of 1 keeps 5.
          float clamp = Mathf.Clamp(velocity, __instance.m_owner.PlayerData.crouchMoveSpeed, (velocity * MoveSpeedMod));
          PLOC_Base.m_horVelInputCurrent = __instance.m_owner.Locomotion.HorizontalVelocity.normalized * clamp;
          __result = PLOC_Base.m_horVelInputCurrent;
          return false;
        }
        // Too slow, so both glide flags clear and returning true lets the original compute
        // velocity.
        Slide_Manager.is_gliding = false;
        Slide_Manager.is_boost_gliding = false;
      }
      return true;
    }
  }
}
