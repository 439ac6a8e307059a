/*
 * Checks the recoil reduce. An aimed, locally owned shot fired while the mouse moves gets a
 * smaller kick. An old sample, an unaimed shot, another player's shot and a switched-off feature
 * all give the game's rolled kick. The ranges are fixed at single values so each roll is exact,
 * and Shoot asserts that the data block's ranges are unchanged after each shot.
 */
using GameData;
using Gear;
using Player;
using UnityEngine;
using Xunit;

namespace Tests;

public class RecoilTests
{
    // The game's kick with these ranges: (1, 0.5) normalized, at power 1.
    private static readonly Vector2 Unchanged = new Vector2(0.8944f, 0.4472f);

    private PlayerAgent shooter;
    private readonly RecoilDataBlock data = new RecoilDataBlock();

    private void Start(string config = null)
    {
        Host.Start(config: config);
        shooter = new PlayerAgent();
        shooter.FPItemHolder.ItemAimTrigger = true;
        (data.verticalScale.Min, data.verticalScale.Max) = (1f, 1f);
        (data.horizontalScale.Min, data.horizontalScale.Max) = (0.5f, 0.5f);
        (data.power.Min, data.power.Max) = (1f, 1f);
    }

    /// <summary>Three look updates 0.02 s apart with this mouse delta, then a shot after the given wait.</summary>
    private Vector2 Shoot(float mouse, float wait = 0f)
    {
        var look = new LookCameraController();
        for (int i = 0; i < 3; i++)
        {
            // Each update comes 0.02 s after the last, so the three samples span 0.06 s before the
            // shot; the 0.08 s wait in another test makes them old.
            Clock.Time += 0.02f;
            look.m_lookInputMouse = new Vector2(mouse, mouse);
            look.MouseLookUpdate();
        }
        Clock.Time += wait;
        ((BulletWeapon)shooter.FPItemHolder.WieldedItem).Fire();
        var recoil = new FPS_RecoilSystem { m_fpsCamera = new FPSCamera { m_owner = shooter } };
        Vector2 kick = recoil.ApplyRecoil(false, data);
        // The ranges must be back at their set values after the shot, so a reduction made for one
        // shot does not carry over to the next roll.
        Assert.Equal((1f, 1f, 0.5f, 0.5f, 1f, 1f), (data.verticalScale.Min, data.verticalScale.Max,
            data.horizontalScale.Min, data.horizontalScale.Max, data.power.Min, data.power.Max));
        return kick;
    }

    private static void AssertKick(Vector2 expected, Vector2 kick)
    {
        // Three decimal places, since the expected values are rounded to four.
        Assert.Equal(expected.x, kick.x, 3);
        Assert.Equal(expected.y, kick.y, 3);
    }

    [Fact]
    public void AnAimedShotKicksLessWhileTheMouseMoves()
    {
        Start();

        Vector2 moving = Shoot(0.1f);
        Vector2 still = Shoot(0f);

        // Totals of 0.3 each way: vertical 0.894 x 0.5 x (1 - 0.3 / 0.894), horizontal 0.447 x (1 - 0.3 / 1.789) x 0.5.
        AssertKick(new Vector2(0.2972f, 0.1862f), moving);
        AssertKick(Unchanged, still);
    }

    [Fact]
    public void OldSamplesUnaimedOtherPlayersAndSwitchedOffShotsKickAsRolled()
    {
        Start();
        AssertKick(Unchanged, Shoot(0.1f, wait: 0.08f));
        shooter.FPItemHolder.ItemAimTrigger = false;
        AssertKick(Unchanged, Shoot(0.1f));
        shooter.FPItemHolder.ItemAimTrigger = true;
        shooter.IsLocallyOwned = false;
        AssertKick(Unchanged, Shoot(0.1f));

        Start(Host.ConfigWithout("Allow Recoil Reduce"));
        AssertKick(Unchanged, Shoot(0.1f));
    }

    [Fact]
    public void MultipliersStopAtTheirFloorsWhenTheMouseMovesALot()
    {
        Start();

        // Vertical 0.894 x 0.5 x floor 0.2, horizontal 0.447 x floor 0.3 x 0.5.
        AssertKick(new Vector2(0.0894f, 0.0671f), Shoot(1f));
    }
}
