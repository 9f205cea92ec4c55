/*
 * Checks mobs, bosses, drops, fires, deaths and network visibility on a host whose character is
 * saved into a fresh folder first, so each test picks his level, berries, bag and position. Host
 * points GameArgs.CommandLine at that folder before CharacterStore.Save runs and then starts the
 * scene with the same -saves folder, so the saved character is the one that logs in. Extra
 * arguments such as -autofight, -boss or -pickup pass through to the scene. Tests find mobs and
 * bosses by scanning scene objects, act on them directly and step game time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace GrandLine.Tests
{
    [Collection("Game")]
    public class MobTests
    {
        /// <summary>The host's scene with Zoro saved at a level, with berries and a bag, standing
        /// where given (Shells Town's camp by default), then run until he is in the world.</summary>
        static PlayerController Host(int level, int berries, int[] bag, Vector3? at, params string[] args)
        {
            string saves = Scene.TempDir();
            GameArgs.CommandLine = new[] { "GrandLine", "-saves", saves };
            // XP comes from XpForLevel so that the level asked for is the one loaded; a null bag
            // becomes an empty list.
            var zoro = new CharacterData { Name = "Zoro", Xp = CombatMath.XpForLevel(level), Berries = berries, Inventory = new List<int>(bag ?? new int[0]) };
            // With no position given, Zoro stands 8 units toward -z from Shells Town's camp.
            zoro.Position = at ?? Islands.ShellsTown.Camp + new Vector3(0f, 0f, -8f);
            new CharacterStore().Save(zoro);
            Scene.Start(new[] { "-host", "-name", "Zoro", "-password", "swords1", "-saves", saves }.Concat(args).ToArray());
            return Scene.LocalPirate();
        }

        /// <summary>
        /// First throws when no combatant of the type has the name.
        /// </summary>
        static T Named<T>(string name) where T : Combatant =>
            Object.FindObjectsByType<T>(FindObjectsSortMode.None).First(m => m.Name.Value.ToString() == name);

        static Boss BossOf(string flag) => Object.FindObjectsByType<Boss>(FindObjectsSortMode.None).First(b => b.FlagId == flag);

        /// <summary>
        /// Only spawned items count, so an item that has been picked up and despawned is not lying
        /// anywhere.
        /// </summary>
        static GroundItem[] Lying(int itemId) =>
            Object.FindObjectsByType<GroundItem>(FindObjectsSortMode.None).Where(g => g.IsSpawned && g.ItemId.Value == itemId).ToArray();

        [Fact]
        public void FightingTheNearestMobPaysTheKillIntoTheQuestAndTheContract()
        {
            // At level 30 the autoplay and autofight arguments do the fighting; the first point of
            // quest progress must also pay XP and berries, set the quest to marines and move the
            // Shells Town contract of 3 on to 1.
            var zoro = Host(30, 0, null, null, "-autoplay", "-autofight", "-ability", "0");
            zoro.SetContract(Islands.ShellsTown, 3);
            int xp = zoro.Xp.Value;

            Scene.RunUntil(() => zoro.QuestProgress.Value >= 1, 60f);

            Assert.Equal("marines", zoro.QuestId.Value.ToString());
            Assert.True(zoro.Xp.Value > xp);
            Assert.True(zoro.Berries.Value > 0);
            Assert.Equal(1, zoro.ContractProgress.Value);
        }

        [Fact]
        public void TheMendHealsWhileAFarMobIsTargeted()
        {
            var zoro = Host(30, 0, null, null, "-admin", "Zoro");
            // The admin's /crew sanji adds the crew member, and attacking the nearest mob leaves
            // it targeted while ability 4 is used at 1 hp.
            Pirates.Say(zoro, "/crew sanji");
            zoro.Attack(zoro.Nearest<Mob>());
            zoro.Hp.Value = 1;

            zoro.UseAbilityRpc(4);
            Scene.Run(3f);

            Assert.True(Pirates.Shown("Hearty Meal. +"));
        }

        [Fact]
        public void ABossGrantsItsFlagToItsKillerAndDropsItsLoot()
        {
            // At level 40, with the boss and autofight arguments, Morgan's flag must reach Zoro
            // within 90 seconds; the boss is then dead, exactly one item 7 lies on the ground, and
            // the quest is marines.
            var zoro = Host(40, 0, null, null, "-boss", "-boss-delay", "5", "-autofight");
            var morgan = BossOf("morgan");

            Scene.RunUntil(() => zoro.HasFlag("morgan"), 90f);

            Assert.True(morgan.Dead.Value);
            Assert.Single(Lying(7));
            Assert.Equal("marines", zoro.QuestId.Value.ToString());
        }

        [Fact]
        public void ADropLiesOnTheGroundUntilPickedUp()
        {
            // Standing at the spawn with the pickup arguments, a Marine Cap dropped 3 units east
            // must reach the bag within 20 seconds, leaving no item 4 on the ground.
            var zoro = Host(30, 0, null, Islands.ShellsTown.Spawn, "-pickup", "-pickup-delay", "5");
            var cap = MobSpawner.Instance.DropItem(4, zoro.transform.position + new Vector3(3f, 0f, 0f));
            Assert.Equal("Marine Cap", cap.Name.Value.ToString());

            Scene.RunUntil(() => zoro.Inventory.Contains(4), 20f);

            Assert.Empty(Lying(4));
        }

        [Fact]
        public void APlayerKilledByAMobLosesSomeBerriesAndRespawns()
        {
            // A level-1 pirate with 1000 berries and the boss argument must die within 90 seconds
            // holding 950, then come back within five seconds at full hp within 4 units of Shells
            // Town's spawn.
            var zoro = Host(1, 1000, null, null, "-boss", "-boss-delay", "5");

            Scene.RunUntil(() => zoro.Dead.Value, 90f);
            Assert.Equal(950, zoro.Berries.Value);
            Scene.RunUntil(() => !zoro.Dead.Value, 5f);

            Assert.Equal(zoro.MaxHp.Value, zoro.Hp.Value);
            Assert.True(Vector3.Distance(zoro.transform.position, Islands.ShellsTown.Spawn) < 4f);
        }

        [Fact]
        public void ALitFireBurnsOutToAshes()
        {
            // With items 70 and 58 in the bag and the light arguments, a BurnOut must appear
            // within 60 seconds, and then one item 71 must lie on the ground with no BurnOut still
            // spawned.
            var zoro = Host(1, 0, new[] { 70, 58 }, Islands.ShellsTown.Spawn, "-light", "-light-delay", "5");

            Scene.RunUntil(() => Object.FindObjectsByType<BurnOut>(FindObjectsSortMode.None).Any(), 60f);
            Scene.RunUntil(() => Lying(71).Length == 1, 70f);

            Assert.DoesNotContain(Object.FindObjectsByType<BurnOut>(FindObjectsSortMode.None), b => b.IsSpawned);
        }

        [Fact]
        public void InterestManagementHidesAFarMobFromAPlayerAndShowsItOnceNear()
        {
            Host(30, 0, null, null);
            var net = NetworkManager.Singleton;
            var login = new LoginPayload { Name = "Nami", Password = Passwords.ClientDigest("Nami", "oranges1"), Create = true, Version = BuildInfo.Version };
            ulong id = net.ConnectInProcessClient(Encoding.UTF8.GetBytes(JsonUtility.ToJson(login)));
            // Each check sleeps 10 ms of real time as well as stepping a frame, until Nami's
            // client is connected and has a player object.
            Scene.RunUntil(() => { System.Threading.Thread.Sleep(10); return net.ConnectedClients.TryGetValue(id, out var c) && c.PlayerObject != null; });
            var nami = net.ConnectedClients[id].PlayerObject.transform;
            var marine = Named<Mob>("Marine").NetworkObject;

            // At Little Garden the Marine must drop out of Nami's view within three seconds while
            // the server still sees it; back at Shells Town it must show again.
            nami.position = Islands.LittleGarden.Spawn;
            Scene.RunUntil(() => !marine.IsNetworkVisibleTo(id), 3f);
            Assert.True(marine.IsNetworkVisibleTo(NetworkManager.ServerClientId));
            nami.position = Islands.ShellsTown.Spawn;
            Scene.RunUntil(() => marine.IsNetworkVisibleTo(id), 3f);
        }

        [Fact]
        public void DropsAreRolledByTheirChancesAndFallForTheKiller()
        {
            var zoro = Host(30, 0, null, Islands.ShellsTown.Spawn);
            var marine = Named<Mob>("Marine");
            // A chance of 1 always drops and a chance of 0 never does, so the 999-damage kill must
            // leave one item 1, no item 2, and that drop owned by Zoro's client.
            marine.Drops = new[] { new DropEntry { ItemId = 1, Chance = 1f }, new DropEntry { ItemId = 2, Chance = 0f } };

            marine.TakeDamage(999, zoro);

            Assert.True(marine.Dead.Value);
            Assert.Single(Lying(1));
            Assert.Empty(Lying(2));
            Assert.Equal(zoro.OwnerClientId, Lying(1)[0].OwnerClientId);
        }

        [Fact]
        public void AMobRespawnsAtHomeWithFullHpAfterItsTime()
        {
            var zoro = Host(30, 0, null, Islands.ShellsTown.Spawn);
            var marine = Named<Mob>("Marine");
            Vector3 home = marine.transform.position;
            // The Marine is moved 2 units off its home first, so coming back at home position is
            // part of what is checked.
            marine.transform.position += new Vector3(2f, 0f, 0f);

            marine.TakeDamage(999, zoro);
            // One second before RespawnSeconds it is still dead; half a second past them it must
            // be alive at full hp, at its home and at a level within Shells Town's range.
            Scene.Run(marine.RespawnSeconds - 1f);
            Assert.True(marine.Dead.Value);
            Scene.Run(1.5f);

            Assert.True(marine.IsAlive);
            Assert.Equal(marine.MaxHp.Value, marine.Hp.Value);
            Assert.InRange(marine.Level.Value, Islands.ShellsTown.LevelFrom, Islands.ShellsTown.LevelTo);
            Assert.Equal(home, marine.transform.position);
        }

        [Fact]
        public void WaxTakesHitsFirstMeltsThreeTimesFasterUnderSpecialsAndSetsAgain()
        {
            var zoro = Host(30, 0, null, Islands.ShellsTown.Spawn);
            var mr3 = BossOf("mr3");
            // Wax starts at half the boss's max hp; setting it to 20 makes the trace exact.
            Assert.Equal(mr3.MaxHp.Value / 2, mr3.Wax.Value);
            int hp = mr3.Hp.Value;
            mr3.Wax.Value = 20;

            Assert.Equal(0, mr3.PreviewDamage(5, ability: true));
            // A special of 5 melts 15 wax, 20 down to 5, and lands nothing; a plain hit of 3 then
            // melts just 3, leaving 2, with hp unchanged through both.
            mr3.TakeDamage(5, zoro, ability: true);
            Assert.Equal((5, hp), (mr3.Wax.Value, mr3.Hp.Value));
            mr3.TakeDamage(3, zoro);
            Assert.Equal((2, hp), (mr3.Wax.Value, mr3.Hp.Value));

            // The last 2 wax melt under a third of a special's blow: 9 of 10 land.
            Assert.Equal(9, mr3.PreviewDamage(10, ability: true));
            mr3.TakeDamage(10, zoro, ability: true);
            Assert.Equal((0, hp - 9), (mr3.Wax.Value, mr3.Hp.Value));

            Scene.Run(Boss.WaxSetsAfter + 2f);
            // Two seconds past WaxSetsAfter the wax has partly set again: above 0 and below
            // MaxWax.
            Assert.InRange(mr3.Wax.Value, 1, mr3.MaxWax - 1);
        }

        [Fact]
        public void OtherBossesTakeWhatTheirQuestsPromise()
        {
            Host(30, 0, null, Islands.ShellsTown.Spawn);
            var smoker = BossOf("smoker");
            // Smoker takes nothing from a plain 10 and all of a special 10; Krieg takes 5 of a
            // plain 10.
            Assert.Equal((0, 10), (smoker.PreviewDamage(10), smoker.PreviewDamage(10, ability: true)));
            Assert.Equal(5, BossOf("krieg").PreviewDamage(10));

            // Buggy can't be touched while his crew stand round him.
            var buggy = BossOf("buggy");
            Assert.Equal(0, buggy.PreviewDamage(10));
            foreach (var pirate in Object.FindObjectsByType<Mob>(FindObjectsSortMode.None).Where(m => m.DisplayName == "Buggy Pirate"))
                pirate.TakeDamage(999, null);
            Assert.Equal(10, buggy.PreviewDamage(10));

            buggy.Expose(5f);
            Assert.Equal(15, buggy.PreviewDamage(10));
        }
    }
}
