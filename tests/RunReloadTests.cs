/*
 * Checks the rule that lets a player reload while running. With the rule on, a running player can
 * reload and moves at three quarters of run speed, and a standing, reloading player who holds the
 * run key switches to the run state. With "Allow Run-Reload" removed from the config, reloading is
 * refused and the run stays at full speed. Another player's inventory cannot reload either way.
 * Each test first calls StartRunning, which builds a fresh player and inventory.
 */
using Player;
using Xunit;
using State = Player.PlayerLocomotion.PLOC_State;

namespace Tests;

public class RunReloadTests
{
    private PlayerAgent player;
    private PlayerInventoryBase inventory;

    /// <summary>
    /// A null config starts the host with its default config. Calling this again replaces both
    /// fields, so later steps act on a new player.
    /// </summary>
    private void StartRunning(string config = null)
    {
        Host.Start(config: config);
        player = new PlayerAgent();
        inventory = new PlayerInventoryBase { Owner = player };
        player.Locomotion.ChangeState(State.Run);
        player.FPItemHolder.IsRunning = true;
    }

    /// <summary>Whether a standing, reloading player who holds the run key starts running.</summary>
    private bool StandingReloadStartsARun()
    {
        player.Locomotion.ChangeState(State.Stand);
        player.FPItemHolder.WieldedItem.IsReloading = true;
        player.Locomotion.RunKey = true;
        player.Locomotion.CurrentState.Update();
        // Changing state must not cancel the reload.
        Assert.True(player.FPItemHolder.WieldedItem.IsReloading);
        return player.Locomotion.m_currentStateEnum == State.Run;
    }

    [Fact]
    public void ARunningPlayerReloadsRunsSlowerWhileReloadingAndStartsARunWhileReloading()
    {
        StartRunning();

        Assert.True(inventory.CanReloadCurrent());
        Assert.True(player.Locomotion.IsRunning);
        player.FPItemHolder.WieldedItem.IsReloading = true;
        // The loop repeats the check over three fixed updates, so the slowdown has to hold on
        // every step.
        for (int i = 0; i < 3; i++)
        {
            player.Locomotion.CurrentState.FixedUpdate();
            Assert.Equal(0.75f * player.PlayerData.runMoveSpeed, player.Locomotion.HorizontalVelocity.magnitude, 3);
            // The speed scale stays at 1, so the slowdown comes from somewhere other than
            // m_speedScale.
            Assert.Equal(1f, ((PLOC_Run)player.Locomotion.CurrentState).m_speedScale);
        }
        Assert.True(StandingReloadStartsARun());
    }

    [Fact]
    public void SwitchedOffTheGameRulesHoldAndAnotherPlayersInventoryIsLeftAlone()
    {
        StartRunning(Host.ConfigWithout("Allow Run-Reload"));
        Assert.False(inventory.CanReloadCurrent());
        player.FPItemHolder.WieldedItem.IsReloading = true;
        player.Locomotion.CurrentState.FixedUpdate();
        Assert.Equal(player.PlayerData.runMoveSpeed, player.Locomotion.HorizontalVelocity.magnitude, 3);
        Assert.False(StandingReloadStartsARun());

        StartRunning();
        // Once the player is not locally owned, reloading is refused while running stays as it
        // was.
        player.IsLocallyOwned = false;
        Assert.False(inventory.CanReloadCurrent());
        Assert.True(player.Locomotion.IsRunning);
    }
}
