using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GrandLine;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace GrandLine.Tests
{
    /// <summary>Logging in to the host's server: new names, returning ones, and the refusals with their reasons.</summary>
    [Collection("Game")]
    public class AccountTests
    {
        [Fact]
        public void ANewNameIsSavedLogsBackInAndTheRefusalsSayWhy()
        {
            Scene.Start("-host", "-name", "Zoro", "-password", "swords1", "-admin", "Zoro");
            var zoro = Pirates.Host();
            Assert.True(Scene.Logged("New character: Zoro"));
            Assert.True(File.Exists(Path.Combine(GameArgs.Get("-saves"), "zoro.json")));

            ulong nami = Pirates.Join("Nami", "oranges1");
            Assert.True(Scene.Logged("New character: Nami"));
            Assert.Equal("\"nami\" is already sailing.", Pirates.Refusal(Pirates.Join("nami", "oranges1")));
            NetworkManager.Singleton.DisconnectClient(nami);
            Assert.Equal("\"Nami\" is taken. Pick another name, or log in if it's yours.", Pirates.Refusal(Pirates.Join("Nami", "katana")));
            Pirates.Join("Nami", "oranges1", create: false);
            Assert.True(Scene.Logged("Loaded character: Nami (Lv 1, 0 XP, 0 berries)"));

            Assert.Contains("out of date (you have 0.1", Pirates.Refusal(Pirates.Join("Usopp", "slingshot", version: "0.1")));
            Assert.StartsWith("Pick a name", Pirates.Refusal(Pirates.Join("1x", "slingshot")));
            Assert.Equal("Enter your password.", Pirates.Refusal(Pirates.Join("Usopp", "")));

            // An admin clears a forgotten password; the next login sets a new one.
            Pirates.Say(zoro, "/resetpassword Nami");
            Assert.True(Pirates.Shown("[admin] Password cleared for Nami."));
            Pirates.Say(Pirates.Of(Pirates.Join("Usopp", "slingshot")), "/resetpassword Zoro");
            Assert.True(Pirates.Shown("You are not an admin on this server."));
            NetworkManager.Singleton.DisconnectClient(Pirates.IdOf("Nami"));
            Assert.NotNull(Pirates.Of(Pirates.Join("Nami", "tangerine", create: false)));
            Assert.True(Scene.Logged("Password set for Nami"));
        }

        [Fact]
        public void FiveWrongPasswordsLockTheNameForAMinute()
        {
            Scene.Start("-host", "-name", "Zoro", "-password", "swords1");
            Pirates.Host();
            NetworkManager.Singleton.DisconnectClient(Pirates.Join("Nami", "oranges1"));
            for (int i = 0; i < 4; i++) Assert.Equal("Wrong password.", Pirates.Refusal(Pirates.Join("Nami", "lemons11", create: false)));
            // A right one in between starts the count again.
            NetworkManager.Singleton.DisconnectClient(Pirates.Join("Nami", "oranges1", create: false));
            for (int i = 0; i < 5; i++) Assert.Equal("Wrong password.", Pirates.Refusal(Pirates.Join("Nami", "lemons11", create: false)));
            Assert.Equal("Too many wrong passwords for \"Nami\". Try again in a minute.", Pirates.Refusal(Pirates.Join("Nami", "oranges1", create: false)));
            Engine.Run(61f, 1f); // a minute in long frames
            Assert.Null(Pirates.Refusal(Pirates.Join("Nami", "oranges1", create: false)));

            // Guesses sent as a new account are checked against the saved password too.
            NetworkManager.Singleton.DisconnectClient(Pirates.IdOf("Nami"));
            for (int i = 0; i < 5; i++) Assert.StartsWith("\"Nami\" is taken.", Pirates.Refusal(Pirates.Join("Nami", "lemons11")));
            Assert.StartsWith("Too many wrong passwords", Pirates.Refusal(Pirates.Join("Nami", "oranges1", create: false)));
        }
    }

    /// <summary>Pirates joining the host's server inside its process, through the stand-in's second client.</summary>
    static class Pirates
    {
        static NetworkManager Net => NetworkManager.Singleton;

        /// <summary>The host's own pirate, once its login is through.</summary>
        public static PlayerController Host() => Scene.LocalPirate();

        /// <summary>Logs in as a client would (an empty password sends none) and waits for the answer.</summary>
        public static ulong Join(string name, string password, bool create = true, string version = BuildInfo.Version)
        {
            var login = new LoginPayload { Name = name, Password = password == "" ? "" : Passwords.ClientDigest(name, password), Create = create, Version = version, Secret = "x" };
            ulong id = Net.ConnectInProcessClient(Encoding.UTF8.GetBytes(JsonUtility.ToJson(login)));
            Scene.RunUntil(() => Net.ConnectedClients.ContainsKey(id) || Net.RefusedClients.ContainsKey(id), 600f);
            return id;
        }

        public static string Refusal(ulong id) => Net.RefusedClients.TryGetValue(id, out var why) ? why : null;

        public static PlayerController Of(ulong id) => Net.ConnectedClients.TryGetValue(id, out var c) ? c.PlayerObject.GetComponent<PlayerController>() : null;

        public static ulong IdOf(string name) => PartyManager.FindByName(name).OwnerClientId;

        /// <summary>A line typed by a pirate, past the chat interval, as it reaches the server.</summary>
        public static void Say(PlayerController who, string line)
        {
            Scene.Run(0.8f);
            typeof(PlayerController).GetMethod("SayRpc", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(who, new object[] { (FixedString128Bytes)line });
        }

        /// <summary>Whether the HUD's chat box shows a line with the text.</summary>
        public static bool Shown(string text) =>
            HudController.Instance.GetComponent<UIDocument>().rootVisualElement.Q("log").Children()
                .Any(l => ((TextElement)l).text.Contains(text));
    }
}
