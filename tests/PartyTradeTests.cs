/*
 * Checks parties and trades among three pirates on one host: Zoro hosts, and Nami and Usopp join
 * through Pirates.Join. Chat commands drive invites, joins, leaves and trade requests, while
 * offers, berries, accepts and cancels go straight through the RPC methods. Results are read from
 * bags, berries, XP, PartyOf, the chat box and the log.
 */
using GrandLine;
using UnityEngine;
using Xunit;

namespace GrandLine.Tests
{
    /// <summary>Parties and trades between pirates in one server: the host's and the stand-in's second clients.</summary>
    [Collection("Game")]
    public class PartyTradeTests
    {
        static (PlayerController zoro, PlayerController nami, PlayerController usopp) ThreeAboard()
        {
            Scene.Start("-host", "-name", "Zoro", "-password", "swords1");
            return (Pirates.Host(), Pirates.Of(Pirates.Join("Nami", "oranges1")), Pirates.Of(Pirates.Join("Usopp", "slingshot")));
        }

        [Fact]
        public void AnInviteJoinedMakesAPartyWhoseLeaderAloneInvitesAndWhichPassesOnAndBreaksUp()
        {
            var (zoro, nami, usopp) = ThreeAboard();
            Pirates.Say(zoro, "/invite Nami");
            Pirates.Say(nami, "/join Zoro");
            Assert.True(Pirates.Shown("Nami joins the party."));
            Assert.Equal("Zoro", nami.PartyOf.Value.ToString());
            Pirates.Say(zoro, "/party");
            Assert.True(Pirates.Shown("Party: Zoro (Lv 1), Nami (Lv 1)"));

            Pirates.Say(nami, "/invite Usopp");
            Assert.True(Pirates.Shown("Only the leader can invite."));
            Pirates.Say(usopp, "/join Zoro");
            // Usopp has no invite yet, so his join is refused.
            Assert.True(Pirates.Shown("No invite from Zoro."));
            Pirates.Say(zoro, "/invite Usopp");
            Engine.Run(61f, 1f); // a minute in long frames
            Pirates.Say(usopp, "/join Zoro");
            Assert.False(GameBootstrap.Instance.Parties.InParty(usopp.OwnerClientId));   // the invite ran out
            Pirates.Say(zoro, "/invite Usopp");
            // A fresh invite after the expired one lets Usopp join.
            Pirates.Say(usopp, "/join Zoro");

            Pirates.Say(zoro, "/leave");
            // When the leader leaves, leadership passes to Nami, so Usopp's PartyOf now reads
            // Nami; when Usopp leaves, only Nami is left and the party breaks up.
            Assert.Equal("Nami", usopp.PartyOf.Value.ToString());
            Assert.Equal("", zoro.PartyOf.Value.ToString());
            Pirates.Say(usopp, "/leave");
            Assert.True(Pirates.Shown("The party breaks up."));
            Assert.Equal("", nami.PartyOf.Value.ToString());

            // An invite is no good to one who has since found a party.
            Pirates.Say(zoro, "/invite Nami");
            // Zoro's invite to Nami is still open, but Nami forms her own party with Usopp first,
            // so her join is refused and Zoro ends in no party.
            Pirates.Say(nami, "/invite Usopp");
            Pirates.Say(usopp, "/join Nami");
            Pirates.Say(nami, "/join Zoro");
            Assert.True(Pirates.Shown("You already sail with someone."));
            Assert.False(GameBootstrap.Instance.Parties.InParty(zoro.OwnerClientId));
        }

