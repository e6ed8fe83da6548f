// The match's outcome: damage, death and respawn, scores, the master, winning, the results.
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays whole matches, alice here and bob (and carol) as peers. The asserted numbers follow
    /// from one headshot at 3 m: 39 off the shield and 29 off health, with any shield shortfall
    /// also taken from health.
    /// </summary>
    public class OutcomeTests : Harness
    {
        const string Hud = "text Player(Clone)/FpsPlayer/Canvas/";

        /// <summary>alice makes a room that bob joins and starts the match; with lateJoin she starts it before bob joins (he enters mid-match).</summary>
        Peer Match(bool lateJoin = false)
        {
            Do("type PlayerNameInput alice", "click LoginButton", "wait 1", "click CreateRoomPanelButton",
                "type RoomNameInput arena", "click CreateRoomButton", "wait 0.5");
            if (lateJoin) Do("click StartButton", "wait 0.5");
            Peer bob = SecondPlayer("bob");
            bob.Run("click ShowRoomListButton", "wait 0.5", "click JoinRoomButton", "wait 0.5");
            Until(() => PhotonNetwork.PlayerList.Length == 2, what: "bob joins");
            if (!lateJoin) Do("click StartButton");
            bob.Run("wait 2.5"); // bob falls to the ground and his rifle is picked up
            // Ready when this client has bob's player below 1.1 m, that is on the ground, and
            // alice's rifle model is idle and not reloading, so the next shot fires.
            Until(() => Player(false) != null && Player(false).transform.position.y < 1.1f
                && Regex.IsMatch(Look("Player(Clone)/FpsPlayer/MainCamera/GunHolder/FpsCharacter/Rifle/RifleModel"), "state=Idle .*IsReloading=False"), what: "ready");
            return bob;
        }

        /// <summary>alice stands d metres from bob on the line he faces (negative: behind him, looking at his back).</summary>
        void Face(float d)
        {
            // Moves alice along world z from bob; by the summary bob faces +z, so -3 puts her 3 m
            // behind him.
            Player(true).transform.position = Player(false).transform.position + new Vector3(0, 0, d);
            Do("wait 0.1"); // the jump counts as running for a frame, which holds the fire
        }

        /// <summary>Raises the shooter's aim 3 degrees, to the middle of the head 3 m away.</summary>
        const string AimAtHead = "mouse 0 1.5";

        /// <summary>One shot (a headshot from 3 m: 39 shield and 29 health damage).</summary>
        string Shoot(Peer shooter = null) =>
            shooter == null ? Do("hold Mouse0 0.02", "wait 0.2") : shooter.Run("hold Mouse0 0.02", "wait 0.2");

        [Fact]
        public void HitsTakeShieldAndHealthAndTheKillScoresAndRespawns()
        {
            Peer bob = Match();
            Face(-3);
            Do(AimAtHead);
            // bob fires ahead, away from alice behind him, so his ammo drops below 30; the 2x ammo
            // check and the refill to 30 after respawn depend on it.
            bob.Run("hold Mouse0 0.3");
            Shoot();
            string screen = bob.Run("wait 0.2", "look");
            // One hit: health 100 − 29 = 71, shield 50 − 39 = 11, and the slider shows 11/50 =
            // 0.22.
            Assert.Contains(Hud + "HealthText \"Health : 71/100\"", screen);
            Assert.Contains(Hud + "ShieldText \"Sheild : 11/50\"", screen);
            Assert.Contains("slider Player(Clone)/FpsPlayer/Canvas/ShieldSlider 0.22", screen);
            Shoot(); // shield 11 of 39: the other 28 come off health too
            screen = bob.Run("wait 0.2", "look");
            // Second hit: 71 − 29 − 28 = 14 health, and the shield is empty.
            Assert.Contains(Hud + "HealthText \"Health : 14/100\"", screen);
            Assert.Contains(Hud + "ShieldText \"Sheild : 0/50\"", screen);
            Assert.Matches("RifleAmmo \"2[0-9]\"", screen);

            // Third hit: 29 damage against 14 health kills bob.
            Shoot();
            screen = bob.Run("wait 0.5", "look");
            Assert.Contains(Hud + "playerActivity \"alice killed YOU!\"", screen);
            // The respawn countdown begins at 7 s; the crosshair hides and the character view
            // image is tinted black.
            Assert.Contains(Hud + "RespawnText \"Respawning in 7\"", screen);
            Assert.Contains("panel Player(Clone)/FpsPlayer/Canvas/Crosshair off", screen);
            Assert.Contains("gui 0 drawn", screen); // the weapon is put away
            Assert.Contains("Image color=(0, 0, 0, 0.", bob.Look("Player(Clone)/FpsPlayer/Canvas/CharacterView"));
            Until(() => Look().Contains(Hud + "playerActivity \"YOU killed bob\""), what: "the kill");
            // On alice's client the dead bob's movement controller is off until he respawns, as
            // checked again below.
            Assert.False(Player(false).GetComponent<MovementControllerFpsFactory>().enabled);
            Assert.Contains(Hud + "MyScore \"my score : 1\"", Look());
            // Kills and Deaths are compared as boxed ints, so the properties must hold ints: 1
            // kill, 0 deaths.
            Assert.Equal(new object[] { 1, 0 }, new[] { "Kills", "Deaths" }.Select(k => PhotonNetwork.LocalPlayer.CustomProperties[k]));

            // Holding Tab shows the score panel with KD as kills/deaths, 1/0 and 0/1; released, it
            // hides again.
            screen = Do("hold Tab 0.1", "look");
            Assert.Contains("panel Player(Clone)/FpsPlayer/Canvas/ScorePanel on", screen);
            Assert.Contains("ScoreRow(Clone)/PlayerNameText \"bob\"", screen);
            Assert.Contains("ScoreRow(Clone)/KD \"1/0\"", screen);
            Assert.Contains("ScoreRow(Clone)/KD \"0/1\"", screen);
            Assert.Contains("panel Player(Clone)/FpsPlayer/Canvas/ScorePanel off", Look());

            Vector3 died = Player(false).transform.position;
            // Three seconds later the countdown has gone from 7 to 4; 4.2 s more and bob has
            // respawned.
            Assert.Contains(Hud + "RespawnText \"Respawning in 4\"", bob.Run("wait 3", "look"));
            screen = bob.Run("wait 4.2", "look");
            Assert.Contains("panel Player(Clone)/FpsPlayer/Canvas/RespawnText off", screen);
            // Respawn restores full health, shield and a 30-round magazine, draws the weapon again
            // and clears the tint.
            Assert.Contains(Hud + "HealthText \"Health : 100/100\"", screen);
            Assert.Contains(Hud + "ShieldText \"Sheild : 50/50\"", screen);
            Assert.Contains(Hud + "RifleAmmo \"30\"", screen);
            Assert.Contains("gui 4 drawn", screen);
            Assert.Contains("Image color=(0, 0, 0, 0)", bob.Look("Player(Clone)/FpsPlayer/Canvas/CharacterView"));
            // alice's copy of bob moves from where he died to his respawn point and can move
            // again.
            Until(() => Player(false).transform.position != died, what: "bob moves to his respawn point");
            Assert.True(Player(false).GetComponent<MovementControllerFpsFactory>().enabled);
        }

        [Fact]
        public void TheTopScorerIsMasterWorthFiveAndAnotherTakesOverWhenTheMasterLeaves()
        {
            Peer bob = Match();
            Face(-3);
            Do(AimAtHead);
            // Three headshots kill bob; alice, now top scorer with 1, becomes master.
            for (int i = 0; i < 3; i++) Shoot();
            bob.Run("wait 0.3");
            Until(() => Look().Contains(Hud + "MasterScore \"alice : 1\""), what: "alice as master");
            string screen = Look();
            Assert.Contains(Hud + "AnnounceMent \"alice is the new MASTER ~!\"", screen);
            Assert.Contains("panel Player(Clone)/FpsPlayer/Canvas/Crown on", screen);
            // The master's shield holds 100 instead of 50.
            Assert.Contains(Hud + "ShieldText \"Sheild : 100/100\"", screen);
            screen = bob.Run("wait 0.2", "look");
            Assert.Contains(Hud + "MasterScore \"alice : 1\"", screen);
            Assert.Contains("MasterCrown [active]", bob.Look("Player(Clone)/ThirdPersonPartTwo/MasterCrown"));

            bob.Run("wait 8.5"); // respawned up in the air, and landed
            Until(() => Player(false).transform.position.y < 1.1f, what: "bob lands");
            // Now alice stands 3 m in front of bob.
            Face(3);
            bob.Run(AimAtHead, "wait 0.2");
            // As master alice has 100 shield: two shots leave 22 shield and 42 health, and the
            // third (17 past the shield plus 29) takes 46 from 42, killing her.
            for (int i = 0; i < 3; i++) Shoot(bob);
            Until(() => Look().Contains(Hud + "playerActivity \"bob killed YOU!\""), what: "alice's death");
            screen = Look();
            // Killing the master is worth 5, so bob leads with 5 and takes over; alice's shield is
            // back to a maximum of 50.
            Assert.Contains(Hud + "MasterScore \"bob : 5\"", screen);
            Assert.Contains(Hud + "ShieldText \"Sheild : 0/50\"", screen);
            screen = bob.Run("wait 0.2", "look");
            Assert.Contains(Hud + "AnnounceMent \"bob is the new MASTER ~!\"", screen);
            Assert.Contains(Hud + "MyScore \"my score : 5\"", screen);
            Assert.Contains(Hud + "ShieldText \"Sheild : 100/100\"", screen);

            // bob leaves through the Escape menu; alice, alone with 1, becomes master again.
            bob.Run("key Escape", "click LeaveGameButton", "wait 0.5");
            Until(() => PhotonNetwork.PlayerList.Length == 1, what: "bob leaves");
            Do("wait 0.3");
            screen = Look();
            Assert.Contains(Hud + "AnnounceMent \"YOU is the new MASTER ~!\"", screen);
            Assert.Contains(Hud + "MasterScore \"alice : 1\"", screen);
        }

        [Fact]
        public void APlayerEnteringMidMatchGetsAZeroedScoreRow()
        {
            Peer bob = Match(lateJoin: true);
            Photon.Realtime.Player late = PhotonNetwork.PlayerList.Single(p => !p.IsLocal);
            foreach (string key in new[] { "Kills", "Deaths", "Score" }) Assert.Equal(0, late.CustomProperties[key]);
            string screen = Do("hold Tab 0.1", "look");
            Assert.Contains("ScoreRow(Clone)/PlayerNameText \"bob\"", screen);
            Assert.Equal(2, Find("LabelContent").transform.Cast<Transform>().Count());
            screen = bob.Run("hold Tab 0.1", "look");
            Assert.Contains("ScoreRow(Clone)/PlayerNameText \"alice\"", screen);
            Assert.Contains("ScoreRow(Clone)/KD \"0/0\"", screen);

            // on bob's client alice's player started first; after she, the master, leaves, his announcements still run
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "Score", 3 } });
            Assert.Contains(Hud + "MasterScore \"alice : 3\"", bob.Run("wait 4.5", "look"));
            Do("key Escape", "click LeaveGameButton");
            // With alice gone, bob is told he is the new master, and 4.5 s later the announcement
            // is hidden.
            Assert.Contains(Hud + "AnnounceMent \"YOU is the new MASTER ~!\"", bob.Run("wait 0.5", "look"));
            Assert.Contains("panel Player(Clone)/FpsPlayer/Canvas/AnnounceMent off", bob.Run("wait 4.5", "look"));
        }

        [Fact]
        public void TwoKillsInQuickSuccessionBothCountForTheKiller()
        {
            Do("type PlayerNameInput alice", "click LoginButton", "wait 1", "click CreateRoomPanelButton",
                "type RoomNameInput trio", "click CreateRoomButton", "wait 0.5");
            Peer[] victims = { SecondPlayer("bob"), SecondPlayer("carol") };
            foreach (Peer p in victims) p.Run("click ShowRoomListButton", "wait 0.5", "click JoinRoomButton", "wait 0.5");
            Until(() => PhotonNetwork.PlayerList.Length == 3, what: "bob and carol join");
            Do("click StartButton");
            foreach (Peer p in victims) p.Run("wait 2.5");
            Until(() => GameObject.FindGameObjectsWithTag("Player").Length == 3, what: "three players");
            // both are dealt a deadly hit at once, each client learning of its own death before the other's
            foreach (GameObject victim in GameObject.FindGameObjectsWithTag("Player").Where(g => !g.GetComponent<PhotonView>().IsMine))
                victim.GetComponent<PhotonView>().RPC("DealDamage", RpcTarget.AllBuffered, PhotonNetwork.LocalPlayer, 100f, 100f, false);
            foreach (Peer p in victims) p.Run("wait 0.3");
            // Two kills must give 2, both in the HUD score and in Kills, whatever order the two
            // deaths arrive in.
            Until(() => Look().Contains(Hud + "MyScore \"my score : 2\""), what: "both kills scored");
            Assert.Equal(2, PhotonNetwork.LocalPlayer.CustomProperties["Kills"]);
        }

        [Fact]
        public void ScoreTwentyWinsAndTheWinnerSceneDancesListsAndReturnsToTheLobby()
        {
            Peer bob = Match();
            // bob starts at 19, so one kill makes 20 and wins; as top scorer he is master, which
            // the 100 shield on his screen shows.
            PhotonNetwork.PlayerList.Single(p => !p.IsLocal).SetCustomProperties(new Hashtable { { "Score", 19 } });
            Assert.Contains(Hud + "ShieldText \"Sheild : 100/100\"", bob.Run("wait 0.2", "look")); // bob is master
            Face(-3);
            Do(AimAtHead);
            // alice's one hit leaves bob 71 health and 61 shield.
            Shoot();
            bob.Run("mouse 90 0", AimAtHead, "wait 0.3"); // bob turns round to alice
            // Three hits kill alice (50 shield: 11/71, then 0/14, then dead), scoring bob's 20th
            // point.
            for (int i = 0; i < 3; i++) Shoot(bob);
            string screen = bob.Run("wait 0.2", "look"); // the killer's shield refills
            // The kill refills bob's shield to 100, and the match-end countdown starts at 5, first
            // on his screen, then on alice's.
            Assert.Contains(Hud + "HealthText \"Health : 71/100\"", screen);
            Assert.Contains(Hud + "ShieldText \"Sheild : 100/100\"", screen);
            Assert.Contains("text WinningStatus/Canvas/MatchEndanace \"Match ends in 5\"", screen);
            UntilShown("text WinningStatus/Canvas/MatchEndanace \"Match ends in 5\"");
            UntilShown("Match ends in 2");
            Until(() => Look().StartsWith("scene WinnerScene"), what: "WinnerScene");
            Assert.Contains("scene WinnerScene", bob.Run("wait 0.5", "look"));

            Assert.Contains("text Canvas/WinnerName \"bob\"", Look());
            // Each row under LabelContent becomes 'name score KD indicator', the last true only on
            // alice's own row.
            var rows = Find("LabelContent").transform.Cast<Transform>().Select(r => string.Join(" ",
                new[] { "PlayerNameText", "Score", "KD" }.Select(n => r.Find(n).GetComponent<UnityEngine.UI.Text>().text))
                + " " + r.Find("PlayerIndicator").gameObject.activeSelf);
            Assert.Equal(new[] { "bob 20 1/0 False", "alice 0 0/1 True" }, rows);

            // Keys pick the winner's dance: Alpha2 gives DanceNumber 1 (Macarena), Alpha4 gives 3
            // (Robot).
            Assert.Contains("state=Macarena DanceNumber=1", bob.Run("key Alpha2", "wait 0.1", "look WinnerAvatar(Clone)"));
            Assert.Contains("state=Robot DanceNumber=3", bob.Run("key Alpha4", "wait 0.1", "look WinnerAvatar(Clone)"));
            // The dance bob picks reaches alice's screen, and her own Alpha1 leaves it as Robot,
            // so only the winner changes it.
            Until(() => Look("WinnerAvatar(Clone)").Contains("state=Robot"), what: "the dance on alice's screen");
            Assert.Contains("state=Robot DanceNumber=3", Do("key Alpha1", "wait 0.1", "look WinnerAvatar(Clone)"));

            bob.Run("wait 14");
            // Within 20 s both clients return to LobbyScene with every Score back to 0.
            Until(() => Look().StartsWith("scene LobbyScene"), 20, "LobbyScene");
            Assert.All(PhotonNetwork.PlayerList, p => Assert.Equal(0, p.CustomProperties["Score"]));
            Assert.Contains("scene LobbyScene", bob.Run("wait 0.5", "look"));
        }
    }
}
