using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    /// Parties: up to four allies. Membership lives on the server and is mirrored to each
    /// member's PlayerController as their leader's name (`PartyOf`), so the roster here is
    /// the one source of truth — everything else is a view.
    public class PartyManager
    {
        public const int MaxSize = 4;
        public const float ShareRange = 40f;
        const float InviteSeconds = 60f;

        /// Client id -> party (shared instance). Solo players have no entry.
        readonly Dictionary<ulong, Party> _byClient = new Dictionary<ulong, Party>();
        /// Invitee -> who asked, and when. One pending invite at a time.
        readonly Dictionary<ulong, (ulong from, float at)> _invites =
            new Dictionary<ulong, (ulong, float)>();

        class Party
        {
            public ulong Leader;
            public readonly List<ulong> Members = new List<ulong>();
        }

        public bool InParty(ulong client) => _byClient.ContainsKey(client);
        public IReadOnlyList<ulong> MembersOf(ulong client) =>
            _byClient.TryGetValue(client, out Party p) ? p.Members : Array.Empty<ulong>();

        public void Invite(PlayerController from, PlayerController to)
        {
            if (from == to) { from.Notify("You're already in your own company."); return; }
            // A solo inviter has no party yet; the party is only created when someone accepts.
            _byClient.TryGetValue(from.OwnerClientId, out Party party);
            if (party != null && party.Leader != from.OwnerClientId)
            { from.Notify("Only the leader can invite."); return; }
            if (party != null && party.Members.Count >= MaxSize)
            { from.Notify($"A party holds {MaxSize}."); return; }
            // The invitee's single pending invite is overwritten, so a newer invite replaces an
            // older one.
            if (_byClient.ContainsKey(to.OwnerClientId))
            { from.Notify($"{to.Name.Value} already sails with someone."); return; }

            _invites[to.OwnerClientId] = (from.OwnerClientId, Time.time);
            from.Notify($"You invite {to.Name.Value}.");
            to.Notify($"{from.Name.Value} invites you to their party — type /join {from.Name.Value} to accept.");
        }

        public void Accept(PlayerController joiner, PlayerController from)
        {
            // An invite must match the named inviter, be no older than 60 seconds, and come from
            // someone who still leads their party or has none.
            if (!_invites.TryGetValue(joiner.OwnerClientId, out var invite)
                || invite.from != from.OwnerClientId
                || Time.time - invite.at > InviteSeconds
                || (_byClient.TryGetValue(from.OwnerClientId, out Party led) && led.Leader != from.OwnerClientId))
            { joiner.Notify($"No invite from {from.Name.Value}."); return; }
            // A party of their own made since the invite was sent comes first.
            if (_byClient.ContainsKey(joiner.OwnerClientId))
            { joiner.Notify("You already sail with someone."); return; }
            // The invite is consumed before the size check, so a full party still uses it up and
            // the joiner needs a fresh invite.
            _invites.Remove(joiner.OwnerClientId);

            // The leader's party first comes into being on the first accept, with the leader as
            // its first member.
            if (!_byClient.TryGetValue(from.OwnerClientId, out Party party))
            {
                party = new Party { Leader = from.OwnerClientId };
                party.Members.Add(from.OwnerClientId);
                _byClient[from.OwnerClientId] = party;
            }
            // Rechecked here because the party may have filled since the invite was sent.
            if (party.Members.Count >= MaxSize) { joiner.Notify("That party is full."); return; }

            party.Members.Add(joiner.OwnerClientId);
            _byClient[joiner.OwnerClientId] = party;
            Announce(party, $"{joiner.Name.Value} joins the party.");
        }

        /// Losing the leader promotes the next member; a party of one dissolves.
        public void Leave(PlayerController player)
        {
            if (!_byClient.TryGetValue(player.OwnerClientId, out Party party))
            { player.Notify("You aren't in a party."); return; }

            party.Members.Remove(player.OwnerClientId);
            _byClient.Remove(player.OwnerClientId);
            // Cleared directly because the leaver is no longer in Members, so Publish won't reach
            // them.
            player.PartyOf.Value = default;
            player.Notify("You leave the party.");

            // One member left is no party, so the remaining member is released too.
            if (party.Members.Count <= 1)
            {
                Announce(party, "The party breaks up.");
                foreach (ulong left in party.Members)
                {
                    _byClient.Remove(left);
                    var other = Find(left);
                    if (other != null) other.PartyOf.Value = default;
                }
                party.Members.Clear();
            }
            else
            {
                // Members keeps join order, so leadership passes to the earliest joiner still
                // present.
                if (party.Leader == player.OwnerClientId) party.Leader = party.Members[0];
                Announce(party, $"{player.Name.Value} leaves the party.");
            }
        }

        /// Silent departure for a client that is gone: drops its invite and party seat.
        public void Forget(ulong client)
        {
            _invites.Remove(client);
            if (!_byClient.TryGetValue(client, out Party party)) return;
            party.Members.Remove(client);
            _byClient.Remove(client);
            // Same dissolve and promotion rules as Leave, but with no messages sent.
            if (party.Members.Count <= 1)
            {
                foreach (ulong left in party.Members)
                {
                    _byClient.Remove(left);
                    var other = Find(left);
                    if (other != null) other.PartyOf.Value = default;
                }
                party.Members.Clear();
            }
            else
            {
                if (party.Leader == client) party.Leader = party.Members[0];
                Publish(party);
            }
        }

        void Announce(Party party, string message)
        {
            foreach (ulong id in party.Members)
            {
                var member = Find(id);
                if (member != null) member.Notify(message);
            }
            Publish(party);
        }

        /// Mirror the roster onto each member's synced `PartyOf` (leader's name as the
        /// handle; default when there's no party left).
        void Publish(Party party)
        {
            PlayerController leaderPlayer = Find(party.Leader);
            // A party of one, or a leader not found, publishes the default value, which members
            // read as no party.
            FixedString32Bytes leader = party.Members.Count > 1 && leaderPlayer != null ? leaderPlayer.Name.Value : default;
            foreach (ulong id in party.Members)
            {
                var member = Find(id);
                if (member != null) member.PartyOf.Value = leader;
            }
        }

        public static PlayerController Find(ulong clientId)
        {
            var manager = NetworkManager.Singleton;
            if (manager == null || !manager.ConnectedClients.TryGetValue(clientId, out var client)) return null;
            return client.PlayerObject != null ? client.PlayerObject.GetComponent<PlayerController>() : null;
        }

        public static PlayerController FindByName(string name)
        {
            var manager = NetworkManager.Singleton;
            if (manager == null || string.IsNullOrWhiteSpace(name)) return null;
            foreach (NetworkClient client in manager.ConnectedClientsList)
            {
                var pc = client.PlayerObject != null
                    ? client.PlayerObject.GetComponent<PlayerController>() : null;
                // Names compare ignoring case and surrounding whitespace in the query; the first
                // match wins.
                if (pc != null && string.Equals(pc.Name.Value.ToString(), name.Trim(), StringComparison.OrdinalIgnoreCase))
                    return pc;
            }
            return null;
        }
    }
}
