/*
 * Sliding and slide-jumps are built by patching the player's locomotion states, with all shared
 * state held in static fields of Slide_Manager. Running for a moment before crouching, or jumping,
 * arms a glide boost. Entering crouch at speed starts a glide, during which the input-velocity
 * prefix replaces the game's horizontal velocity with one that is pushed downhill by ground
 * raycasts and scaled by a decaying multiplier. Leaving crouch decides what the next jump gets.
 * The jump and fall postfixes then raise or shrink the airborne horizontal speed cap from the
 * recorded slide speed.
 */
using Gear;
using HarmonyLib;
using UnityEngine;

namespace APEX_Prisoners;

public static class Slide_Manager
{
    public static UnityEngine.Vector3 jump_end_hvec;

    /// <summary>
    /// Set when a run turns into a crouch after enough running, or by any jump not made from
    /// crouch. The first getSpeedMulti call of a glide consumes it, and crouch exit clears it.
    /// </summary>
    public static bool can_glide_boost = false;
    public static bool is_allowed = false;
    /// <summary>
    /// True from a fast crouch entry until the glide drops to crouch speed or crouch ends; while it
    /// is true the input-velocity prefix takes over horizontal movement.
    /// </summary>
    public static bool is_gliding = false;
    public static bool is_boost_gliding = false;
    public static bool stand_exit_check = false;
    public static bool can_glide = false;

    /// <summary>
    /// Set on crouch exit after a glide longer than 0.25 s; a crouch jump then becomes a slide
    /// jump, and every jump clears it.
    /// </summary>
    public static bool can_slide_jump = false;
    public static bool can_slide_jump_boost = false;

    /// <summary>
    /// start_slide_time measures the whole glide for the slide-jump decision, while start_slow_time
    /// is reset on every slope contact so the speed decay restarts there.
    /// </summary>
    public static float start_slide_time = 0f;
    public static float start_slow_time = 0f;
    /// <summary>
    /// Kept only for the crouch debug output.
    /// </summary>
    public static float glide_speedMulti = 1f;

