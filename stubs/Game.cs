// Stand-in for the game, which cannot be had here: its build data, clock, network, chat, player,
// weapons and recoil, with only the members that the plug-in, the example and the tests use. The
// methods that the plug-in patches are kept out of inlining, so that a patch reaches every call.
using System;
using System.Runtime.CompilerServices;
using GameData;
using Player;
using UnityEngine;

public static class CellBuildData
{
    /// <summary>The stand-in build's revision, set by the host.</summary>
    public static int Revision = 31829;

    public static int GetRevision() => Revision;
}

public static class Clock
{
    /// <summary>Game time in seconds, set by the host.</summary>
    public static float Time;
}

public static class LayerManager
{
    public static int MASK_DEFAULT = 1;
}

public static class PlayerChatManager
{
    public static void PostChatMessageLocaly(SNetwork.SNet_Player fromPlayer, string message, SNetwork.SNet_Player toPlayer)
    {
        Console.WriteLine($"[Chat] {message}");
    }
}

public class PlayerEnemyCollision
{
    public float MoveSpeedModifier = 1f;
}

public class FirstPersonItemHolder
{
    public ItemEquippable WieldedItem;
    public bool IsRunning;
    public bool ItemAimTrigger;
}

public class ItemEquippable
{
    public PlayerAgent Owner;
    public FirstPersonItemHolder FPItemHolder;
    public bool IsReloading;
}

public class PlayerInventoryBase
{
    public PlayerAgent Owner;

    /// <summary>A reload can start when a wielded item is held and the owner is not running.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanReloadCurrent() => Owner.FPItemHolder.WieldedItem != null && !Owner.Locomotion.IsRunning;
}

public class LookCameraController
{
    /// <summary>This update's mouse delta, set by the host before it calls MouseLookUpdate.</summary>
    public Vector2 m_lookInputMouse;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MouseLookUpdate()
    {
    }
}

public class FPSCamera
{
    public PlayerAgent m_owner;
}

public class FPS_RecoilSystem
{
    public FPSCamera m_fpsCamera;

    /// <summary>The kick: (vertical roll, horizontal roll), normalized and scaled by a power roll.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2 ApplyRecoil(bool resetSimilarity, RecoilDataBlock recoilData)
    {
        var kick = new Vector2(recoilData.verticalScale.GetRandom(), recoilData.horizontalScale.GetRandom());
        kick.Normalize();
        return kick * recoilData.power.GetRandom();
    }
}

namespace SNetwork
{
    public class SNet_Player
    {
    }

    public static class SNet
    {
        public static SNet_Player LocalPlayer = new SNet_Player();
    }
}

namespace Agents
{
    public class Agent : Component
    {
    }
}

namespace GameData
{
    public class MinMaxValue
    {
        private static readonly Random random = new Random();

        public float Min;
        public float Max;

        /// <summary>Uniform between Min and Max; Min = Max gives exactly that value.</summary>
        public float GetRandom() => Min + (float)random.NextDouble() * (Max - Min);
    }

    public class RecoilDataBlock
    {
        public MinMaxValue verticalScale = new MinMaxValue();
        public MinMaxValue horizontalScale = new MinMaxValue();
        public MinMaxValue power = new MinMaxValue();
    }

    public class PlayerDataBlock
    {
        public float walkMoveSpeed = 2f;
        public float runMoveSpeed = 5f;
        public float crouchMoveSpeed = 1.5f;
        public float airMoveSpeed = 3f;
    }
}

namespace Gear
{
    public class BulletWeapon : ItemEquippable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Fire()
        {
        }
    }
}

namespace Player
{
    public class PlayerAgent : Agents.Agent
    {
        public bool IsLocallyOwned = true;
        public PlayerDataBlock PlayerData = new PlayerDataBlock();
        public PlayerCharacterController PlayerCharacterController = new PlayerCharacterController();
        public PlayerEnemyCollision EnemyCollision = new PlayerEnemyCollision();
        public FirstPersonItemHolder FPItemHolder = new FirstPersonItemHolder();
        public PlayerLocomotion Locomotion;

        /// <summary>A player standing on the ground and wielding a bullet weapon.</summary>
        public PlayerAgent()
        {
            Locomotion = new PlayerLocomotion(this);
            FPItemHolder.WieldedItem = new Gear.BulletWeapon { Owner = this, FPItemHolder = FPItemHolder };
        }
    }

    public class PlayerCharacterController
    {
        /// <summary>The step actually moved in the last fixed update; zero stands for a wall.</summary>
        public Vector3 m_lastActualFixedMove;
    }
}
