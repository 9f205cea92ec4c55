/*
 * Checks chat as a player meets it on a host scene: two lines sent with no game time between them
 * get a warning and only the first is shown, player commands answer in the chat box, admin
 * commands act only for the pirate named by -admin, and running drains and restores energy as game
 * time is stepped. Each test builds a fresh scene with Scene.Start, and the Game collection runs
 * these tests one at a time.
 */
using GrandLine;
using UnityEngine;
using Xunit;

namespace GrandLine.Tests
{
    /// <summary>Chat, the "/" commands (the admin ones only for admins), and running.</summary>
    [Collection("Game")]
    public class ChatTests
    {
        [Fact]
        public void ChatReachesTheChatBoxButABurstIsTooFastAndThePlayerCommandsAnswer()
        {
            Scene.Start("-host", "-name", "Zoro", "-password", "swords1");
            var zoro = Pirates.Host();
            // No frames are stepped between these two lines, so the second is refused with the
            // too-fast warning and never reaches the box.
            zoro.Say("Ahoy");
            zoro.Say("again");
            Assert.True(Pirates.Shown("Zoro: Ahoy"));
            Assert.True(Pirates.Shown("You're talking too fast."));
            Assert.False(Pirates.Shown("Zoro: again"));

            Pirates.Say(zoro, "/help");
            Assert.True(Pirates.Shown("/invite NAME, /join NAME, /leave, /party, /trade NAME, /abandon"));
            Pirates.Say(zoro, "/abandon");
            Assert.True(Pirates.Shown("You've no contract to abandon."));
            // With a contract count of 5 the same /abandon that just found no contract now tears
            // one up, and HasContract then reads false.
            zoro.ContractCount.Value = 5;
            Pirates.Say(zoro, "/abandon");
            Assert.True(Pirates.Shown("You tear up the contract."));
            Assert.False(zoro.HasContract);
        }

        [Fact]
        public void AdminCommandsWorkForAnAdminOnly()
        {
            Scene.Start("-host", "-name", "Zoro", "-password", "swords1", "-admin", "Zoro");
            var zoro = Pirates.Host();
            // Usopp joins without being named by -admin, so his /level 50 is refused and his level
            // stays at 1.
            var usopp = Pirates.Of(Pirates.Join("Usopp", "slingshot"));
            Pirates.Say(usopp, "/level 50");
            Assert.True(Pirates.Shown("You are not an admin on this server."));
            Assert.Equal(1, usopp.Level.Value);

            foreach (string line in new[] { "/level 20", "/give 15 3", "/skill fishing 30", "/berries 500", "/flag kaya", "/tp orange", "/crew" })
                Pirates.Say(zoro, line);
            // Hp is dropped to 1 first, so /heal can only pass the check by raising it all the way
            // to MaxHp.
            zoro.Hp.Value = 1;
            Pirates.Say(zoro, "/heal");
            // One tuple checks every command above: /crew must leave the pirate with the whole
            // catalog, and /tp orange must leave orange as the nearest island.
            Assert.Equal((20, 3, 30, 500, true, "orange", CrewCatalog.Instance.Crew.Count, zoro.MaxHp.Value),
                (zoro.Level.Value, zoro.CountInBag(15), zoro.SkillLevel(Skill.Fishing), zoro.Berries.Value, zoro.HasFlag("kaya"),
                 Islands.Nearest(zoro.transform.position).Id, zoro.Crew.Count, zoro.Hp.Value));
            Assert.True(Pirates.Shown("[admin] Healed."));
        }

        [Fact]
        public void RunningDrainsEnergyWhileMovingAndItComesBack()
        {
            Scene.Start("-host", "-name", "Zoro", "-password", "swords1");
            var zoro = Pirates.Host();
            zoro.ToggleRun();
            Assert.True(zoro.Running.Value);
            zoro.WalkTo(zoro.transform.position + new Vector3(20f, 0f, 0f));
            Scene.Run(2f);
            int drained = zoro.RunEnergy.Value;
            // After two game seconds of running toward a point 20 units away, energy must read
            // between 94 and 97.
            Assert.InRange(drained, 94, 97);
            Scene.Run(6f);
            // Six more seconds later energy must stand above that reading, which shows it coming
            // back.
            Assert.True(zoro.RunEnergy.Value > drained);
        }
    }
}
