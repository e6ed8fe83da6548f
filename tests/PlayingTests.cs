// Playing: GameScene's per-player jobs, driven by typed input, read from the screen and the objects.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test drives alice's client through typed commands that return the screen as text, and
    /// reads bob's client through a Peer; checks mix that text with live objects such as
    /// transforms, cameras and colliders.
    /// </summary>
    public class PlayingTests : Harness
    {
        /// <summary>alice logs in and makes a room (bob joins it if asked), starts, and stands on the ground with her rifle ready.</summary>
        Peer Play(bool withBob = false)
        {
            Do("type PlayerNameInput alice", "click LoginButton");
            UntilShown("panel Canvas/OptionsPanel on");
            // A fresh GUID in the room name makes each call ask for a room name unlike any earlier
            // one, so a leftover room is never joined by mistake.
            Do("click CreateRoomPanelButton", "type RoomNameInput r" + Guid.NewGuid().ToString("N"), "click CreateRoomButton");
            UntilShown("panel Canvas/InsideRoomPanel on");
            // bob exists only when asked for, so every later use of bob in Play is guarded by
            // withBob or by the null-conditional call.
            Peer bob = withBob ? SecondPlayer("bob") : null;
            if (withBob)
            {
                bob.Run("click JoinRandomButton", "wait 0.3");
                // Start is clicked only after bob's name shows in alice's room, so both players
                // are in the room when the game begins.
                UntilShown("PlayerNameText \"bob\"");
            }
            Do("click StartButton");
            // A y below 1.01 means alice has landed after spawning, not that she is still falling;
            // the rifle must also be Idle, so tests can fire at once. The 20 and the label are the
            // limit and message given to Until.
            Until(() => Player() != null && Player().transform.position.y < 1.01f && Look("RifleModel").Contains("state=Idle"), 20, "alice ready");
            // bob waits so his client has spawned and synced before the test reads him.
            bob?.Run("wait 2");
            return bob;
        }

        static float Pitch()
        {
            float x = Find("MainCamera").transform.localEulerAngles.x;
            // Folds Unity's 0..360 angle into a signed pitch, for example 315 becomes -45 and 10
            // stays 10; negative values look up.
            return x > 180 ? x - 360 : x;
        }

        /// <summary>Moves the mouse up or down until the view is tilted to that pitch.</summary>
        void Tilt(float pitch) => Do("mouse 0 " + ((Pitch() - pitch) / 2).ToString(CultureInfo.InvariantCulture), "wait 0.3");

        /// <summary>
        /// Takes the printed "pos=(...)" text rather than floats, so both clients must print
        /// exactly the same rounded position for a match; no match gives an empty string.
        /// </summary>
        static string Pos(string screen, string nick) => Regex.Match(screen, "player \"" + nick + "\" mine=\\w+ (pos=\\([^)]*\\))").Groups[1].Value;

        /// <summary>
        /// With no match the group value is empty, so int.Parse throws and the test fails there.
        /// </summary>
        static int Number(string screen, string pattern) => int.Parse(Regex.Match(screen, pattern).Groups[1].Value);

        [Fact]
        public void PlayersSpawnInsideTheBoundsAndEachSeesTheOtherWhereItStandsAndMoves()
        {
            Peer bob = Play(true);
            Vector3 p = Player().transform.position;
            // Spawns are checked against the square from -30 to 30 on x and z; height is left to
            // Play.
            Assert.InRange(p.x, -30f, 30f);
            Assert.InRange(p.z, -30f, 30f);
            // The own player (mine=true) must show the first-person rig and hold the only enabled
            // AudioListener, and the other player must show both third-person parts instead.
            foreach (bool mine in new[] { true, false })
            {
                Transform t = Player(mine).transform;
                Assert.Equal(mine, t.Find("FpsPlayer").gameObject.activeSelf);
                Assert.Equal(!mine, t.Find("ThirdPersonPartOne").gameObject.activeSelf);
                Assert.Equal(!mine, t.Find("ThirdPersonPartTwo").gameObject.activeSelf);
                Assert.Equal(mine, t.GetComponent<AudioListener>().enabled);
            }
            string stands = Pos(Look(), "alice");
            // bob must list alice as not his own, at the very position alice sees.
            Assert.Contains("player \"alice\" mine=False " + stands, bob.Run("wait 0.1", "look"));
            // Walking forward for half a second and letting go must change the printed position,
            // and bob must then see the new one.
            string moved = Pos(Do("axis Vertical 1", "wait 0.5", "axis Vertical 0", "look"), "alice");
            Assert.NotEqual(stands, moved);
            Assert.Contains("player \"alice\" mine=False " + moved, bob.Run("wait 0.1", "look"));
        }

        [Fact]
        public void AxesMoveShiftRunsControlCrouchesSpaceJumpsAndTheOtherClientFollows()
        {
            Peer bob = Play(true);
            float z = Player().transform.position.z;
            string walking = Do("axis Vertical 1", "wait 1", "look Player(Clone)");
            // One second of walking covers 4.5 to 5.5 units, so the walk speed is about 5 per
            // second.
            Assert.InRange(Player().transform.position.z - z, 4.5f, 5.5f);
            Assert.Contains("playing=True clip=walk", walking);
            Assert.Contains("IsWalking=True IsRunning=False", walking);
            Assert.Contains("Vertical=1 IsRunning=False", walking);
            string seen = bob.Run("wait 0.1", "look Player(Clone)");
            Assert.Contains("owner=\"alice\" mine=False", seen);
            Assert.Contains("playing=True clip=walk", seen);
            Assert.Contains("Vertical=1 IsRunning=False", seen);

            z = Player().transform.position.z;
            string running = Do("hold LeftShift 1", "look Player(Clone)");
            // One second with shift held covers 9 to 11 units, roughly double the walk.
            Assert.InRange(Player().transform.position.z - z, 9f, 11f);
            Assert.Contains("playing=True clip=run", running);
            Assert.Contains("IsWalking=False IsRunning=True", running);
            Assert.Contains("Vertical=1 IsRunning=True", running);

            // a crouch while running slides, and standing up ends the slide though the run goes on
            Input.SetKey(KeyCode.LeftShift, true);
            Assert.Contains("IsSliding=True", Do("wait 0.2", "hold LeftControl 0.06", "look Player(Clone)"));
            Assert.Contains("IsCrouching=False IsSliding=False", Do("wait 0.1", "look Player(Clone)"));
            Input.SetKey(KeyCode.LeftShift, false);

            // Crouching in place halves the capsule to height 1; a second after letting go, it is
            // back above 1.9.
            string crouching = Do("axis Vertical 0", "hold LeftControl 0.5", "look Player(Clone)");
            Assert.Contains("CapsuleCollider height=1 ", crouching);
            Assert.Contains("IsCrouching=True IsJumping", crouching);
            Assert.Contains("IsCrouching=True IsSliding", crouching);
            Do("wait 1");
            Assert.True(Player().GetComponent<CapsuleCollider>().height > 1.9f);

            // Space lifts the player above 1.5 within 0.2 s, and bob sees the jump clip too; the
            // test then waits for the landing so it ends on the ground.
            string jumped = Do("key Space", "wait 0.2", "look Player(Clone)");
            Assert.True(Player().transform.position.y > 1.5f);
            Assert.Contains("playing=True clip=jump", jumped);
            Assert.Contains("playing=True clip=jump", bob.Run("wait 0.02", "look Player(Clone)"));
            Until(() => Player().transform.position.y < 1.01f, 5, "landing");
        }

        [Fact]
        public void MouseTurnsAndTiltsWithinLimitsFire2AimsAndTheGunSways()
        {
            Play();
            // Ten mouse units turn the view 20 degrees, so one unit is 2 degrees; Tilt divides by
            // 2 for the same reason.
            Assert.Contains("yaw=20", Do("mouse 10 0", "wait 0.3", "look"));
            // 100 units would be 200 degrees up, but the pitch stops at -45; 200 units down stops
            // at 60.
            Do("mouse 0 100", "wait 0.3");
            Assert.Equal(-45, Pitch(), 1);
            Do("mouse 0 -200", "wait 0.3");
            Assert.Equal(60, Pitch(), 1);
            // Twenty-five small moves keep the mouse moving over many frames, so the sway can
            // build; sway.x below 356 means a small negative tilt, read through 0..360 angles.
            Do(Enumerable.Repeat("mouse 1 1", 25).ToArray());
            Vector3 sway = Find("GunHolder").transform.localEulerAngles;
            Assert.True(sway.y > 5 && sway.x < 356, "the gun sways with the mouse: " + sway);

            // Holding Fire2 zooms both cameras, centres the first-person character and cancels the
            // sway.
            Do("axis Fire2 1", "wait 0.5");
            Assert.Equal(28, Find("MainCamera").GetComponent<Camera>().fieldOfView, 0);
            Assert.Equal(22, Find("SecondCamera").GetComponent<Camera>().fieldOfView, 0);
            Assert.True(Vector3.Distance(new Vector3(0, -0.2f, 0.5f), Find("FpsCharacter").transform.localPosition) < 0.01f);
            Assert.Equal(Quaternion.identity, Find("GunHolder").transform.localRotation);
            float yaw = Player().transform.eulerAngles.y;
            Do("mouse 10 0", "wait 0.3");
            // While aiming, the same 10 units turn only 10 degrees, half of the unaimed 20.
            Assert.Equal(yaw + 10, Player().transform.eulerAngles.y, 1);
            Do("axis Fire2 0", "wait 0.5");
            Assert.Equal(60, Find("MainCamera").GetComponent<Camera>().fieldOfView, 0);
            Assert.True(Vector3.Distance(new Vector3(0.25f, -0.25f, 0.5f), Find("FpsCharacter").transform.localPosition) < 0.01f);
        }

        [Fact]
        public void Mouse0FiresAtTheFireRateWithRecoilFlashSoundOnBothAndTheCrosshairFollows()
        {
            Peer bob = Play(true);
            // Four bars are drawn for the crosshair.
            Assert.Contains("gui 4 drawn", Look());
            string fired = Do("hold Mouse0 0.5", "look", "look Player(Clone)");
            // Half a second of fire takes 30 rounds down to 25, about one shot every 0.1 s.
            Assert.Contains("RifleAmmo \"25\"", fired);
            Assert.Contains("playing=True clip=shoot", fired);
            Assert.Contains("MuzzleFlashEffect(Clone)", fired);
            // Recoil leaves the pitch negative, that is, looking up.
            Assert.True(Pitch() < -1, "recoil lifts the view");
            Assert.Contains("playing=True clip=shoot", bob.Run("wait 0.02", "look Player(Clone)"));

            string idle = Look(), starting = Do("axis Vertical 1", "wait 0.04", "look"), walking = Do("wait 1", "look");
            // Idle, the left bar starts at x 610 with length 10; after a second of walking it is
            // at 600 with length 14.
            Assert.Contains("gui 4 drawn\n  draw (610, 359, 10, 2)", idle.Replace("\r", ""));
            Assert.Contains("gui 4 drawn\n  draw (600, 359, 14, 2)", walking.Replace("\r", ""));
            // on the way the four bars and their lengths have each come the same part of the way
            float[][] bars = Regex.Matches(starting, @"draw \(([-\d.]+), ([-\d.]+), ([-\d.]+), ([-\d.]+)\)")
                .Select(m => Enumerable.Range(1, 4).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            // Each value is the fraction of its full spread so far: 10 px of travel for each bar
            // and 4 px of growth for the lengths. For example, a left bar at 605 gives 0.5, and a
            // length of 12 gives 0.5 too.
            float[] parts = { (610 - bars[0][0]) / 10, (bars[1][0] - 660) / 10, (330 - bars[2][1]) / 10, (bars[3][1] - 380) / 10, (bars[0][2] - 10) / 4, (bars[2][3] - 10) / 4 };
            Assert.InRange(parts[0], 0.1f, 0.9f);
            Assert.All(parts, part => Assert.Equal(parts[0], part, 2));
            // Running, aiming and the open escape panel each hide the crosshair, and the second
            // Escape brings it back.
            Assert.Contains("gui 0 drawn", Do("hold LeftShift 0.5", "look"));
            Assert.Contains("gui 0 drawn", Do("axis Vertical 0", "axis Fire2 1", "wait 0.2", "look"));
            Assert.Contains("gui 0 drawn", Do("axis Fire2 0", "key Escape", "wait 0.1", "look"));
            Assert.Contains("gui 4 drawn", Do("key Escape", "wait 0.1", "look"));
        }

        [Fact]
        public void BulletsMakeEachSurfacesEffectAndBlowTheExplosableUp()
        {
            Play();
            string[] effects = { "MetalHitEffect", "BigExplosion", "GroundFire", "ConcreteHoleEffect", "WoodHoleEffect", "SandEffect", "WoodNoHoleEffect" };
            for (int i = 0; i < effects.Length; i++)
            {
                // The i-th target stands in front of x = -30 + i*10; the effect must appear within
                // 1 unit of that x and at z 39 to 40.
                Player().transform.position = new Vector3(-30 + i * 10, 1, 30);
                Do("wait 0.3", "hold Mouse0 0.02");
                GameObject effect = Find(effects[i] + "(Clone)");
                Assert.True(effect != null, effects[i]);
                Assert.InRange(effect.transform.position.x, -31 + i * 10, -29 + i * 10);
                Assert.InRange(effect.transform.position.z, 39, 40);
                // Only index 1, BigExplosion, is the explosable: its object is removed and a boom
                // sound plays.
                if (i != 1) continue;
                Assert.Null(Find("explosableSurface"));
                Assert.Contains("playing=True clip=boom", Look("BoomSound(Clone)"));
            }
            // By the end of the loop the boom sound has removed itself.
            Assert.Null(Find("BoomSound(Clone)"));
        }

        [Fact]
        public void HittingTheOtherPlayerShowsTheDamageByDistanceAndPartAndDealsItOnTheirClient()
        {
            Peer bob = Play(true);
            Player().transform.position = new Vector3(-20, 1, 30); // before the explosable, whose boom lasts a second
            Do("wait 0.3", "hold Mouse0 0.02");
            // Standing 4 units straight behind bob along z, with Tilt(8) aiming down at his body.
            Player().transform.position = Player(false).transform.position - new Vector3(0, 0, 4);
            Tilt(8);
            string hit = Do("hold Mouse0 0.02", "look", "look Aim");
            int damage = Number(hit, "ShieldDamage\\(Clone\\) \"(\\d+)\"");
            Assert.InRange(damage, 31, 34); // 35 at no distance
            Assert.Contains("Image color=(1, 0, 0, 0.9", hit);
            string hud = bob.Run("wait 0.1", "look");
            // bob's health and shield start at a total of 150, and the displayed damage is exactly
            // what he lost; for example, 33 damage leaves a total of 117.
            Assert.Equal(damage, 150 - Number(hud, "Health : (\\d+)/") - Number(hud, "Sheild : (\\d+)/"));
            float y = Find("ShieldDamage(Clone)").transform.position.y;
            // The aim marker flashes red on a hit and turns back to green within 0.2 s.
            Assert.Contains("Image color=(0, 1, 0, 1)", Do("wait 0.2", "look Aim"));
            // The damage number climbs more than 5 units in 0.2 s and is gone after another
            // second.
            Assert.True(Find("ShieldDamage(Clone)").transform.position.y > y + 5, "the number rises");
            Do("wait 1");
            Assert.Null(Find("ShieldDamage(Clone)"));
            Assert.Null(Find("BoomSound(Clone)")); // the hit during the boom left its clean-up running

            Tilt(-2.3f);
            // A slight upward tilt from 4 units hits the head for 63 to 68, about double the body
            // hit.
            Assert.InRange(Number(Do("hold Mouse0 0.02", "look"), "HeadShotDamage\\(Clone\\) \"(\\d+)\""), 63, 68);
            bob.Run("wait 0.1");
            // The shield is compared as a boxed float, so it must be stored as 0f; an int 0 would
            // not match.
            Until(() => Equals(Player(false).GetComponent<PhotonView>().Owner.CustomProperties["Sheild"], 0f), 5, "bob's shield gone");
            Tilt(8);
            // With no shield left, a body hit is shown as direct damage in the same 31 to 34
            // range.
            Assert.Matches("DirectDamage\\(Clone\\) \"3[1-4]\"", Do("hold Mouse0 0.02", "look"));
            Assert.Contains("Sheild : 0/50", bob.Run("wait 0.1", "look"));
        }

        [Fact]
        public void RAndAnEmptyMagazineReloadAndNothingIsFiredMeanwhile()
        {
            Play();
            // 0.3 s of fire spends 3 rounds.
            Assert.Contains("RifleAmmo \"27\"", Do("hold Mouse0 0.3", "look"));
            Assert.Contains("state=Reload", Do("key R", "look RifleModel"));
            // Fire held during the reload spends nothing, so 27 remains until the magazine refills
            // to 30.
            Assert.Contains("RifleAmmo \"27\"", Do("hold Mouse0 0.5", "look"));
            UntilShown("RifleAmmo \"30\"");
            Until(() => Look("RifleModel").Contains("state=Idle"), 5, "reloaded");
            // Four seconds of fire empties the magazine, which starts a reload without pressing R.
            string empty = Do("hold Mouse0 4", "look", "look RifleModel");
            Assert.Contains("RifleAmmo \"0\"", empty);
            Assert.Contains("state=Reload", empty);
            UntilShown("RifleAmmo \"30\"");
        }

        [Fact]
        public void KeysOneAndTwoSwitchWeaponsThroughTakeOutAndPick()
        {
            Play();
            // Key 2 swaps the active weapon and its bullet spawner, puts the rifle model into
            // TakeOut and the SMG model into Pick, and switches the ammo text.
            string taken = Do("key Alpha2", "wait 0.02", "look", "look FpsCharacter");
            Assert.Contains("RifleAmmo off", taken);
            Assert.Contains("SmgAmmo \"25\"", taken);
            Assert.Contains("Rifle [inactive]", taken);
            Assert.Contains("RifleBulletSpawner [inactive]", taken);
            Assert.Contains("Smg [active]", taken);
            Assert.Contains("SmgBulletSpawner [active]", taken);
            Assert.Matches("RifleModel .*\n.*state=TakeOut", taken);
            Assert.Matches("SmgModel .*\n.*state=Pick", taken);
            // Fire during Pick spends nothing; once the model is Idle, 0.2 s spends three rounds.
            Assert.Contains("SmgAmmo \"25\"", Do("hold Mouse0 0.2", "look"));
            Assert.Contains("state=Idle", Do("wait 0.4", "look SmgModel"));
            Assert.Contains("SmgAmmo \"22\"", Do("hold Mouse0 0.2", "look"));

            string back = Do("key Alpha1", "wait 0.02", "look");
            Assert.Contains("SmgAmmo off", back);
            Assert.Contains("RifleAmmo \"30\"", back);
            // After switching back, the rifle fires again once 0.6 s have passed.
            Assert.Contains("RifleAmmo \"29\"", Do("wait 0.6", "hold Mouse0 0.02", "look"));
        }

        [Fact]
        public void EscapeTogglesThePanelAndCursorAndLeaveReturnsToAWorkingLobby()
        {
            Play();
            // The open escape panel frees and shows the cursor; closing it locks and hides it
            // again.
            string open = Do("key Escape", "look");
            Assert.Contains("EscapePanel on", open);
            Assert.Contains("cursor None visible=True", open);
            string closed = Do("key Escape", "look");
            Assert.Contains("EscapePanel off", closed);
            Assert.Contains("cursor Locked visible=False", closed);
            // Leaving the game removes alice's player and returns to the room list, from where a
            // new room can still be created.
            Assert.DoesNotContain("player \"alice\"", Do("key Escape", "click LeaveGameButton", "look"));
            UntilShown("panel Canvas/RoomListPanel on");
            Do("click BackButton", "click CreateRoomPanelButton", "type RoomNameInput again" + Guid.NewGuid().ToString("N"), "click CreateRoomButton");
            UntilShown("Room: 'again");
        }
    }
}
