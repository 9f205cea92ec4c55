/*
 * Plays the world's jobs on a real host started from a save file. Each test writes Zoro's
 * character with a position, bag, berries and flags, then starts the host with dev hooks, each
 * paired with a -…-delay. It then runs frames until the bag, berries, flags or position show the
 * job's result. Village and Islands supply the spots where each job begins, so a change to a
 * layout moves these starting points too.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace GrandLine.Tests
{
    /// <summary>The world's jobs, each from the host's start with the game's dev hooks, by a saved
    /// pirate standing where the job begins.</summary>
    [Collection("Game")]
    public class WorldTests
    {
        static readonly IslandDef Shells = Islands.ShellsTown;

        /// <summary>Zoro's save, then the host started with the hooks; returns the local pirate.</summary>
        static PlayerController Play(Vector3 at, CharacterData me, params string[] hooks)
        {
            // The save is written before the host starts, so the host loads Zoro at this position
            // with this bag, berries and flags.
            string dir = Scene.TempDir();
            me.Name = "Zoro";
            me.Position = at;
            File.WriteAllText(Path.Combine(dir, "zoro.json"), JsonUtility.ToJson(me));
            PlayerController.PendingSail = -1;   // a refused sail leaves its choice behind
            Scene.Start(new[] { "-host", "-name", "Zoro", "-password", "swords1", "-saves", dir }.Concat(hooks).ToArray());
            return Scene.LocalPirate();
        }

        static Vector3 Counter(Village.Kind kind) => Village.Counter(Shells, Village.Find(kind));

        [Fact]
        public void ShopSellsAHatchetAtItsValue()
        {
            var me = Play(Counter(Village.Kind.Store), new CharacterData { Berries = 100 }, "-shop", "-buy", "56", "-buy-delay", "2");
            Scene.RunUntil(() => me.CountInBag(56) == 1, 10f);
            // 100 berries minus item 56's price leaves 80, so the price is 20.
            Assert.Equal(80, me.Berries.Value);
            // The shopkeeper stands just inside the doorway, on the side facing the square.
            var store = Village.Find(Village.Kind.Store);
            Vector3 shop = me.Nearest<ShopNpc>().transform.position;
            // The shopkeeper is compared with the store's two local points at z = D/2 and z =
            // -D/2, and she must be nearer the first.
            Assert.True(Vector3.Distance(shop, Village.At(Shells, store, new Vector3(0, 0, store.D / 2))) < Vector3.Distance(shop, Village.At(Shells, store, new Vector3(0, 0, -store.D / 2))));
            // Her name plate is not a player's.
            var plate = HudController.Instance.GetComponent<UIDocument>().rootVisualElement.Query<Label>(className: "plate-name").Where(l => l.text == "Shopkeeper").First();
            Assert.False(plate.ClassListContains("player"));
        }

        [Fact]
        public void ShopStocksTheToolsAndPaysTwoFifthsOfAValue()
        {
            var me = Play(Counter(Village.Kind.Store), new CharacterData { Berries = 10, Inventory = new List<int> { 7 } });
            var shop = me.Nearest<ShopNpc>();
            // Item 7 is not in this list, and with 10 berries its buy changes nothing; the sell
            // then removes the only item 7 and adds 120, which is two fifths of a value of 300.
            Assert.All(new[] { 2, 56, 57, 70, 72 }, id => Assert.True(shop.Sells(id)));
            me.BuyRpc(shop.NetworkObjectId, 7);
            Assert.Equal(10, me.Berries.Value);
            me.SellRpc(shop.NetworkObjectId, 0);
            Assert.Equal(10 + 120, me.Berries.Value);
            Assert.Equal(0, me.CountInBag(7));
        }

        [Fact]
        public void BankKeepsTheBagAndGivesBackAStack()
        {
            var me = Play(Counter(Village.Kind.Bank), new CharacterData { Inventory = new List<int> { 2, 2, 56 } },
                          "-bank", "-bank-delay", "1", "-deposit-all", "-deposit-all-delay", "2", "-withdraw", "-withdraw-delay", "3");
            // The bank opens at 1 s, deposit-all runs at 2 s and withdraw at 3 s, so 4 seconds
            // covers all three. Everything goes in, and the withdraw returns the stack of both
            // item 2s, leaving item 56 banked.
            Scene.Run(4f);
            Assert.Equal(new[] { 56 }, me.BankIds.ToList());
            Assert.Equal(2, me.CountInBag(2));
            Assert.Equal(0, me.CountInBag(56));
        }

        [Fact]
        public void FerryTakesTheFareOnlyToAnOpenedIsland()
        {
            var me = Play(Shells.Dock, new CharacterData { Berries = 100 }, "-ferry", "-ferry-delay", "1");
            Scene.Run(3f);
            // Without the morgan flag the ferry leaves the pirate at Shells Town and charges
            // nothing.
            Assert.Equal("shells", Islands.Nearest(me.transform.position).Id);
            Assert.Equal(100, me.Berries.Value);

            // With morgan set, the ferry reaches Orange Town and takes exactly that island's Fare.
            me = Play(Shells.Dock, new CharacterData { Berries = 100, Flags = new List<string> { "morgan" } }, "-ferry", "-ferry-delay", "1");
            Scene.RunUntil(() => Islands.Nearest(me.transform.position).Id == "orange", 5f);
            Assert.Equal(100 - Islands.OrangeTown.Fare, me.Berries.Value);
        }

        [Fact]
        public void OwnShipStowsTheBagAndSailsFree()
        {
            var me = Play(Shells.Dock, new CharacterData { Berries = 100, Flags = new List<string> { "merry", "morgan" }, Inventory = new List<int> { 2, 56 } },
                          "-chart", "ship", "-chart-delay", "1", "-stowall", "-stowall-delay", "3", "-sail", "orange", "-sail-delay", "4");
            Scene.RunUntil(() => Islands.Nearest(me.transform.position).Id == "orange", 8f);
            // The hold keeps the stowed items in their bag order, and sailing with merry costs no
            // berries.
            Assert.Equal(new[] { 2, 56 }, me.Hold.ToList());
            Assert.Equal(100, me.Berries.Value);
        }

        [Fact]
        public void ShipRefusesAStrangerAndALockedIsland()
        {
            var me = Play(Shells.Dock, new CharacterData { Flags = new List<string> { "morgan" } }, "-sail", "orange", "-sail-delay", "1");
            Scene.Run(3f);
            Assert.Equal("shells", Islands.Nearest(me.transform.position).Id);
            // A FareTo of -1 marks a refusal: here the pirate lacks merry, and in the second case
            // lacks morgan.
            Assert.Equal(-1, me.Nearest<ShipNpc>().FareTo(me, Islands.OrangeTown));

            me = Play(Shells.Dock, new CharacterData { Flags = new List<string> { "merry" } }, "-sail", "orange", "-sail-delay", "1");
            Scene.Run(3f);
            Assert.Equal("shells", Islands.Nearest(me.transform.position).Id);
            Assert.Equal(-1, me.Nearest<ShipNpc>().FareTo(me, Islands.OrangeTown));
        }

        [Fact]
        public void ZoroJoinsWhenAsked()
        {
            var me = Play(Shells.Spawn, new CharacterData(), "-recruit", "-recruit-delay", "1");
            Scene.RunUntil(() => me.HasCrew("zoro"), 6f);
        }

        [Fact]
        public void KayaGivesTheShipAndHerGiftAfterKuro()
        {
            // With the kuro flag set, Kaya's hook sets merry and adds one item 23 to the bag.
            var me = Play(Islands.SyrupVillage.Spawn, new CharacterData { Flags = new List<string> { "kuro" } }, "-kaya", "-kaya-delay", "1");
            Scene.RunUntil(() => me.HasFlag("merry"), 6f);
            Assert.Equal(1, me.CountInBag(23));
        }

        [Fact]
        public void BoardPostsTheIslandsContractAndANewPosterAfterTheCooldown()
        {
            // The second delay is formatted with the invariant culture so its decimal point reads
            // the same in any locale; it falls two seconds after the first poster's cooldown ends.
            var me = Play(Shells.SpawnAt(5f, 1f), new CharacterData(), "-board", "-board-delay", "1", "-board2", "-board2-delay", (BountyBoard.Cooldown + 2f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Scene.RunUntil(() => me.HasContract, 3f);
            Assert.Equal("Marine", me.ContractTarget.Value.ToString());
            int first = me.ContractCount.Value;
            // A fresh contract names Marine and asks for between 3 and 8 of them.
            Assert.InRange(first, 3, 8);
            me.ClearContract();
            // Clearing the contract lets -board2 post a new one after the cooldown, and its count
            // must differ from the first.
            Scene.RunUntil(() => me.HasContract, BountyBoard.Cooldown + 3f);
            Assert.NotEqual(first, me.ContractCount.Value);
        }

        [Fact]
        public void FinishedContractPaysOnce()
        {
            // The save holds an Orange Town contract already at 4 of 4, so the board at 1 s pays
            // Reward(OrangeTown, 4) from zero berries and adds the island's ContractBounty.
            var me = Play(Shells.SpawnAt(5f, 1f), new CharacterData
            {
                ContractIsland = "orange", ContractTarget = "Buggy Pirate", ContractCount = 4, ContractProgress = 4,
            }, "-board", "-board-delay", "1", "-board2", "-board2-delay", "3");
            Scene.Run(2f);
            int paid = BountyBoard.Reward(Islands.OrangeTown, 4);
            Assert.Equal(paid, me.Berries.Value);
            Assert.Equal(Islands.OrangeTown.ContractBounty, me.Bounty.Value);
            Assert.False(me.HasContract);
            // Two more seconds let -board2 fire at 3 s: it posts a new Marine contract but pays
            // nothing again.
            Scene.Run(2f);
            Assert.Equal(paid, me.Berries.Value);
            Assert.Equal("Marine", me.ContractTarget.Value.ToString());
        }

        [Fact]
        public void ChoppingAPalmGivesLogs()
        {
            // With item 56 in the bag, chopping at the grove yields item 58.
            var me = Play(Village.GroveAt(Shells), new CharacterData { Inventory = new List<int> { 56 } }, "-chop", "-chop-delay", "1");
            Scene.RunUntil(() => me.CountInBag(58) > 0, 30f);
        }

        [Fact]
        public void MiningAQuarryRockGivesOre()
        {
            var me = Play(Village.QuarryAt(Shells), new CharacterData { Inventory = new List<int> { 57 } }, "-mine", "-mine-delay", "1");
            // Either item 62 or item 63 counts as ore from the rock.
            Scene.RunUntil(() => me.CountInBag(62) + me.CountInBag(63) > 0, 30f);
        }

        [Fact]
        public void FishingOffTheDockCatchesSardines()
        {
            var me = Play(Shells.Dock, new CharacterData(), "-fish", "-fish-delay", "1");
            Scene.RunUntil(() => me.CountInBag(27) > 0, 30f);
        }

        [Fact]
        public void TheTavernRangeCooksFish()
        {
            var tavern = Village.Find(Village.Kind.Tavern);
            var me = Play(Village.At(Shells, tavern, Vector3.zero), new CharacterData { Inventory = new List<int> { 27, 27 } }, "-cook", "-cook-delay", "1");
            Scene.RunUntil(() => me.CountInBag(27) == 0, 10f);
            // Both fish are used, and each becomes item 28 or item 37, so the two counts add up to
            // 2.
            Assert.Equal(2, me.CountInBag(28) + me.CountInBag(37));
        }

        /// <summary>-smith walks to the station and opens its recipe board; the first recipe is then
        /// chosen as the board's click would.</summary>
        static PlayerController Smith(string station, params int[] bag)
        {
            var me = Play(Village.At(Shells, Village.Find(Village.Kind.Smithy), Vector3.zero), new CharacterData { Inventory = bag.ToList() },
                          "-smith", station, "-smith-delay", "1");
            // Two seconds let the hook at 1 s walk to the station and open its board before
            // SmithRpc picks recipe 0.
            Scene.Run(2f);
            var at = me.Nearest<SmithingStation>();
            me.SmithRpc(at.NetworkObjectId, 0, 1);
            return me;
        }

        [Fact]
        public void TheFurnaceSmeltsABronzeBar()
        {
            // Items 62 and 63, the two ores the quarry can yield, smelt into one BronzeBar.
            var me = Smith("furnace", 62, 63);
            Scene.RunUntil(() => me.CountInBag(Smithing.BronzeBar) == 1, 5f);
        }

        [Fact]
        public void TheAnvilForgesABronzeDagger()
        {
            var me = Smith("anvil", Smithing.BronzeBar, Smithing.Hammer);
            // The BronzeBar and the Hammer forge item 78.
            Scene.RunUntil(() => me.CountInBag(78) == 1, 5f);
        }

        [Fact]
        public void ALapOfTheCourse()
        {
            var course = AgilityCourse.Shells;
            var me = Play(course.World(course.Obstacles[0].Start), new CharacterData(), "-lap", "-lap-delay", "1");
            // A full lap earns every obstacle's Xp plus the course's LapXp, and agility XP must
            // reach exactly that sum from zero.
            int lap = course.Obstacles.Sum(o => o.Xp) + course.LapXp;
            Scene.RunUntil(() => me.SkillXp[(int)Skill.Agility] == lap, 60f);
        }
    }
}