    /// <summary>
    /// Airborne speed cap of the last slide jump or crouch fall; ordinary crouch jumps lower it by
    /// 3% each time, so repeated hops lose speed.
    /// </summary>
    public static float last_slide_jump_speed = 1f;
    /// <summary>
    /// Set by a boosted glide shorter than 0.25 s, so the next crouch jump skips the speed cap
    /// decay.
    /// </summary>
    public static bool hp_jump_lock = false;
    /// <summary>
    /// Removes the component of vector along PlaneNorm, projecting it onto that plane; PlaneNorm
    /// must be unit length. With normal (0.5, 0.866, 0) and PlaneNorm up, the result is (0.5, 0,
    /// 0), the downhill direction.
    /// </summary>
    public static UnityEngine.Vector3 VecCast(UnityEngine.Vector3 vector, UnityEngine.Vector3 PlaneNorm)
    {
        return vector + PlaneNorm * (UnityEngine.Vector3.Dot(vector, PlaneNorm) * -1f);
    }
    /// <summary>
    /// On the first call after a boost is armed, the multiplier is 1.52 + 0.14 × (runMoveSpeed −
    /// current speed), floored at 1. With runMoveSpeed 4 at speed 4 it gives 1.52, and at speed 8
    /// it gives 0.96, raised to 1. Later calls use 0.97 − (0.36·t)^3.2, where t is seconds since
    /// start_slow_time, floored at 0.9. That gives 0.97 at once and reaches the floor after about
    /// 1.2 s.
    /// </summary>
    public static float getSpeedMulti(Player.PlayerAgent client)
    {
        float rig_curr_m = client.Locomotion.HorizontalVelocity.magnitude;
        float target_svec_mul = 1f;
        if (can_glide_boost)
        {
            can_glide_boost = false;
            is_boost_gliding = true;
            start_slow_time = Clock.Time;
            float max = 1.52f;
            float multi = -0.14f;
            float add = max - client.PlayerData.runMoveSpeed * multi;
            target_svec_mul = rig_curr_m * multi + add;
            if (target_svec_mul < 1f)
                target_svec_mul = 1f;
        }
        else
        {
            float st = Clock.Time - start_slow_time;
            target_svec_mul = (float)-System.Math.Pow(st * 0.36f, 3.2f) + 0.97f;
            if (target_svec_mul < 0.9f)
                target_svec_mul = 0.9f;
        }

        glide_speedMulti = target_svec_mul;
        return target_svec_mul;
    }
    /// <summary>
    /// Returns a horizontal downhill push, or zero if no ray hits or the ground is flat and the
    /// last move was mostly horizontal. Rays start 0.2 above the feet: one straight down 0.8 long,
    /// then 0.5-long fallbacks 0.2 to the right and 0.2 to the left.
    /// </summary>
    public static UnityEngine.Vector3 getGroundVector(Player.PlayerAgent client)
    {
        UnityEngine.Vector3 newVec = new UnityEngine.Vector3(0, 0, 0);
        UnityEngine.Vector3 tem_pos = client.transform.position + UnityEngine.Vector3.up * 0.2f;
        bool check_f = Physics.Raycast(tem_pos, UnityEngine.Vector3.down, out RaycastHit newhit, 0.8f, LayerManager.MASK_DEFAULT);
        if (!check_f)
        {
            tem_pos += client.transform.right * 0.2f;
            check_f = Physics.Raycast(tem_pos, UnityEngine.Vector3.down, out newhit, 0.5f, LayerManager.MASK_DEFAULT);
        }
        if (!check_f)
        {
            tem_pos += client.transform.right * -0.4f;
            check_f = Physics.Raycast(tem_pos, UnityEngine.Vector3.down, out newhit, 0.5f, LayerManager.MASK_DEFAULT);
        }

        if (check_f)
        {
            UnityEngine.Vector3 tem_pos2 = new UnityEngine.Vector3(0, client.PlayerCharacterController.m_lastActualFixedMove[1], 0);
            // Vertical share of the last fixed-step move as a percentage: a step moving 1 down and
            // 4 across gives about 24.
            float upScale = tem_pos2.magnitude / client.PlayerCharacterController.m_lastActualFixedMove.magnitude * 100;

            UnityEngine.Vector3 ground_vec = newhit.normal;
            // The slope angle in degrees.
            float slope_angle = UnityEngine.Mathf.Acos(UnityEngine.Vector3.Dot(ground_vec, UnityEngine.Vector3.up)) * UnityEngine.Mathf.Rad2Deg;
            // A steep move over a hit reporting perfectly flat ground, such as a step edge, takes
            // the slope from three surrounding points instead.
            if (upScale > 17 && slope_angle == 0f)
            {
                ground_vec = GetTriangleNormal(client);
                slope_angle = UnityEngine.Mathf.Acos(UnityEngine.Vector3.Dot(ground_vec, UnityEngine.Vector3.up)) * UnityEngine.Mathf.Rad2Deg;
            }
            // Strength is the larger of slope/60 and upScale/102, clamped to 0.05–0.8. A 30° slope
            // gives 0.5, and upScale 20 gives about 0.2, so 0.5 is used.
            float tem_multi = slope_angle / 60;
            float tem_multi2 = upScale / 1.7f / 60;
            float last_multi = System.Math.Max(tem_multi, tem_multi2);
            last_multi = System.Math.Clamp(last_multi, 0.05f, 0.8f);
            if (slope_angle > 10 || upScale > 17)
            {
                UnityEngine.Vector3 mv_baseVec = VecCast(ground_vec, UnityEngine.Vector3.up).normalized;
                newVec = mv_baseVec * last_multi;
            }
        }
        return newVec;
    }
    /// <summary>
    /// Casts three 1.4-long rays from 0.4 above the player: 0.2 ahead, then 0.3 right and 0.2
    /// behind, then 0.3 left and 0.2 behind. It returns the normal of the triangle they hit, or
    /// straight up if any ray misses. That point order makes flat ground give an upward normal
    /// rather than a downward one.
    /// </summary>
    public static UnityEngine.Vector3 GetTriangleNormal(Player.PlayerAgent client)
    {
        UnityEngine.Vector3 res_newVec = new UnityEngine.Vector3(0, 1, 0);
        UnityEngine.Vector3 tem_pos = client.transform.position + UnityEngine.Vector3.up * 0.4f + client.transform.forward * 0.2f;
        bool check_f = Physics.Raycast(tem_pos, UnityEngine.Vector3.down, out RaycastHit newhit, 1.4f, LayerManager.MASK_DEFAULT);
        if (check_f)
        {
            UnityEngine.Vector3 p1 = newhit.point;
            tem_pos += client.transform.right * 0.3f - client.transform.forward * 0.4f;
            check_f = Physics.Raycast(tem_pos, UnityEngine.Vector3.down, out newhit, 1.4f, LayerManager.MASK_DEFAULT);
            if (check_f)
            {
                UnityEngine.Vector3 p2 = newhit.point;
                tem_pos -= client.transform.right * 0.6f;
                check_f = Physics.Raycast(tem_pos, UnityEngine.Vector3.down, out newhit, 1.4f, LayerManager.MASK_DEFAULT);
                if (check_f)
                {
                    UnityEngine.Vector3 p3 = newhit.point;
                    res_newVec = Cal_Normal_3D(p1, p2, p3);
                }
            }
        }
        return res_newVec.normalized;
    }
    /// <summary>
    /// Cross product (v2−v1)×(v3−v1), not normalized. For (0,0,0.2), (0.3,0,−0.2) and (−0.3,0,−0.2)
    /// it gives (0, 0.24, 0).
    /// </summary>
    public static UnityEngine.Vector3 Cal_Normal_3D(UnityEngine.Vector3 v1, UnityEngine.Vector3 v2, UnityEngine.Vector3 v3)
    {
        double A = (v2.y - v1.y) * (v3.z - v1.z) - (v2.z - v1.z) * (v3.y - v1.y);
        double B = (v2.z - v1.z) * (v3.x - v1.x) - (v2.x - v1.x) * (v3.z - v1.z);
        double C = (v2.x - v1.x) * (v3.y - v1.y) - (v2.y - v1.y) * (v3.x - v1.x);
        return new UnityEngine.Vector3((float)A, (float)B, (float)C);
    }
}

