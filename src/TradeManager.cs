using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    /// Player-to-player trading, server-authoritative.
    ///
    /// The crucial bit is atomicity: the berries and the item are different game state
    /// (synced `Berries` field vs `Inventory` list), so a naive swap could hand over one
    /// without the other. Both sides accept their offer — editing either one un-accepts
    /// everything — and the swap happens in one method with both checks done first, so
    /// either the trade completes whole or nothing moves. Anything that would break the
    /// swap (a dropped item, spent berries) sends both sides back to revise.
    public class TradeManager
    {
        public const float Range = 8f;
        public const int MaxOffer = 12;         // items per side — a bounded offer box
        const float RequestSeconds = 60f;

        readonly Dictionary<ulong, Session> _byClient = new Dictionary<ulong, Session>();
        readonly Dictionary<ulong, (ulong from, float at)> _requests = new Dictionary<ulong, (ulong, float)>();

        class Side
        {
            public ulong Client;
            public readonly List<int> Items = new List<int>();
            public int Berries;
            public bool Accepted;
        }

        class Session
        {
            public Side A, B;
            /// <summary>
            /// Assumes the client is in this session; any id that isn't A is treated as B.
            /// </summary>
            public Side Of(ulong client) => A.Client == client ? A : B;
            public Side Other(ulong client) => A.Client == client ? B : A;
        }

        public bool Trading(ulong client) => _byClient.ContainsKey(client);

        public void Request(PlayerController from, PlayerController to)
        {
            if (from == to) { from.Notify("You haggle with yourself and lose."); return; }
            if (Trading(from.OwnerClientId)) { from.Notify("You're already trading."); return; }
            if (Trading(to.OwnerClientId)) { from.Notify($"{to.Name.Value} is busy trading."); return; }
            // Range is checked only when asking; afterwards Check enforces it every tick.
            if (!InRange(from, to)) { from.Notify($"{to.Name.Value} is too far away to trade with."); return; }

            // A standing request from the other side upgrades straight into an open trade.
            if (_requests.TryGetValue(to.OwnerClientId, out var asked)
                && asked.from == from.OwnerClientId
                && Time.time - asked.at <= RequestSeconds)
            {
                _requests.Remove(to.OwnerClientId);
                // The accepter's own outgoing request is dropped too, so no stale request lingers
                // once the trade is open.
                _requests.Remove(from.OwnerClientId);
                var session = new Session
                {
                    A = new Side { Client = to.OwnerClientId },   // the one who asked first
                    B = new Side { Client = from.OwnerClientId },
                };
                _byClient[to.OwnerClientId] = session;
                _byClient[from.OwnerClientId] = session;
                Publish(session);
                return;
            }

            _requests[from.OwnerClientId] = (to.OwnerClientId, Time.time);
            from.Notify($"You ask {to.Name.Value} to trade.");
            to.Notify($"{from.Name.Value} wants to trade — type /trade {from.Name.Value} to open the window.");
        }

        /// Add one bag slot's item to your side's offer. Editing always resets both ticks.
        public void Offer(PlayerController player, int bagIndex)
        {
            if (!_byClient.TryGetValue(player.OwnerClientId, out var session)) return;
            if (!player.Holding(bagIndex)) return;
            Side mine = session.Of(player.OwnerClientId);
            if (mine.Items.Count >= MaxOffer)
            { player.Notify($"You can offer {MaxOffer} things at once."); return; }
            int itemId = player.Inventory[bagIndex];
            // Can't offer more of an item than you hold (counting it twice in one offer).
            if (Count(mine.Items, itemId) >= CountInBag(player, itemId)) return;
            mine.Items.Add(itemId);
            // Any edit clears both accepts, so neither side can be held to terms they never saw.
            Changed(session);
        }

        public void Withdraw(PlayerController player, int offerIndex)
        {
            if (!_byClient.TryGetValue(player.OwnerClientId, out var session)) return;
            Side mine = session.Of(player.OwnerClientId);
            if (offerIndex < 0 || offerIndex >= mine.Items.Count) return;
            mine.Items.RemoveAt(offerIndex);
            Changed(session);
        }

        public void SetBerries(PlayerController player, int amount)
        {
            if (!_byClient.TryGetValue(player.OwnerClientId, out var session)) return;
            Side mine = session.Of(player.OwnerClientId);
            // Clamped to the player's current berries; the amount can still fall stale later, and
            // Problem catches that.
            amount = Mathf.Clamp(amount, 0, player.Berries.Value);
            if (mine.Berries == amount) return;
            mine.Berries = amount;
            Changed(session);
        }

        public void Accept(PlayerController player)
        {
            if (!_byClient.TryGetValue(player.OwnerClientId, out var session)) return;
            // Accepting twice is harmless; the trade completes only once both flags are set.
            session.Of(player.OwnerClientId).Accepted = true;
            if (session.A.Accepted && session.B.Accepted) Complete(session);
            else Publish(session);
        }

        public void Cancel(PlayerController player, string why = null)
        {
            if (!_byClient.TryGetValue(player.OwnerClientId, out var session)) return;
            End(session, why ?? $"{player.Name.Value} declines the trade.");
        }

        /// Server-tick check: if a side wandered out of trading range mid-trade, that's
        /// a cancel — you can't hand over berries from across town.
        public void Check(PlayerController player)
        {
            if (!_byClient.TryGetValue(player.OwnerClientId, out var session)) return;
            var other = PartyManager.Find(session.Other(player.OwnerClientId).Client);
            if (other == null) { End(session, "The other side has gone."); return; }
            if (player.Dead.Value || other.Dead.Value) { End(session, "The trade is off."); return; }
            if (!InRange(player, other)) End(session, "You've drifted too far apart to trade.");
        }

        public void Forget(ulong client)
        {
            // Drops only this client's outgoing request; requests aimed at this client stay until
            // they expire or are overwritten.
            _requests.Remove(client);
            // A disconnect mid-trade cancels it for the one who stayed.
            if (_byClient.TryGetValue(client, out var session)) End(session, "The other side has gone.");
        }

        void Changed(Session session)
        {
            session.A.Accepted = false;
            session.B.Accepted = false;
            Publish(session);
        }

        /// The whole point of the class: prove both sides can pay *before* moving anything,
        /// then move both. No partial-swap state exists anywhere in this method's exits.
        void Complete(Session session)
        {
            var a = PartyManager.Find(session.A.Client);
            var b = PartyManager.Find(session.B.Client);
            if (a == null || b == null) { End(session, "The other side has gone."); return; }

            // Both sides are checked before any state changes, and the first problem found is
            // shown to both players.
            string problem = Problem(a, session.A, session.B) ?? Problem(b, session.B, session.A);
            if (problem != null)
            {
                session.A.Accepted = session.B.Accepted = false;   // let them revise
                a.Notify(problem);
                b.Notify(problem);
                Publish(session);
                return;
            }

            // Taking from both before giving to either keeps the bag room check accurate: each bag
            // shrinks before it grows.
            Take(a, session.A);
            Take(b, session.B);
            Give(a, session.B);
            Give(b, session.A);
            Debug.Log($"[GrandLine] Trade: {a.Name.Value} gave [{string.Join(",", session.A.Items)}] + {session.A.Berries} berries; "
                      + $"{b.Name.Value} gave [{string.Join(",", session.B.Items)}] + {session.B.Berries} berries.");
            End(session, "Trade complete.");
        }

        /// Can `player` cover their side? Counts multiset-wise, so "sword + 1 sword" in
        /// one offer needs two swords in the bag.
        static string Problem(PlayerController player, Side mine, Side theirs)
        {
            if (player.Berries.Value < mine.Berries) return $"{player.Name.Value} doesn't have the berries they offered.";
            var need = new Dictionary<int, int>();
            foreach (int id in mine.Items) need[id] = need.TryGetValue(id, out int c) ? c + 1 : 1;
            foreach (var pair in need)
                if (CountInBag(player, pair.Key) < pair.Value)
                    return $"{player.Name.Value} no longer has everything they offered.";
            // Room check is net: what leaves vs what arrives.
            if (player.BagCount - mine.Items.Count + theirs.Items.Count > Items.BagSize)
                return $"{player.Name.Value} doesn't have room in their bag.";
            return null;
        }

        static void Take(PlayerController player, Side side)
        {
            // Safe from going negative only because Problem has already checked berries and item
            // counts.
            player.Berries.Value -= side.Berries;
            foreach (int id in side.Items) player.TakeFromBag(id);
        }

        static void Give(PlayerController player, Side side)
        {
            player.Berries.Value += side.Berries;
            foreach (int id in side.Items) player.AddToBag(id);
        }

        void End(Session session, string message)
        {
            // Both sides' entries are removed even if a player can't be found, so no client stays
            // stuck in Trading.
            foreach (Side side in new[] { session.A, session.B })
            {
                _byClient.Remove(side.Client);
                var player = PartyManager.Find(side.Client);
                if (player == null) continue;
                player.Notify(message);
                player.TradeClosed();
            }
        }

        /// Push the live session to both players — each gets "mine/theirs" oriented.
        void Publish(Session session)
        {
            var a = PartyManager.Find(session.A.Client);
            var b = PartyManager.Find(session.B.Client);
            // If either player is missing, nothing is sent; Check or Forget ends the session
            // later.
            if (a == null || b == null) return;
            // Each player gets their own side first and the partner's second.
            a.TradeUpdate(b.Name.Value.ToString(),
                session.A.Items, session.A.Berries, session.A.Accepted,
                session.B.Items, session.B.Berries, session.B.Accepted);
            b.TradeUpdate(a.Name.Value.ToString(),
                session.B.Items, session.B.Berries, session.B.Accepted,
                session.A.Items, session.A.Berries, session.A.Accepted);
        }

        static bool InRange(PlayerController a, PlayerController b) =>
            Vector3.Distance(a.transform.position, b.transform.position) <= Range;

        static int Count(List<int> list, int id)
        {
            int c = 0;
            foreach (int item in list) if (item == id) c++;
            return c;
        }

        static int CountInBag(PlayerController player, int id) => player.CountInBag(id);
    }
}