        [Fact]
        public void AKillPaysEveryPartyMemberWithinRangeOfTheMobInFull()
        {
            var (zoro, nami, usopp) = ThreeAboard();
            Pirates.Say(zoro, "/invite Nami");
            Pirates.Say(nami, "/join Zoro");
            Pirates.Say(zoro, "/invite Usopp");
            Pirates.Say(usopp, "/join Zoro");
            Mob marine = null;
            foreach (var m in Object.FindObjectsByType<Mob>(FindObjectsSortMode.None))
                if (m.DisplayName == "Marine" && m.IsAlive) { marine = m; break; }
            // Nami stands 2 units from the Marine and Usopp ShareRange plus 5 away, so Usopp is
            // out of range of the kill.
            nami.transform.position = marine.transform.position + new Vector3(2f, 0f, 0f);
            usopp.transform.position = marine.transform.position + new Vector3(PartyManager.ShareRange + 5f, 0f, 0f);
            int xp = marine.XpReward;

            // A blow of 10000 kills the Marine, so Zoro must hold exactly its XpReward, Nami the
            // same XP and berries as Zoro (at least the mob's berries), and Usopp nothing.
            marine.TakeDamage(10000, zoro, ability: true);

            Assert.Equal(xp, zoro.Xp.Value);
            Assert.Equal((xp, zoro.Berries.Value), (nami.Xp.Value, nami.Berries.Value));
            Assert.True(nami.Berries.Value >= marine.Berries);
            Assert.Equal((0, 0), (usopp.Xp.Value, usopp.Berries.Value));
        }

        [Fact]
        public void BothAcceptingSwapsTheOffers()
        {
            var (zoro, nami, _) = ThreeAboard();
            zoro.AddToBag(3);
            nami.Berries.Value = 100;
            Pirates.Say(zoro, "/trade Nami");
            Assert.True(Pirates.Shown("Zoro wants to trade — type /trade Zoro to open the window."));
            Pirates.Say(nami, "/trade Zoro");
            // Zoro offers bag slot 0, which holds item 3, and Nami offers 50 of her 100 berries.
            zoro.TradeOfferRpc(0);
            nami.TradeBerriesRpc(50);
            zoro.TradeAcceptRpc();
            // One accept alone moves nothing; once both have accepted the swap is logged, each
            // side holds the other's offer, and the trade is over.
            Assert.Equal(0, nami.CountInBag(3));
            nami.TradeAcceptRpc();
            Assert.True(Scene.Logged("Trade: Zoro gave [3] + 0 berries; Nami gave [] + 50 berries."));
            Assert.Equal((0, 50, 1, 50), (zoro.CountInBag(3), zoro.Berries.Value, nami.CountInBag(3), nami.Berries.Value));
            Assert.False(GameBootstrap.Instance.Trades.Trading(zoro.OwnerClientId));
        }

        [Fact]
        public void AnEditUnacceptsAFullBagStopsTheSwapAndACancelMovesNothing()
        {
            var (zoro, nami, _) = ThreeAboard();
            zoro.AddToBag(3);
            nami.Berries.Value = 100;
            // Twenty-eight of item 1 fill Nami's bag, which leaves no room for Zoro's item 3.
            for (int i = 0; i < 28; i++) nami.AddToBag(1);
            Pirates.Say(zoro, "/trade Nami");
            Pirates.Say(nami, "/trade Zoro");
            zoro.TradeOfferRpc(0);
            zoro.TradeAcceptRpc();
            nami.TradeBerriesRpc(10);   // changes the terms Zoro accepted
            nami.TradeAcceptRpc();
            // Nami's accept comes after her edit cleared Zoro's, so there is no swap and she keeps
            // her 100 berries.
            Assert.Equal(100, nami.Berries.Value);
            zoro.TradeAcceptRpc();
            // When Zoro accepts again the room check fails, and every count stays as it was.
            Assert.True(Pirates.Shown("Nami doesn't have room in their bag."));
            Assert.Equal((1, 0, 100), (zoro.CountInBag(3), nami.CountInBag(3), nami.Berries.Value));

            nami.TradeCancelRpc();
            // A cancel moves nothing either and ends the trade for Nami.
            Assert.True(Pirates.Shown("Nami declines the trade."));
            Assert.Equal((1, 0, 100), (zoro.CountInBag(3), nami.CountInBag(3), nami.Berries.Value));
            Assert.False(GameBootstrap.Instance.Trades.Trading(nami.OwnerClientId));
        }
    }
}
