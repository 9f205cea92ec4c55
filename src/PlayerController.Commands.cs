/*
 * Turns the owner's clicks, keys and chat into server RPCs and carries them out on the server,
 * where each order can be refused. The public entry points run only on the owning client and send
 * object ids or bag indexes. Each server handler spends a token from Throttled before anything
 * else, then rejects the order on an obstacle or when dead. It then rewrites the shared order
 * state (_interact, _pendingUse, _lastDestination and the target), so the newest order replaces
 * the old one. Replies reach the owner through LogRpc, which splits long text across several
 * fixed-size RPCs, while UpdateRun drains and refills run energy every frame.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace GrandLine
{
    /// <summary>
    /// What you see on the water: a chibi with a hat, a click-to-move agent, and an attack
    /// that starts walking. The attack is a command the server may refuse — "my animation
    /// played" is not a hit.
    /// </summary>
    public partial class PlayerController : Combatant
    {
        /// <summary>
        /// Asks the server to use the first bag slot whose item is defined and usable, sending the
        /// slot index rather than the item id; if no slot qualifies, nothing is sent.
        /// </summary>
        public void UseFirstConsumable()
        {
            if (!IsOwner) return;
            for (int i = 0; i < Inventory.Count; i++)
            {
                ItemDef item = Items.Get(Inventory[i]);
                if (item != null && item.Usable) { UseRpc(i); return; }
            }
        }

        /// <summary>
        /// Compares squared distances, which keeps the same order as real distances without a
        /// square root, and attacks the closest living boss; if none is alive, no request goes out.
        /// </summary>
        public void AttackNearestBoss()
        {
            if (!IsOwner) return;
            Boss nearest = null;
            float best = float.MaxValue;
            foreach (Boss boss in FindObjectsByType<Boss>(FindObjectsSortMode.None))
            {
                if (!boss.IsAlive) continue;
                float d = (boss.transform.position - transform.position).sqrMagnitude;
                if (d < best) { best = d; nearest = boss; }
            }
            if (nearest != null) AttackRpc(nearest.NetworkObjectId);
        }

        /// <summary>
        /// Uses the same squared-distance search as the boss version but only returns the closest
        /// living mob, or null when none is alive.
        /// </summary>
        private Mob NearestLivingMob()
        {
            Mob nearest = null;
            float best = float.MaxValue;
            foreach (Mob mob in FindObjectsByType<Mob>(FindObjectsSortMode.None))
            {
                if (!mob.IsAlive) continue;
                float d = (mob.transform.position - transform.position).sqrMagnitude;
                if (d < best) { best = d; nearest = mob; }
            }
            return nearest;
        }

        /// <summary>
        /// Runs only on the owner: it removes the highlight from the mob shown before, then
        /// highlights the new one; an id of 0 resolves to null, so clearing the target just removes
        /// the highlight.
        /// </summary>
        private void OnTargetChanged(ulong previous, ulong id)
        {
            if (!IsOwner) return;
            if (_shownTarget != null) _shownTarget.SetSelected(false);
            _shownTarget = FindMob(id);
            if (_shownTarget != null) _shownTarget.SetSelected(true);
        }

        public static Mob FindMob(ulong id) => Find<Mob>(id);

        /// <summary>
        /// Returns null for id 0, for a missing NetworkManager, for an id that is not spawned, and
        /// for an object without a T component, so callers need only one null check.
        /// </summary>
        public static T Find<T>(ulong id) where T : NetworkBehaviour
        {
            if (id == 0 || NetworkManager.Singleton == null) return null;
            if (!NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(id, out NetworkObject obj)) return null;
            return obj.GetComponent<T>();
        }

        private void ListenForSounds()
        {
            AudioFx.StartAmbience();
            // The level and coin cues play only when the value rises, so losses and resets stay
            // silent.
            Level.OnValueChanged += (was, now) => { if (now > was) AudioFx.Play(Sfx.LevelUp, null, 1f); };
            Berries.OnValueChanged += (was, now) => { if (now > was) AudioFx.Play(Sfx.Coin, null, 0.5f); };
            SkillXp.OnListChanged += OnSkillXpChanged;
            Inventory.OnListChanged += OnInventoryChanged;
        }

        // A skill's level rising gets the level-up cue, as Level does.
        private void OnSkillXpChanged(NetworkListEvent<int> change)
        {
            // Only in-place replacements count, and levels are compared rather than raw xp, so xp
            // gained inside the same level makes no sound.
            if (change.Type == NetworkListEvent<int>.EventType.Value && Skills.LevelFor(change.Value) > Skills.LevelFor(change.PreviousValue))
                AudioFx.Play(Sfx.LevelUp, null, 1f);
        }

        // Something landing in an empty bag slot (a catch, a pickup, a purchase) chinks softly.
        private void OnInventoryChanged(NetworkListEvent<int> change)
        {
            // Fires only when a slot goes from empty (zero or below) to holding an item; swapping
            // one item for another is silent.
            if (change.Type == NetworkListEvent<int>.EventType.Value && change.Value > 0 && change.PreviousValue <= 0)
                AudioFx.Play(Sfx.Coin, null, 0.3f);
        }

        [Rpc(SendTo.Owner)]
        private void SailedRpc()
        {
            AudioFx.Play(Sfx.Sail, null, 0.8f);
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        private void MoveRpc(Vector3 point)
        {
            // Throttled comes first in every handler, so even requests refused for other reasons
            // spend a token.
            if (Throttled()) return;
            if (OnObstacle) return;
            if (Dead.Value) return;

            // Clearing target, interaction, pending use and work before setting the path makes the
            // walk replace whatever the player was doing.
            SetTarget(null);
            _interact = null;
            _pendingUse = -1;
            StopWork();
            _agent.isStopped = false;
            _lastDestination = point;
            _agent.SetDestination(point);
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        private void AttackRpc(ulong mobId)
        {
            if (Throttled()) return;
            if (OnObstacle) return;
            if (Dead.Value) return;

            // A missing or dead mob is logged only on the server; the client gets no reply.
            Mob mob = FindMob(mobId);
            if (mob == null || !mob.IsAlive)
            {
                Debug.LogWarning($"[GrandLine] {Name.Value} attacked object {mobId}, which the server "
                                 + (mob == null ? "cannot find" : "considers dead") + ".");
                return;
            }
            _interact = null;
            _pendingUse = -1;
            StopWork();
            // NoDestination is stored instead of a path, and the target is set last, after the
            // other orders are cleared.
            _lastDestination = NoDestination;
            SetTarget(mob);
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        private void InteractRpc(ulong targetId)
        {
            if (Throttled()) return;
            if (OnObstacle) return;
            if (Dead.Value) return;

            Interactable thing = Find<Interactable>(targetId);
            if (thing == null) return;
            SetTarget(null);
            StopWork();
            _lastDestination = NoDestination;
            _interact = thing;
            // A value of -1 means a plain interaction with no item; UseItemOnRpc sets a real bag
            // index here instead.
            _pendingUse = -1;
            CookFirst = 0;
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        private void UseItemOnRpc(int bagIndex, ulong targetId)
        {
            if (Throttled()) return;
            if (OnObstacle) return;
            // Holding is checked before Inventory[bagIndex] is read, so an index the player does
            // not hold is refused before it is used.
            if (Dead.Value || !Holding(bagIndex)) return;

            Interactable thing = Find<Interactable>(targetId);
            if (thing == null) return;
            SetTarget(null);
            StopWork();
            _lastDestination = NoDestination;
            _interact = thing;
            _pendingUse = bagIndex;
            // The item id is stored along with the slot, recording what that slot held when the
            // order was given.
            _pendingUseItem = Inventory[bagIndex];
        }

        /// <summary>
        /// These wrappers do nothing for non-owners or null targets; the server checks everything
        /// again.
        /// </summary>
        public void WalkTo(Vector3 point) { if (IsOwner) MoveRpc(point); }

        public void Attack(Mob mob) { if (IsOwner && mob != null) AttackRpc(mob.NetworkObjectId); }

        public void InteractWith(Interactable thing) { if (IsOwner && thing != null) InteractRpc(thing.NetworkObjectId); }

        public void UseItemOn(int bagIndex, Interactable thing) { if (IsOwner && thing != null) UseItemOnRpc(bagIndex, thing.NetworkObjectId); }

        /// <summary>Chat lines and "/" commands, checked on the server.</summary>
        [Rpc(SendTo.Server, RequireOwnership = true)]
        private void SayRpc(FixedString128Bytes text)
        {
            if (Throttled()) return;

            string line = text.ToString().Trim();
            // An empty line returns here, before the chat interval is spent.
            if (line.Length == 0) return;

            // The budget above protects the server; this one is courtesy for the table —
            // one chatty player should not sound like a shout in everyone else's ear.
            if (Time.unscaledTime < _nextChat)
            {
                LogRpc("You're talking too fast.");
                return;
            }
            // The interval is set before dispatch, so slash commands count against the chat pace
            // too.
            _nextChat = Time.unscaledTime + ChatInterval;

            if (line[0] == '/') Command(line);
            else ChatRpc(line);
        }

        // ---- Chat commands (server; the line has been through the rpc budget) ----------

        private void Command(string line)
        {
            // The line splits into at most two parts, so "/invite Red Hat" gives the command
            // "invite" and the argument "Red Hat", and names with spaces survive.
            string[] words = line.Substring(1).Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string arg = words.Length > 1 ? words[1].Trim() : "";

            PartyManager parties = GameBootstrap.Instance != null ? GameBootstrap.Instance.Parties : null;
            // The party cases carry "when parties != null"; without a manager they do not match,
            // and the line falls through to AdminCommand.
            switch (words[0].ToLowerInvariant())
            {
                case "invite" when parties != null:
                {
                    PlayerController who = PartyManager.FindByName(arg);
                    if (who == null) { LogRpc("Nobody called \"" + arg + "\" is sailing."); return; }
                    parties.Invite(this, who);
                    return;
                }
                case "join" when parties != null:
                {
                    PlayerController host = PartyManager.FindByName(arg);
                    if (host == null) { LogRpc("Nobody called \"" + arg + "\" is sailing."); return; }
                    parties.Accept(this, host);
                    return;
                }
                case "leave" when parties != null:
                    parties.Leave(this);
                    return;
                case "party" when parties != null:
                {
                    IReadOnlyList<ulong> members = parties.MembersOf(OwnerClientId);
                    if (members.Count == 0) { LogRpc("You're sailing alone. /invite NAME to change that."); return; }
                    List<string> names = new List<string>();
                    foreach (ulong id in members)
                    {
                        // Members who cannot be found are left out of the list without a message.
                        PlayerController p = PartyManager.Find(id);
                        if (p != null) names.Add(p.Name.Value + " (Lv " + p.Level.Value + ")");
                    }
                    LogRpc("Party: " + string.Join(", ", names));
                    return;
                }
                case "trade" when GameBootstrap.Instance != null:
                {
                    PlayerController with = PartyManager.FindByName(arg);
                    if (with == null) { LogRpc("Nobody called \"" + arg + "\" is sailing."); return; }
                    GameBootstrap.Instance.Trades.Request(this, with);
                    return;
                }
                case "abandon":
                    if (!HasContract) { LogRpc("You've no contract to abandon."); return; }
                    ClearContract();
                    LogRpc("You tear up the contract.");
                    return;
                case "help":
                    LogRpc("/invite NAME, /join NAME, /leave, /party, /trade NAME, /abandon — and Enter to talk.");
                    return;
            }

            // Any word not handled above reaches admin handling, which refuses non-admins with its
            // own message.
            AdminCommand(line);
        }

        /// <summary>
        /// Admin commands: /level /give ID[,ID...] [COUNT] /resetpassword /skill /berries /flag /tp /heal /crew.
        /// </summary>
        private void AdminCommand(string line)
        {
            // Admin rights are checked by the player's name on each admin command.
            if (GameBootstrap.Instance == null || !GameBootstrap.Instance.IsAdmin(Name.Value.ToString()))
            { LogRpc("You are not an admin on this server."); return; }

            // Unlike Command, this splits on every space, so words[2] can hold a count or a level.
            string[] words = line.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            string arg = words.Length > 1 ? words[1] : "";
            // A non-numeric argument leaves n at 0, which the cases below then clamp or reject.
            if (!int.TryParse(arg, out int n)) n = 0;

            switch (words[0].ToLowerInvariant())
            {
                case "level":
                    // "/level 0" gives level 1; xp is set to that level's threshold, and Hp is
                    // filled only after RecalculateGear, so MaxHp is current.
                    Level.Value = Mathf.Clamp(n, 1, CombatMath.MaxLevel);
                    Xp.Value = CombatMath.XpForLevel(Level.Value);
                    RecalculateGear();
                    Hp.Value = MaxHp.Value;
                    LogRpc("[admin] Level set to " + Level.Value + ".");
                    return;

                case "give":
                    // A comma list gives one of each known id, skips unknown ones silently and
                    // ignores any count.
                    if (arg.Contains(","))
                    {
                        foreach (string s in arg.Split(','))
                            if (int.TryParse(s, out int id) && Items.Get(id) != null) TryPickUp(id);
                        return;
                    }
                    // "/give 12 5" tries five pickups; the count is clamped to 1–28 and the loop
                    // stops at the first failed pickup.
                    int count = words.Length > 2 && int.TryParse(words[2], out int c) ? Mathf.Clamp(c, 1, 28) : 1;
                    if (Items.Get(n) == null) { LogRpc("[admin] No item " + n + "."); return; }
                    for (int i = 0; i < count && TryPickUp(n); i++) { }
                    return;

                case "resetpassword":
                    // Every word after the command is joined back with spaces and passed on as one
                    // string.
                    LogRpc("[admin] " + GameBootstrap.Instance.ResetPassword(string.Join(" ", words, 1, words.Length - 1)));
                    return;

                case "skill":
                {
                    // Skill names match without regard to case, and the found index doubles as the
                    // SkillXp slot and the Skill value.
                    int i = Array.FindIndex(Skills.Names, s => s.Equals(arg, StringComparison.OrdinalIgnoreCase));
                    if (i < 0 || words.Length < 3 || !int.TryParse(words[2], out int lvl))
                    { LogRpc("[admin] /skill NAME LEVEL"); return; }
                    SkillXp[i] = Skills.XpForLevel(Mathf.Clamp(lvl, 1, Skills.MaxLevel));
                    LogRpc("[admin] " + Skills.Names[i] + " set to " + SkillLevel((Skill)i) + ".");
                    return;
                }

                case "berries":
                    // A negative or non-numeric amount sets berries to 0.
                    Berries.Value = Mathf.Max(0, n);
                    LogRpc("[admin] Berries set to " + Berries.Value + ".");
                    return;

                case "flag":
                    GrantFlag(arg, "[admin] Flag '" + arg + "' granted.");
                    return;

                case "tp":
                {
                    IslandDef to = Islands.Get(arg);
                    if (to != null) SailTo(to);
                    else LogRpc("[admin] No island '" + arg + "'.");
                    return;
                }

                case "heal":
                    Hp.Value = MaxHp.Value;
                    // Crewmates that are null, not spawned or dead are skipped.
                    foreach (Crewmate mate in Crew) if (mate != null && mate.IsSpawned && !mate.Dead.Value) mate.Hp.Value = mate.MaxHp.Value;
                    LogRpc("[admin] Healed.");
                    return;

                case "crew":
                {
                    int added = 0;
                    if (CrewCatalog.Instance != null)
                        foreach (CrewDefinition d in CrewCatalog.Instance.Crew)
                            if ((arg == "" || d.Id == arg) && Recruit(d.Id)) added++;
                    LogRpc("[admin] " + added + " crew recruited.");
                    return;
                }
            }
            LogRpc("[admin] Unknown command '" + words[0] + "'.");
        }

        // FixedString128Bytes, not 64: a line of chat fits.
        [Rpc(SendTo.Everyone)]
        private void ChatRpc(FixedString128Bytes text)
        {
            // Runs on every peer; the bubble's end time is measured in Time.time on each of them.
            _bubble = text.ToString();
            _bubbleUntil = Time.time + BubbleSeconds;
            if (HudController.Instance != null) HudController.Instance.Chat(Name.Value.ToString(), _bubble);
        }

        // ---- Messages to the sailor (both sides; say what happened, not what failed) ------

        private void LogRpc(string message)
        {
            // The message goes to a client buffer of FixedString128Bytes.
            if (string.IsNullOrEmpty(message)) return;
            // Each pass sends the longest run up to a space whose UTF-8 bytes fit, then repeats on
            // the rest.
            while (Encoding.UTF8.GetByteCount(message) > MaxChatLength)
            {
                int cut = message.Length;
                while (cut > 0 && Encoding.UTF8.GetByteCount(message.Substring(0, cut)) > MaxChatLength)
                    cut = message.LastIndexOf(' ', cut - 1);
                // With no usable space, the text is cut at a fixed 40 characters.
                if (cut <= 2) { cut = 40; }
                LogLineRpc(message.Substring(0, cut));
                // Continuation pieces begin with two spaces, so they read as one indented message
                // in the log.
                message = "  " + message.Substring(cut).TrimStart();
            }
            LogLineRpc(message);
        }

        [Rpc(SendTo.Owner)]
        private void LogLineRpc(FixedString128Bytes message)
        {
            if (HudController.Instance != null) HudController.Instance.Log(message.ToString());
        }

        /// <summary>Server-side: say something to this one sailor.</summary>
        public void Notify(string message) => LogRpc(message);

        private bool Throttled()
        {
            float now = Time.unscaledTime;
            // Tokens refill at RpcPerSecond up to RpcBurst; with a rate of 4 per second, half a
            // second of quiet adds 2 tokens.
            _rpcTokens = Mathf.Min(RpcBurst, _rpcTokens + (now - _rpcLastRefill) * RpcPerSecond);
            _rpcLastRefill = now;
            // Each accepted request costs one token; a fraction below 1 refuses.
            if (_rpcTokens >= 1f) { _rpcTokens--; return false; }

            // Refused requests are counted for the warning, and the warning is written at most
            // once every ten seconds per player.
            _droppedRequests++;
            // The first message, and then one every few seconds per offender: a hostile client
            // must not be able to spam the log as a second way to hurt us.
            if (now >= _nextThrottleWarning)
            {
                _nextThrottleWarning = now + 10f;
                Debug.LogWarning($"[GrandLine] {Name.Value} (client {OwnerClientId}) is over the request budget; {_droppedRequests} dropped so far.");
            }
            return true;
        }

        public void ToggleRun()
        {
            if (!IsOwner) return;
            // Asks for the opposite of the replicated value, so a quick second press before the
            // reply sends the same request again.
            SetRunRpc(!Running.Value);
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        private void SetRunRpc(bool on)
        {
            // Counted against the same budget as the other commands.
            if (Throttled()) return;

            // Enabling run costs nothing but has to be earned: you need enough energy for at
            // least a second of it, or the toggle just bounces.
            if (on && _energy < 1f) { LogRpc("You're too tired to run."); return; }
            Running.Value = on;
        }

        private void UpdateRun(float dt)
        {
            // Moving means an enabled, unstopped agent with a path and a speed above 0.5, since
            // 0.5 squared is 0.25.
            bool moving = _agent.enabled && !_agent.isStopped && _agent.hasPath && _agent.velocity.sqrMagnitude > 0.25f;
            if (Running.Value && moving && !Dead.Value)
            {
                _energy -= DrainPerSecond * dt;           // about 50 seconds of road on a full bar
                // When the energy runs out, it is held at zero and running is switched off on the
                // server.
                if (_energy <= 0f) { _energy = 0f; Running.Value = false; LogRpc("You're out of run energy. Walk for a while to get it back."); }
            }
            else
            {
                // Energy refills whenever the player is not running while moving, including when
                // dead, and it is capped at 100.
                _energy = Mathf.Min(100f, _energy + RegenPerSecond * dt);
            }

            if (_agent.enabled) _agent.speed = Running.Value ? _walkSpeed * RunMultiplier : _walkSpeed;

            // The energy is floored to a whole byte and written only when it changes, so the
            // networked value is not marked dirty every frame.
            byte shown = (byte)Mathf.FloorToInt(_energy);
            if (RunEnergy.Value != shown) RunEnergy.Value = shown;
        }

    }
}