[HarmonyPatch(typeof(PLOC_Run))]
internal static class Patch_PLOC_Run
{
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Run.CommonEnter))]
    [HarmonyPostfix]
    public static void CommonEnter(PLOC_Run __instance)
    {
        if (Slide_Manager.is_allowed)
        {
            // Backdating the enter time by 0.2 s means the 0.5 s check in Update is met after only
            // 0.3 s of actual running.
            __instance.m_enterTime -= 0.2f;
        }
    }
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Run.Update))]
    [HarmonyPostfix]
    public static void Update(PLOC_Run __instance)
    {
        if (Slide_Manager.is_allowed)
        {
            // Acts only when the owner's state already reads Crouch during a run update, that is,
            // a run turning into a crouch. A run longer than the threshold arms both boosts, and a
            // shorter one disarms them.
            if (__instance.m_owner.Locomotion.m_currentStateEnum == Player.PlayerLocomotion.PLOC_State.Crouch)
            {
                if (Clock.Time - __instance.m_enterTime > 0.5f)
                {
                    Slide_Manager.can_glide_boost = true;
                    Slide_Manager.can_slide_jump_boost = true;
                }
                else
                {
                    Slide_Manager.can_glide_boost = false;
                    Slide_Manager.can_slide_jump_boost = false;

                }
            }
        }
    }
}

