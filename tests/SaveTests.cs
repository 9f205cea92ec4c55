/*
 * Checks that a character file makes the full round trip: a filled-in CharacterData is written as
 * JSON into a fresh save folder, loaded at host login, then written back on logout and compared
 * with the original. A second test shows that a disconnect, the autosave timer and quitting each
 * write the file. Read loads name.json from the -saves folder in use.
 */
using System.Collections.Generic;
using System.IO;
using GrandLine;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace GrandLine.Tests
{
    /// <summary>What a pirate has is written when they leave, and comes back whole at the next login.</summary>
    [Collection("Game")]
    public class SaveTests
    {
        static CharacterData Read(string name) =>
            JsonUtility.FromJson<CharacterData>(File.ReadAllText(Path.Combine(GameArgs.Get("-saves"), name + ".json")));

        [Fact]
        public void EverythingSavedComesBackAtLoginAndIsWrittenBackOnLogout()
        {
            string saves = Scene.TempDir();
            var saved = new CharacterData
            {
                Name = "Luffy", SecretHash = "", Xp = 3000, Level = CombatMath.LevelFor(3000), Berries = 321, Hp = 5, Position = Islands.ShellsTown.Spawn + new Vector3(1f, 0f, 2f),
                Inventory = new List<int> { 15, 2 }, Equipment = new List<int> { 3, -1, 9, 11, -1 },
                Bank = new List<BankStack> { new BankStack { Id = 1, Count = 7 } }, BankBerries = 44, Hold = new List<int> { 5, 6 },
                SkillXp = new List<int> { 500, 0, 0, 0, 0, 0, 90 }, Flags = new List<string> { "kaya" }, QuestProgress = 3,
                Crew = new List<CrewSave> { new CrewSave { Id = "zoro", Level = CombatMath.LevelFor(40), Xp = 40, Hp = 1 } },
                ContractIsland = "shells", ContractTarget = "Marine", ContractCount = 5, ContractProgress = 2, Bounty = 1000, RunEnergy = 40f,
            };
            // The two items given plus 26 zeros make 28 inventory entries.
            for (int i = 2; i < 28; i++) saved.Inventory.Add(0);
            File.WriteAllText(Path.Combine(saves, "luffy.json"), JsonUtility.ToJson(saved));

            // The save has no password fields yet, so logging in with rubber1 sets one and logs
            // it.
            Scene.Start("-host", "-name", "Luffy", "-password", "rubber1", "-saves", saves);
            var luffy = Pirates.Host();
            Assert.True(Scene.Logged("Password set for Luffy"));
            // 321 berries, quest step 3, item 11 in equipment slot 3, one crew member, and 2 hold
            // items plus 1 bank stack, 3 in all.
            Assert.Equal((321, 3, 11, 1, 3), (luffy.Berries.Value, luffy.QuestProgress.Value, luffy.Equipment[3], luffy.Crew.Count, luffy.Hold.Count + luffy.BankIds.Count));

            GameBootstrap.Instance.Logout();
            Assert.True(Scene.Logged("Logged out"));
            var back = Read("luffy");
            // Run energy came back between 40 and 42.
            Assert.InRange(back.RunEnergy, 40f, 42f);
            back.RunEnergy = saved.RunEnergy;
            back.LastSeenUnix = saved.LastSeenUnix;
            // Run energy, last-seen time and the password hash, salt and iterations are copied
            // from the original, so the JSON comparison covers every other field.
            back.PasswordHash = saved.PasswordHash; back.PasswordSalt = saved.PasswordSalt; back.PasswordIterations = saved.PasswordIterations;
            Assert.Equal(JsonUtility.ToJson(saved), JsonUtility.ToJson(back));
        }

        [Fact]
        public void ADisconnectTheAutosaveAndQuittingEachWriteTheSave()
        {
            Scene.Start("-host", "-name", "Zoro", "-password", "swords1");
            var zoro = Pirates.Host();
            var nami = Pirates.Of(Pirates.Join("Nami", "oranges1"));
            nami.Berries.Value = 11;
            // Disconnecting Nami writes her 11 berries to nami.json.
            NetworkManager.Singleton.DisconnectClient(nami.OwnerClientId);
            Assert.Equal(11, Read("nami").Berries);

            zoro.Berries.Value = 22;
            // 31 game seconds in half-second frames must bring the autosave, which writes Zoro's
            // 22; quitting then writes 33.
            Engine.Run(31f, 0.5f);
            Assert.Equal(22, Read("zoro").Berries);

            zoro.Berries.Value = 33;
            Application.Quit();
            Assert.Equal(33, Read("zoro").Berries);
        }
    }
}
