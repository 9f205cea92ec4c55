/*
 * Drives the HUD's screens on a host scene the way a player's clicks would. Host starts Zoro as an
 * admin and uses /give to put items in his bag, and Beside spawns an interactable network object
 * next to him. The lookup helpers search the HudController document's root by element name or by
 * button text. Each test clicks through a screen, steps game time with Scene.Run or RunUntil, and
 * then checks element text, the bag, bank, hold, equipment, position or a stored setting.
 */
using System.Linq;
using GrandLine;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace GrandLine.Tests
{
    /// <summary>The HUD's screens, driven through the host's scene as a player's clicks would.</summary>
    [Collection("Game")]
    public class HudHostTests
    {
        /// <summary>
        /// Root is read again on every access, so windows built after a click can be found; Named
        /// gives null when no element has the name, which is how the tests check that a window has
        /// closed.
        /// </summary>
        static VisualElement Root => HudController.Instance.GetComponent<UIDocument>().rootVisualElement;
        static PlayerController Me => PlayerController.Local;
        static VisualElement Named(string name) => Root.Q(name);
        /// <summary>
        /// Buttons that UIInput.CanClick rejects are skipped, so a matching but unclickable button
        /// is never chosen; First throws when no button matches.
        /// </summary>
        static Button Labelled(string text) => Root.Query<Button>().Where(b => b.text == text && UIInput.CanClick(b)).First();

        /// <summary>Zoro hosting, as an admin, with the given things in his bag.</summary>
        static void Host(string give, params string[] more)
        {
            // Any extra arguments go after the fixed host-and-admin ones.
            Scene.Start(new[] { "-host", "-name", "Zoro", "-password", "swords1", "-admin", "Zoro" }.Concat(more).ToArray());
            // LocalPirate waits until the pirate exists with a MaxHp, so Me is set before /give is
            // said.
            Scene.LocalPirate();
            // give is the argument text of /give, a comma list of item ids where a repeated id
            // gives more than one: "2,2,15" gives two of item 2 and one of item 15. A second of
            // game time follows before the test goes on.
            if (give != null) { Me.Say("/give " + give); Scene.Run(1f); }
        }

        /// <summary>A network object of the given kind, spawned beside the pirate.</summary>
        static T Beside<T>(string name) where T : Interactable
        {
            // The NetworkObject is added before the interactable component, and Spawn comes last,
            // after the name and a position 1.5 units to the pirate's right are set.
            var go = new GameObject(name);
            go.AddComponent<NetworkObject>();
            var thing = go.AddComponent<T>();
            thing.DisplayName = name;
            go.transform.position = Me.transform.position + Vector3.right * 1.5f;
            go.GetComponent<NetworkObject>().Spawn();
            return thing;
        }

        [Fact]
        public void TheMenuShowsOnAPlainStartAndWantsANameAndPasswordBeforeLoggingIn()
        {
            // With no arguments there is no -host, so the login screen shows and the game screen
            // doesn't.
            Scene.Start();
            Scene.Run(0.5f);
            Assert.True(UIInput.CanClick(Named("login")));
            Assert.False(UIInput.CanClick(Named("game")));
            ((TextField)Named("password")).value = "";
            Named("login-button").Click();
            Assert.Equal("Enter your name and password.", ((Label)Named("login").Q(className: "message")).text);
            ((TextField)Named("name")).value = "Usopp";
            ((TextField)Named("password")).value = "a";
            Named("host-button").Click();
            Assert.Equal("A password is 6 to 64 characters long.", ((Label)Named("login").Q(className: "message")).text);
            Assert.False(NetworkManager.Singleton.IsListening);
        }

        [Fact]
        public void ASettingChangedBeforeQuittingIsReadOnTheNextStart()
        {
            // HOME points at a fresh folder for this test only and is put back in finally, even
            // when an assert throws.
            string home = System.Environment.GetEnvironmentVariable("HOME");
            System.Environment.SetEnvironmentVariable("HOME", Scene.TempDir());
            try
            {
                Host(null);
                HudController.Instance.ShowTabByName("settings");
                ((Slider)Named("view-distance")).value = 1200;
                HudController.Instance.ShowGameMenu();
                // Quit is clicked from the game menu, and the next Scene.Start must read the 1200
                // set before quitting.
                Labelled("Quit").Click();
                Scene.Start();
                Assert.Equal(1200, GameSettings.ViewDistance);
            }
            finally { System.Environment.SetEnvironmentVariable("HOME", home); }
        }

        [Fact]
        public void RightClickingABagSlotOffersItsChoicesAndWieldingPutsItInTheWornTab()
        {
            Host("3,2");
            // Item 3 was given first, so it lies in slot 0, and the first entry of that slot's
            // option list is its Wield entry.
            HudController.Instance.RightClickBagSlot(0);
            Assert.Equal("Wield Marine Sabre", ((Button)Named("option-0")).text);
            HudController.Instance.TestSelect(0);
            // Selecting that entry must put id 3 into equipment slot 0 within three seconds; the
            // worn tab then names the sabre.
            Scene.RunUntil(() => Me.Equipment[0] == 3, 3f);
            HudController.Instance.ShowWornTab();
            Scene.Run(0.1f);
            Assert.Contains("Marine Sabre", ((Label)Named("worn-weapon").Q(className: "item")).text);
        }

        [Fact]
        public void TheWorldMenuOffersWalkHereOnTheGroundAndThePirateWalks()
        {
            Host(null);
            Vector3 start = Me.transform.position;
            // Walk here is the first option offered on the ground; after it is chosen, two seconds
            // must carry the pirate more than 2 units away and close the option list.
            HudController.Instance.TestWorldMenu("ground");
            Assert.Equal("Walk here", ((Button)Named("option-0")).text);
            HudController.Instance.TestSelect(0);
            Scene.Run(2f);
            Assert.True(Vector3.Distance(start, Me.transform.position) > 2f);
            Assert.Null(Named("option-0"));
        }

        [Fact]
        public void ClickingTheMinimapWalksToThatSpot()
        {
            Host(null);
            Vector3 start = Me.transform.position;
            // A click at (0.5, 0.3) on the minimap must move the pirate 12 to 17 units along +z
            // within six seconds.
            HudController.Instance.ClickMinimap(new Vector2(0.5f, 0.3f));
            Scene.Run(6f);
            Assert.InRange(Me.transform.position.z - start.z, 12f, 17f);
        }

        [Fact]
        public void ChatLineSaysWhatIsTypedAndTheChatBoxShowsIt()
        {
            Host(null);
            var input = Named("chat-input");
            // Typing focuses the chat line; Return sends it and drops the focus, and the log then
            // holds "Zoro: ahoy".
            input.Type("ahoy");
            Scene.Run(0.1f);
            Assert.True(HudController.ChatFocused);
            input.PressKey(KeyCode.Return);
            Scene.Run(0.1f);
            Assert.False(HudController.ChatFocused);
            Assert.Contains(Named("log").Children(), l => ((Label)l).text == "Zoro: ahoy");
        }

        [Fact]
        public void TheChartSailsOnlyWhereTheWayIsOpenAndTakesTheFare()
        {
            Host(null);
            // The morgan flag opens the way to orange but not to syrup, whose chart entry has no
            // button; the island the pirate stands on shows "you are here" in place of a fare.
            Me.Say("/flag morgan");
            Scene.Run(1f);
            Me.Say("/berries 500");
            var ferry = Beside<FerryNpc>("Ferryman");
            Me.InteractWith(ferry);
            Scene.RunUntil(() => Named("chart") != null, 5f);
            Assert.Equal("you are here", ((Label)Named("island-shells").Q(className: "fare")).text);
            Assert.Null(Named("island-syrup").Q<Button>());
            Named("island-orange").Q<Button>().Click();
            // The wait also checks Me for null while the pirate sails.
            Scene.RunUntil(() => Me != null && Islands.Nearest(Me.transform.position).Id == "orange", 10f);
            // He began with 500 berries, so reaching orange took a fare of 30; a tenth of a second
            // after arrival the chart is gone.
            Assert.Equal(470, Me.Berries.Value);
            Scene.Run(0.1f);
            Assert.Null(Named("chart"));
        }

        [Fact]
        public void TheFurnaceBoardSmeltsTheBarThatIsClicked()
        {
            // With items 62 and 63 in the bag and the station marked as a furnace, clicking the
            // board's item-73 entry must put one item 73 in the bag within ten seconds.
            Host("62,63");
            var furnace = Beside<SmithingStation>("Furnace");
            furnace.Furnace = true;
            Me.InteractWith(furnace);
            Scene.RunUntil(() => Named("smithing") != null, 5f);
            Named("item-73").Q<Button>().Click();
            Scene.RunUntil(() => Me.CountInBag(73) == 1, 10f);
        }

        [Fact]
        public void TheBankWindowBanksABagStackAndTakesItBack()
        {
            // Two of item 2 and one of 15 are given; Bank all on the item-2 row moves both,
            // leaving a single bank stack of id 2 with count 2, and Take 1 returns one to the bag.
            Host("2,2,15");
            Me.OpenBank(Beside<BankerNpc>("Banker"));
            Scene.Run(0.1f);
            Named("bank").Q("item-2").Query<Button>().Where(b => b.text == "Bank all").First().Click();
            Scene.Run(0.1f);
            Assert.Equal(new[] { 2 }, Me.BankIds.ToArray());
            Assert.Equal(2, Me.BankCounts[0]);
            Labelled("Take 1").Click();
            Scene.Run(0.1f);
            Assert.Equal(1, Me.CountInBag(2));
        }

        [Fact]
        public void TheHoldStowsTheBagOnlyOnYourOwnShip()
        {
            Host("2,15");
            var ship = Beside<ShipNpc>("Going Merry");
            HudController.Instance.OpenHold(ship);
            // Without the merry flag Stow all moves nothing; once the flag is set, the same click
            // moves items 2 and 15 into the hold, and the heading counts 2 of 60.
            Labelled("Stow all").Click();
            Assert.Empty(Me.Hold);
            Me.Say("/flag merry");
            Scene.Run(1f);
            Labelled("Stow all").Click();
            Scene.Run(0.1f);
            Assert.Equal(new[] { 2, 15 }, Me.Hold.ToArray());
            Assert.Equal("Below decks  2/60", ((Label)Named("hold").Q(className: "heading")).text);
        }

        [Fact]
        public void TheShipsOwnerOpensHerHoldFromHerChart()
        {
            Host(null);
            // The merry flag makes Zoro the owner, so talking to the ship opens her chart, and it
            // carries an Open the hold button.
            Me.Say("/flag merry");
            Scene.Run(1f);
            Me.InteractWith(Beside<ShipNpc>("Going Merry"));
            Scene.RunUntil(() => Named("chart") != null, 5f);
            Labelled("Open the hold").Click();
            Assert.NotNull(Named("hold"));
        }

        [Fact]
        public void ATradeShowsBothOffersAndDeclineClosesIt()
        {
            Host("3");
            // Nami logs in as an in-process client with a JSON login payload that carries a client
            // digest of her password and asks for a new character; the wait allows up to 120 game
            // seconds.
            ulong id = NetworkManager.Singleton.ConnectInProcessClient(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new LoginPayload
                { Name = "Nami", Password = Passwords.ClientDigest("Nami", "oranges1"), Create = true, Version = BuildInfo.Version })));
            Scene.RunUntil(() => NetworkManager.Singleton.ConnectedClients.ContainsKey(id), 120f);
            var nami = NetworkManager.Singleton.ConnectedClients[id].PlayerObject.GetComponent<PlayerController>();
            nami.transform.position = Me.transform.position + Vector3.right;
            // Nami's request comes first, so Zoro's /trade Nami opens the trade window.
            GameBootstrap.Instance.Trades.Request(nami, Me);
            Me.Say("/trade Nami");
            Scene.RunUntil(() => Named("trade") != null, 3f);
            // Offer puts item 3, the only item given, into Zoro's side, and Decline then closes
            // the window.
            Labelled("Offer").Click();
            Scene.Run(0.1f);
            Assert.NotNull(Named("trade").Q("item-3"));
            Labelled("Decline").Click();
            Scene.Run(0.1f);
            Assert.Null(Named("trade"));
        }
    }
}
