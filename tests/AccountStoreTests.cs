/*
 * Checks the character store, the password helpers and the name rules. A character saved with
 * non-default values in every field must load back unchanged from a name given in any case and
 * with stray spaces. Saving must write exactly one JSON file, and an unknown name must load as
 * null. The password tests run a digest through Create and Verify and expect false for each wrong
 * or malformed input. The name theory pins the allowed first character and length range.
 */
using System.Collections.Generic;
using System.IO;
using GrandLine;
using UnityEngine;
using Xunit;

namespace GrandLine.Tests
{
    [Collection("Game")]
    public class AccountStoreTests
    {
        /// <summary>
        /// The command line is set before the store is built, so the store writes into the given
        /// folder; the single-file check below relies on this. Each test passes its own temporary
        /// directory, so no earlier saves are found.
        /// </summary>
        static CharacterStore StoreIn(string dir)
        {
            GameArgs.CommandLine = new[] { "GrandLine", "-saves", dir };
            return new CharacterStore();
        }

        [Fact]
        public void SavedCharacterLoadsBackWholeUnderAnyCaseOfItsName()
        {
            string dir = Scene.TempDir();
            var store = StoreIn(dir);
            // Every field holds a value other than its default, so a field the store drops or
            // resets would change the JSON compared below.
            var saved = new CharacterData
            {
                Name = "Nami Swan", Level = 7, Xp = 1234, Berries = 560, Hp = 41, RunEnergy = 37.5f,
                Flags = new List<string> { "merry", "arlong" }, Inventory = new List<int> { 3, 0, 12 },
                Equipment = new List<int> { 5, -1 }, Hold = new List<int> { 9 }, SkillXp = new List<int> { 10, 20 },
                QuestsDone = new List<string> { "q1" }, ContractIsland = "shells", ContractTarget = "Marine",
                Bank = new List<BankStack> { new BankStack { Id = 4, Count = 25 } },
                Crew = new List<CrewSave> { new CrewSave { Id = "zoro", Level = 3, Xp = 99, Hp = 30 } },
                QuestProgress = 2, Bounty = 1000, ContractCount = 5, ContractProgress = 1, BankBerries = 77, Running = true,
            };
            // Position is set on its own. After loading, HasPosition must be true and the vector
            // must come back exactly.
            saved.Position = new Vector3(1.5f, 2f, -3.25f);
            store.Save(saved);

            // The name differs in case and has spaces on both sides, so the lookup must trim the
            // name and ignore case.
            var loaded = store.Load("  NAMI swan ");
            Assert.NotNull(loaded);
            // Comparing the serialized forms checks every serialized field in one assertion.
            Assert.Equal(JsonUtility.ToJson(saved), JsonUtility.ToJson(loaded));
            Assert.True(loaded.HasPosition);
            Assert.Equal(new Vector3(1.5f, 2f, -3.25f), loaded.Position);
            // One character gives one file, so the save goes under a single normalised name.
            Assert.Single(Directory.GetFiles(dir, "*.json"));
            Assert.Null(store.Load("Nobody"));
        }

        [Fact]
        public void PasswordsVerifyOnlyTheRightDigestAgainstAWellFormedHash()
        {
            string digest = Passwords.ClientDigest("Zoro", "swords1");
            // The digest must not depend on the case of the name or on spaces around it, matching
            // the loose lookup above.
            Assert.Equal(digest, Passwords.ClientDigest(" zoro ", "swords1"));
            Passwords.Create(digest, out string salt, out string hash, out int iterations);

            Assert.True(Passwords.Verify(digest, salt, hash, iterations));
            Assert.False(Passwords.Verify(Passwords.ClientDigest("Zoro", "swords2"), salt, hash, iterations));
            // Each malformed input in turn (a hash that is not base64, a truncated hash, an empty
            // salt, zero iterations) must give false rather than an exception.
            Assert.False(Passwords.Verify(digest, salt, "not base64!", iterations));
            Assert.False(Passwords.Verify(digest, salt, hash.Substring(0, 8), iterations));
            Assert.False(Passwords.Verify(digest, "", hash, iterations));
            Assert.False(Passwords.Verify(digest, salt, hash, 0));
        }

        /// <summary>
        /// Valid names start with a letter and run 3 to 16 characters; spaces may follow the first
        /// letter, as in "Monkey D Luffy". "Ab" is 2 characters and "Abcdefghijklmnopq" is 17, so
        /// both fail on length.
        /// </summary>
        [Theory]
        [InlineData("Zoro", true)]
        [InlineData("Monkey D Luffy", true)]
        [InlineData("Ab", false)]
        [InlineData("1Zoro", false)]
        [InlineData("Zoro!", false)]
        [InlineData("Abcdefghijklmnopq", false)]
        [InlineData("", false)]
        public void NamesStartWithALetterAndRunThreeToSixteen(string name, bool valid)
            => Assert.Equal(valid, CharacterStore.IsValidName(name));
    }
}