[HarmonyPatch(typeof(PLOC_Jump))]
internal static class Patch_PLOC_Jump
{
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Jump.Enter))]
    [HarmonyPostfix]
    public static void Enter(PLOC_Jump __instance)
    {
        if (Slide_Manager.is_allowed)
        {
            Logs.debugChat($"Jump from {__instance.m_owner.Locomotion.m_lastStateEnum}");
            // Only jumps out of crouch are altered; a jump from any other state just arms the
            // glide boost for a slide on landing.
            if (__instance.m_owner.Locomotion.m_lastStateEnum == Player.PlayerLocomotion.PLOC_State.Crouch)
            {
                if (Slide_Manager.can_slide_jump)
                {
                    if (Slide_Manager.can_slide_jump_boost)
                    {
                        // A boosted slide jump trades 20% of the upward speed for 30% more
                        // horizontal speed, and is guaranteed at least 1.3 × runMoveSpeed.
                        __instance.m_owner.Locomotion.VerticalVelocity *= 0.8f;

                        __instance.m_owner.Locomotion.HorizontalVelocity *= 1.3f;
                        if (__instance.m_owner.Locomotion.HorizontalVelocity.magnitude < __instance.m_owner.PlayerData.runMoveSpeed * 1.3f)
                            __instance.m_owner.Locomotion.HorizontalVelocity = __instance.m_owner.Locomotion.HorizontalVelocity.normalized * __instance.m_owner.PlayerData.runMoveSpeed * 1.3f;
                    }
                    Logs.debugChat($"Slide Jump!");
                    // The air cap follows the current horizontal speed within airMoveSpeed and 1.6
                    // × runMoveSpeed; with runMoveSpeed 4 the upper bound is 6.4.
                    __instance.m_maxHorizontalVelocity = UnityEngine.Mathf.Clamp(__instance.m_owner.Locomotion.HorizontalVelocity.magnitude, __instance.m_owner.PlayerData.airMoveSpeed, __instance.m_owner.PlayerData.runMoveSpeed * 1.6f);
                    Slide_Manager.last_slide_jump_speed = __instance.m_maxHorizontalVelocity;
                }
                else
                {
                    if (!Slide_Manager.hp_jump_lock)
                    {
                        float curr_spd = __instance.m_owner.Locomotion.HorizontalVelocity.magnitude;
                        if (curr_spd < Slide_Manager.last_slide_jump_speed)
                        {
                            Slide_Manager.last_slide_jump_speed = curr_spd;
                        }
                        // The Clamp always yields last × 0.97 here, because the cap is below that.
                        // With last 6 and cap 4, both become 5.82, and each further crouch hop
                        // loses another 3%.
                        if (__instance.m_maxHorizontalVelocity < Slide_Manager.last_slide_jump_speed * 0.97f)
                        {
                            Slide_Manager.last_slide_jump_speed = UnityEngine.Mathf.Clamp(Slide_Manager.last_slide_jump_speed, __instance.m_maxHorizontalVelocity, Slide_Manager.last_slide_jump_speed * 0.97f);
                            __instance.m_maxHorizontalVelocity = Slide_Manager.last_slide_jump_speed;
                        }
                    }
                }
            }
            else
            {
                Slide_Manager.can_glide_boost = true;
            }
            // These flags apply to a single jump only.
            Slide_Manager.can_slide_jump = false;
            Slide_Manager.can_slide_jump_boost = false;
            Slide_Manager.hp_jump_lock = false;


        }
    }
}

[HarmonyPatch(typeof(PLOC_Fall))]
internal static class Patch_PLOC_Fall
{
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Fall.Enter))]
    [HarmonyPostfix]
    public static void Enter(PLOC_Fall __instance)
    {
        if (Slide_Manager.is_allowed)
        {
            Logs.debugChat($"Fall from {__instance.m_owner.Locomotion.m_currentStateEnum}");
            // Sliding off a ledge keeps its speed in the air up to 2 × runMoveSpeed, and records
            // it so later crouch hops decay from it.
            if (__instance.m_owner.Locomotion.m_lastStateEnum == Player.PlayerLocomotion.PLOC_State.Crouch && __instance.m_owner.Locomotion.m_currentStateEnum == Player.PlayerLocomotion.PLOC_State.Fall)
            {
                __instance.m_maxHorizontalVelocity = UnityEngine.Mathf.Clamp(__instance.m_owner.Locomotion.HorizontalVelocity.magnitude, __instance.m_owner.PlayerData.airMoveSpeed, __instance.m_owner.PlayerData.runMoveSpeed * 2);
                Slide_Manager.last_slide_jump_speed = __instance.m_maxHorizontalVelocity;
            }
        }
    }
}

