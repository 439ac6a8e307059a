// Stand-in for the game's player locomotion, which cannot be had here: one state object per state,
// ground movement with the forward key held, and the jump's and fall's air-speed cap. Each state
// declares its own copy of each method that a patch hooks on it, so that the patch hooks that state
// alone; the hooked methods are kept out of inlining, so that a patch reaches every call.
using System;
using System.Runtime.CompilerServices;
using Player;
using UnityEngine;

public class PLOC_Base
{
    /// <summary>The velocity that the input asked for in the last ground step.</summary>
    public static Vector3 m_horVelInputCurrent;

    public PlayerAgent m_owner;

    public PLOC_Base(PlayerAgent owner) { m_owner = owner; }

    public virtual void Enter() { }
    public virtual void Exit() { }
    public virtual void Update() { }
    public virtual void FixedUpdate() { }

    /// <summary>Moves at the input's velocity and records the step actually moved (30 fixed steps a second).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHorizontalVelocityOnGround(float moveSpeed)
    {
        m_owner.Locomotion.HorizontalVelocity = GetHorizontalVelocityFromInput(moveSpeed);
        m_owner.PlayerCharacterController.m_lastActualFixedMove = m_owner.Locomotion.HorizontalVelocity / 30f;
    }

    /// <summary>The player presses forward.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetHorizontalVelocityFromInput(float moveSpeed)
    {
        m_horVelInputCurrent = m_owner.transform.forward * moveSpeed;
        return m_horVelInputCurrent;
    }
}

public class PLOC_Stand : PLOC_Base
{
    public PLOC_Stand(PlayerAgent owner) : base(owner) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Enter() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Exit() { }

    /// <summary>The run key starts a run, unless the wielded item is reloading.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        var item = m_owner.FPItemHolder.WieldedItem;
        if (m_owner.Locomotion.RunKey && !(item != null && item.IsReloading))
            m_owner.Locomotion.ChangeState(PlayerLocomotion.PLOC_State.Run);
    }

    public override void FixedUpdate() => UpdateHorizontalVelocityOnGround(m_owner.PlayerData.walkMoveSpeed);
}

public class PLOC_Run : PLOC_Base
{
    public float m_enterTime;
    public float m_speedScale = 1f;

    public PLOC_Run(PlayerAgent owner) : base(owner) { }

    public override void Enter()
    {
        m_owner.Locomotion.IsRunning = true;
        CommonEnter();
    }

    public override void Exit() => m_owner.Locomotion.IsRunning = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CommonEnter() => m_enterTime = Clock.Time;

    /// <summary>The crouch key changes a run to a crouch.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Update()
    {
        if (m_owner.Locomotion.CrouchKey)
            m_owner.Locomotion.ChangeState(PlayerLocomotion.PLOC_State.Crouch);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void FixedUpdate() => UpdateHorizontalVelocityOnGround(m_owner.PlayerData.runMoveSpeed * m_speedScale);
}

public class PLOC_Crouch : PLOC_Base
{
    public PLOC_Crouch(PlayerAgent owner) : base(owner) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Enter() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Exit() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void FixedUpdate() => UpdateHorizontalVelocityOnGround(m_owner.PlayerData.crouchMoveSpeed);
}

public class PLOC_Jump : PLOC_Base
{
    /// <summary>The air-speed cap.</summary>
    public float m_maxHorizontalVelocity;

    public PLOC_Jump(PlayerAgent owner) : base(owner) { }

    /// <summary>The take-off: an upward velocity, and the cap at the horizontal speed, never below air speed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Enter()
    {
        m_owner.Locomotion.VerticalVelocity = Vector3.up * 5f;
        m_maxHorizontalVelocity = Math.Max(m_owner.Locomotion.HorizontalVelocity.magnitude, m_owner.PlayerData.airMoveSpeed);
    }
}

public class PLOC_Fall : PLOC_Base
{
    /// <summary>The air-speed cap.</summary>
    public float m_maxHorizontalVelocity;

    public PLOC_Fall(PlayerAgent owner) : base(owner) { }

    /// <summary>Leaving the ground: the cap at the horizontal speed, never below air speed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Enter()
    {
        m_maxHorizontalVelocity = Math.Max(m_owner.Locomotion.HorizontalVelocity.magnitude, m_owner.PlayerData.airMoveSpeed);
    }
}

namespace Player
{
    public class PlayerLocomotion
    {
        public enum PLOC_State { Stand, Crouch, Run, Jump, Fall }

        public PLOC_State m_currentStateEnum;
        public PLOC_State m_lastStateEnum;
        public Vector3 HorizontalVelocity;
        public Vector3 VerticalVelocity;
        public bool IsRunning;
        /// <summary>The run and crouch keys, held or not, set by the host.</summary>
        public bool RunKey;
        public bool CrouchKey;
        /// <summary>One state object per PLOC_State, in the enum's order.</summary>
        public PLOC_Base[] m_states;

        public PlayerLocomotion(PlayerAgent owner)
        {
            m_states = new PLOC_Base[] { new PLOC_Stand(owner), new PLOC_Crouch(owner), new PLOC_Run(owner), new PLOC_Jump(owner), new PLOC_Fall(owner) };
        }

        public PLOC_Base CurrentState => m_states[(int)m_currentStateEnum];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeState(PLOC_State state)
        {
            m_lastStateEnum = m_currentStateEnum;
            m_currentStateEnum = state;
            m_states[(int)m_lastStateEnum].Exit();
            CurrentState.Enter();
        }
    }
}
