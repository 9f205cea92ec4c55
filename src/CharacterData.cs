using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Unity.Collections;
using UnityEngine;

namespace GrandLine
{
    // What is saved for one character, as JSON on the server's disk.
    [Serializable]
    public class CharacterData
    {
        public string Name;
        /// <summary>
        /// These are empty rather than null, so Verify rejects an unset password.
        /// </summary>
        public string PasswordHash = "";
        public string PasswordSalt = "";
        public string SecretHash;
        public int PasswordIterations;
        public int Level = 1;
        public int Xp;
        public int Berries;
        public int Hp;
        public List<CrewSave> Crew = new List<CrewSave>();
        public List<string> Flags = new List<string>();
        public List<int> Inventory = new List<int>();
        public List<int> Equipment = new List<int>();
        public List<int> Hold = new List<int>();
        public List<string> QuestsDone = new List<string>();
        public List<int> SkillXp = new List<int>();
        public string ContractIsland = "";
        public string ContractTarget = "";
        public List<BankStack> Bank = new List<BankStack>();
        public float RunEnergy = 100f;
        /// <summary>
        /// This stays false until Position is set, which tells a saved origin apart from "never
        /// placed".
        /// </summary>
        public bool HasPosition;
        public float X, Y, Z;
        public long LastSeenUnix;
        public int QuestProgress;
        public int Bounty;
        public int ContractCount;
        public int ContractProgress;
        public int BankBerries;
        public bool Running;

        public Vector3 Position
        {
            get { return new Vector3(X, Y, Z); }
            set
            {
                X = value.x; Y = value.y; Z = value.z;
                HasPosition = true;
            }
        }
    }

    [Serializable]
    public class CrewSave
    {
        public string Id;
        public int Level = 1;
        public int Xp;
        public int Hp;
    }

    // One stack in the bank, keyed by what the thing is.
    [Serializable]
    public class BankStack
    {
        public int Id;
        public int Count;
    }

    [Serializable]
    public class LoginPayload
    {
        public string Name;
        // Never the plain password: the client derives this and the server hashes it again,
        // so the server's file is not the key to the account.
        public string Password;
        public bool Create;
        public string Version;
        // One per machine, saved by the client.
        public string Secret;
    }

    // Characters are files under <persistentDataPath>/saves/<name>.json.
    public class CharacterStore
    {
        /// <summary>
        /// A name must start with a letter and be 3 to 16 characters long, using only letters,
        /// digits and spaces.
        /// </summary>
        static readonly Regex ValidName = new Regex(@"^[A-Za-z][A-Za-z0-9 ]{2,15}$");

        public static bool IsValidName(string name)
        {
            return !string.IsNullOrEmpty(name) && ValidName.IsMatch(name);
        }

        // SHA256 of a secret, as lowercase hex.
        public static string Hash(string secret)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // A null secret hashes the same as an empty string.
                byte[] bytes = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(secret ?? ""));
                var sb = new System.Text.StringBuilder(bytes.Length * 2);
                foreach (byte b in bytes)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        readonly string _dir;

        public CharacterStore()
        {
            // -saves overrides the directory, so several trees can play at once
            _dir = GameArgs.Get("-saves") ?? System.IO.Path.Combine(Application.persistentDataPath, "saves");
            System.IO.Directory.CreateDirectory(_dir);
            Debug.Log($"[GrandLine] Character store: {_dir}");
        }

        public CharacterData Load(string name)
        {
            string path = PathFor(name);
            // A missing file and an unreadable file both give null, so callers cannot tell them
            // apart.
            if (!System.IO.File.Exists(path))
            {
                return null;
            }
            try
            {
                return JsonUtility.FromJson<CharacterData>(System.IO.File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Debug.LogError($"[GrandLine] Could not read {path}: {e.Message}");
                return null;
            }
        }

        public void Save(CharacterData data)
        {
            data.LastSeenUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Write then swap, so a crash mid-write cannot leave half a file
            string path = PathFor(data.Name);
            string tmp = path + ".tmp";
            // Pretty-printed JSON is written to a sibling .tmp file first, in the same directory
            // as the target.
            System.IO.File.WriteAllText(tmp, JsonUtility.ToJson(data, true));
            System.IO.File.Move(tmp, path, true);
        }

        string PathFor(string name)
        {
            // Two names that trim and lowercase alike are the same account
            return System.IO.Path.Combine(_dir, name.Trim().ToLowerInvariant().Replace(' ', '_') + ".json");
        }
    }

    // What a password becomes, and how to check one against it. The client derives a digest from
    // the name and password (PBKDF2, 20000 rounds of SHA256); the server salts THAT with a PBKDF2
    // of its own (40000 rounds, 16 random bytes) and compares in constant time.
    public static class Passwords
    {
        public const int MinLength = 6;
        public const int MaxLength = 64;

        const int ClientIterations = 20000;
        const int ServerIterations = 40000;
        const int SaltBytes = 16;
        const int HashBytes = 32;

        public static string ClientDigest(string name, string password)
        {
            // The salt is the trimmed, lowercased name, so the same password gives different
            // digests for different characters but the same digest for names that differ only in
            // case.
            byte[] salt = System.Text.Encoding.UTF8.GetBytes("GrandLineOnline|" + (name ?? "").Trim().ToLowerInvariant());
            return Convert.ToBase64String(Pbkdf2(System.Text.Encoding.UTF8.GetBytes(password ?? ""), salt, ClientIterations));
        }

        public static void Create(string digest, out string salt, out string hash, out int iterations)
        {
            byte[] s = new byte[SaltBytes];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                rng.GetBytes(s);
            }
            salt = Convert.ToBase64String(s);
            iterations = ServerIterations; // stored with the hash, so changing this invalidates nothing
            hash = Convert.ToBase64String(Pbkdf2(System.Text.Encoding.UTF8.GetBytes(digest ?? ""), s, iterations));
        }

        // False for a malformed stored hash/salt too - a file someone edited by hand should not log in either
        public static bool Verify(string digest, string salt, string hash, int iterations)
        {
            // Checking these first means an unset or zeroed record never reaches the key
            // derivation.
            if (string.IsNullOrEmpty(salt) || string.IsNullOrEmpty(hash) || iterations <= 0)
            {
                return false;
            }
            byte[] stored, computed;
            try
            {
                stored = Convert.FromBase64String(hash);
                // Both Base64 decodes are inside the try, so bad text in either the hash or the
                // salt gives false instead of throwing.
                computed = Pbkdf2(System.Text.Encoding.UTF8.GetBytes(digest ?? ""), Convert.FromBase64String(salt), iterations);
            }
            catch (FormatException)
            {
                return false;
            }

            // If the lengths differ, diff is already non-zero, so a truncated stored hash never
            // matches even when its prefix does.
            int diff = stored.Length ^ computed.Length;
            for (int i = 0; i < Math.Min(stored.Length, computed.Length); i++)
            {
                diff |= stored[i] ^ computed[i];
            }
            return diff == 0; // XOR the whole way through, so the first wrong byte is not quicker to answer than the last
        }

        static byte[] Pbkdf2(byte[] secret, byte[] salt, int iterations)
        {
            using (var kdf = new System.Security.Cryptography.Rfc2898DeriveBytes(secret, salt, iterations, System.Security.Cryptography.HashAlgorithmName.SHA256))
            {
                // Every hash is 32 bytes, the size of one SHA256 block of output.
                return kdf.GetBytes(HashBytes);
            }
        }
    }
}