[HarmonyPatch(typeof(PLOC_Crouch))]
internal static class Patch_PLOC_Crouch
{
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Crouch.Enter))]
    [HarmonyPostfix]
    public static void Enter(PLOC_Crouch __instance)
    {
        if (Slide_Manager.is_allowed)
        {
            float rig_curr_m = __instance.m_owner.Locomotion.HorizontalVelocity.magnitude;
            // A glide starts if a boost is armed or speed is at least 1.1 × walkMoveSpeed; with
            // walkMoveSpeed 2 that is 2.2.
            if (Slide_Manager.can_glide_boost || rig_curr_m >= __instance.m_owner.PlayerData.walkMoveSpeed * 1.1f)
            {
                Slide_Manager.is_gliding = true;
                Slide_Manager.start_slide_time = Clock.Time;
                Slide_Manager.start_slow_time = Clock.Time;
            }
            // Slide-jump flags are cleared on entry so only a crouch exit can grant the next slide
            // jump.
            Slide_Manager.can_slide_jump = false;
            Slide_Manager.can_slide_jump_boost = false;


            Logs.debugChat($"start Crouch {Clock.Time},rig vec{rig_curr_m}");
        }
    }
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Crouch.Exit))]
    [HarmonyPostfix]
    public static void Exit(PLOC_Crouch __instance)
    {
        if (Slide_Manager.is_allowed)
        {
            if (Slide_Manager.is_gliding == true)
            {
                float last = Clock.Time - Slide_Manager.start_slide_time;
                Slide_Manager.can_slide_jump = false;
                Slide_Manager.hp_jump_lock = false;
                // The boosted jump stays armed only if this glide was actually boosted.
                if (!Slide_Manager.is_boost_gliding)
                {
                    Slide_Manager.can_slide_jump_boost = false;
                }
                // A glide over 0.25 s earns a slide jump. A shorter boosted one instead locks the
                // next crouch jump's cap from decaying.
                if (last > 0.25f)
                {
                    Slide_Manager.can_slide_jump = true;
                }
                else
                {
                    if (Slide_Manager.can_slide_jump_boost)
                        Slide_Manager.hp_jump_lock = true;
                }
            }

            Slide_Manager.is_gliding = false;
            Slide_Manager.is_boost_gliding = false;
            Slide_Manager.can_glide_boost = false;
            Logs.debugChat($"end Crouch {Clock.Time}");
        }
    }
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Crouch.FixedUpdate))]
    [HarmonyPostfix]
    public static void FixedUpdate(PLOC_Crouch __instance)
    {
        if (Slide_Manager.is_allowed)
        {
            // Computes values only for the debug chat line; movement is not changed here.
            float ver = __instance.m_owner.Locomotion.VerticalVelocity.magnitude;
            float hor = __instance.m_owner.Locomotion.HorizontalVelocity.magnitude;
            float vec = (__instance.m_owner.Locomotion.HorizontalVelocity + __instance.m_owner.Locomotion.VerticalVelocity).magnitude;
            float last = Clock.Time - Slide_Manager.start_slide_time;

            Logs.debugChat($"crouch {last}s {vec} V: {ver}, H:{hor} M:{Slide_Manager.glide_speedMulti}");
        }
    }
}
[HarmonyPatch(typeof(PLOC_Base))]
internal static class Patch_PLOC_Base
{
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Base.UpdateHorizontalVelocityOnGround))]
    [HarmonyPostfix]
    public static void UpdateHorizontalVelocityOnGround(PLOC_Base __instance, float moveSpeed)
    {
        if (Slide_Manager.is_allowed)
        {
            // When stand_exit_check is set, landing from a fall or jump into standing replaces the
            // horizontal velocity with jump_end_hvec.
            if (Slide_Manager.stand_exit_check)
            {
                if (__instance.m_owner.Locomotion.m_currentStateEnum == Player.PlayerLocomotion.PLOC_State.Stand)
                {
                    if (__instance.m_owner.Locomotion.m_lastStateEnum == Player.PlayerLocomotion.PLOC_State.Fall || __instance.m_owner.Locomotion.m_lastStateEnum == Player.PlayerLocomotion.PLOC_State.Jump)
                    {
                        __instance.m_owner.Locomotion.HorizontalVelocity = Slide_Manager.jump_end_hvec;
                    }
                }
            }
        }
    }
    [HarmonyWrapSafe]
    [HarmonyPatch(nameof(PLOC_Base.GetHorizontalVelocityFromInput))]
    [HarmonyPrefix]
    public static bool GetHorizontalVelocityFromInput(PLOC_Base __instance, out UnityEngine.Vector3 __result, float moveSpeed)
    {
        // Preset so __result is defined on every path; returning true lets the original method
        // compute its own value.
        __result = PLOC_Base.m_horVelInputCurrent;
        if (Slide_Manager.is_allowed)
        {
            if (Slide_Manager.is_gliding)
            {
                UnityEngine.Vector3 temp_svec = Slide_Manager.getGroundVector(__instance.m_owner);
                // Any downhill push resets the decay timer, so gliding down a slope keeps speed
                // instead of slowing.
                if (temp_svec.magnitude > 0)
                {
                    Slide_Manager.start_slow_time = Clock.Time;
                    __instance.m_owner.Locomotion.HorizontalVelocity += temp_svec;
                }
                float speed_multi = Slide_Manager.getSpeedMulti(__instance.m_owner);
                float target_mrho = (__instance.m_owner.Locomotion.HorizontalVelocity * speed_multi).magnitude;
                float min_m = __instance.m_owner.PlayerData.crouchMoveSpeed;
                
                UnityEngine.Vector3 actualMoveVector = __instance.m_owner.PlayerCharacterController.m_lastActualFixedMove * 30;
                float tempCheckM = actualMoveVector.magnitude;
                // The glide goes on only while both the scaled velocity and the last fixed-step
                // move times 30 exceed crouchMoveSpeed; otherwise it ends and normal crouch
                // movement resumes.
                if (target_mrho > min_m && tempCheckM > min_m)
                {
                    float slowMulti = __instance.m_owner.EnemyCollision.MoveSpeedModifier;
                    
                    // Applies the enemy-collision speed modifier: with modifier 1 the speed stays
                    // target_mrho, and with 0.5 and a target of 6 it becomes 3.
                    float clamp_all = UnityEngine.Mathf.Clamp(target_mrho, __instance.m_owner.PlayerData.crouchMoveSpeed, target_mrho * slowMulti);

                    // The direction blends the current velocity with 10% of the direction actually
                    // moved, then is rescaled to clamp_all. The slide thus bends slightly toward
                    // where the body went, such as along a wall.
                    PLOC_Base.m_horVelInputCurrent = __instance.m_owner.Locomotion.HorizontalVelocity.normalized * clamp_all;
                    actualMoveVector[1] = 0;
                    UnityEngine.Vector3 actualMoveDir = actualMoveVector.normalized;
                    PLOC_Base.m_horVelInputCurrent += actualMoveDir * clamp_all * 0.1f;
                    PLOC_Base.m_horVelInputCurrent = PLOC_Base.m_horVelInputCurrent.normalized * clamp_all;
                    __result = PLOC_Base.m_horVelInputCurrent;
                    // Returning false skips the game's input-based velocity, so steering input
                    // does not act during a glide.
                    return false;
                }
                else
                {
                    Slide_Manager.is_gliding = false;
                    Slide_Manager.is_boost_gliding = false;
                }
            }
            
        }
        return true;
    }
}

[HarmonyPatch(typeof(Player.PlayerLocomotion), nameof(Player.PlayerLocomotion.ChangeState))]
internal static class Patch_PlayerLocomotionChangeState
{
    [HarmonyWrapSafe]
    public static void Prefix(Player.PlayerLocomotion __instance, Player.PlayerLocomotion.PLOC_State state)
    {
        // Logs every locomotion state change to debug chat, before the change takes effect.
        Logs.debugChat($"{__instance.m_lastStateEnum} => {state}");
    }
}
