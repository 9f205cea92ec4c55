using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Components;
using Unity.Collections;
using UnityEngine.AI;
using UnityEngine.InputSystem;

namespace GrandLine
{
    /// <summary>
    /// The thing you drive: a RuneScape-style player.
    /// Click to walk. Click a node to work it; click a monster to fight it;
    /// click a ship to board it. Shift + click to sail the world map.
    ///
    /// The server owns position, resources and HP. The client predicts walking
    /// (NavMeshAgent) and corrects to the server. Everything contested — every roll,
    /// every hit, every NPC — runs on the server.
    /// </summary>
    public partial class PlayerController : Combatant
    {
        // ---- networked state (server writes) --------------------------------

        /// <summary>
        /// Put the body somewhere, for real. On BOTH sides.
        /// </summary>
        ///
        /// <remarks>
        /// <para>
        /// The server and the owner keep separate opinions about where a player is.
        /// The server owns position — authoritative second, set in
        /// <see cref="Respawn"/> and <see cref="SailTo"/>. The owner's own
        /// <see cref="NetworkTransform"/> then corrects them toward it. Whatever the
        /// server believes, the owner believes five metres later.
        /// </para>
        /// <para>
        /// So "teleport" has to mean all of: clear the NavMesh agent's recorded
        /// position via <c>Warp</c>, <c>ResetPath</c> so there is no route back
        /// across the sea, retake <b>Authority</b> — the client only gets to redraw
        /// its own position back once the client owns the transform — and hand the
        /// NetworkTransform a real <c>Teleport</c> rather than leaving it to discover
        /// that it moved.
        /// </para>
        /// <para>
        /// Miss the agent half and <c>Update</c> puts you back inside the shell …
        /// Miss the authority half and all of that is true but you are wrong on the
        /// screen. All four, or it shows.
        /// </para>
        /// </remarks>
        private void Teleport(Vector3 point)
        {
            // First, let the body actually be there. A disabled NavMeshAgent has
            // no idea where it is, so warping it first would put it back wherever
            // it last was when we turn it back on. (Walking must hold exactly
            // still between legs, and the agent owns base.transform — so the
            // world map is what disables it, rather than parenting us away.)
            _agent.enabled = false;
            // The agent is off while the transform moves, so it cannot pull the body back to its
            // last recorded position during the move.
            transform.position = point;
            _agent.enabled = true;

            // WHERE we are now, not just that we have moved. Transform.position
            // does not warp a NavMeshAgent — it keeps the position it recorded
            // last tick, and FixedUpdate() puts us back. Warp() also snaps us
            // onto the nearest NavMesh point, so anywhere we mud-larked since
            // still can't leak us to Marineford.
            _agent.Warp(point);
            // Dropping the old path stops the agent from steering back toward a destination chosen
            // before the jump.
            _agent.ResetPath();

            // And TELL the client. The server owns position and the owner keeps a
            // second opinion the whole time — five metres apart, and simulating,
            // so its NetworkTransform corrects back the way it just came.
            // NetworkTransform.Teleport requires the caller to own the transform,
            // and the client only owns it once authority moves to it.
            _netTransform.Teleport(point, transform.rotation, transform.localScale);

            // A miss here is LOUD rather than a silent re-grounding: a body that
            // looks right for the length of a scene load and then snaps back onto
            // a proof platform is a lost place, not a style problem.
            if (!_agent.isOnNavMesh)
                Debug.LogError($"[GrandLine] {Name.Value} landed off the NavMesh at {point} " +
                               $"({Islands.Nearest(point).Name}) — that island's bake is missing or too small.");
        }

        /// <summary>
        /// Defaults to -1, so the sbyte range leaves up to 127 indices; only the server changes it,
        /// and every client can read it.
        /// </summary>
        public NetworkVariable<sbyte> ObstacleIndex = new NetworkVariable<sbyte>(
            -1,
            NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission.Server);
        /// <summary>
        /// Both start at -1 to match the ObstacleIndex default, so the first real value always
        /// compares as a change.
        /// </summary>
        private int _testNext = -1;
        private sbyte _testLast = -1;
        public NetworkVariable<int> Level =
            new NetworkVariable<int>(1, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        public NetworkVariable<int> Xp =
            new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        public NetworkVariable<int> Berries =
            new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        // The mob you are attacking. 0 is "nobody"; server-written because only the server
        // decides what you may attack.
        public NetworkVariable<ulong> TargetId =
            new NetworkVariable<ulong>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        /// <summary>The party you belong to — empty means none.</summary>
        public NetworkVariable<FixedString32Bytes> PartyOf = new NetworkVariable<FixedString32Bytes>(
            default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        // Items.BagSize slots. Only the owner reads the networked copy, for the UI; only the
        // server writes.
        public NetworkList<int> Inventory = new NetworkList<int>(
            null, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);

        // The bank — the persistent side of the Inventory, as parallel lists of
        // item ids and counts. Network copies purely so the owner can build the screen
        // from them; only the server writes.
        public NetworkList<int> BankIds = new NetworkList<int>(
            null, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Kept in step with BankIds: entry i here is the count for the item id at entry i there,
        /// so both lists must always be added to and removed from at the same index.
        /// </summary>
        public NetworkList<int> BankCounts = new NetworkList<int>(
            null, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Only the owner can read this; no write permission is passed, so it takes the library
        /// default.
        /// </summary>
        public NetworkVariable<int> BankBerries = new NetworkVariable<int>(0, NetworkVariableReadPermission.Owner);
        /// <summary>
        /// Owner-only reads and server-only writes, like the Inventory and the bank lists.
        /// </summary>
        public NetworkList<int> Hold = new NetworkList<int>(
            null, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);
        /// <summary>What you are wearing, by slot.</summary>
        public NetworkList<int> Equipment = new();
        /// <summary>Your quest: one at a time (RS3-style). Started ONLY on the server.</summary>
        public NetworkVariable<FixedString32Bytes> QuestId = new(
            default, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Only means something while QuestId is non-empty; the owner reads it, and only the server
        /// writes it.
        /// </summary>
        public NetworkVariable<int> QuestProgress = new(
            0, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Readable by everyone, unlike the quest and contract values, which only the owner sees.
        /// </summary>
        public NetworkVariable<int> Bounty = new(
            0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        /// <summary>The open contract: who, how many, done so far — the owner's alone.</summary>
        public NetworkVariable<FixedString32Bytes> ContractTarget = new(
            default, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);
        /// <summary>
        /// Together with ContractProgress, only the owner reads this and only the server writes it;
        /// a target that is default (empty) means no open contract.
        /// </summary>
        public NetworkVariable<int> ContractCount    = new(0, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);
        public NetworkVariable<int> ContractProgress = new(0, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);

        /// <summary>XP per skill — one <see cref="NetworkList{T}"/>, indexed by <see cref="Skill"/>.</summary>
        public NetworkList<int> SkillXp = new NetworkList<int>();

        /// <summary>The toggle — stays on when you click somewhere.</summary>
        public NetworkVariable<bool> Running = new NetworkVariable<bool>(
            false, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        /// <summary>0–100 (RS3). Drains while running, recovers walking — see <see cref="UpdateRun"/>.</summary>
        public NetworkVariable<byte> RunEnergy = new NetworkVariable<byte>(
            100, NetworkVariableReadPermission.Owner, NetworkVariableWritePermission.Server);

        /// <summary>What you are doing, as a verb — <see cref="Activity"/>.
        /// Written by whichever server path owns the verb, and cleared with
        /// <see cref="StopWork"/>.</summary>
        public NetworkVariable<Activity> CurrentActivity = new NetworkVariable<Activity>(
            Activity.None, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        // ---- server-only state -----------------------------------------------

        /// <summary>Your crew.</summary>
        public readonly List<Crewmate> Crew = new List<Crewmate>();

        /// <summary>
        /// Server-side sets: adding a string that is already there does nothing, so repeating a
        /// flag or finishing a quest twice changes nothing.
        /// </summary>
        private readonly HashSet<string> _flags      = new HashSet<string>();
        private readonly HashSet<string> _questsDone = new HashSet<string>();
        /// <summary>
        /// Starts at the NoDestination sentinel, a point no real click can produce, so "no
        /// destination yet" can be told apart from any real spot.
        /// </summary>
        private Vector3 _lastDestination = NoDestination;
        /// <summary>
        /// -1 means nothing is waiting to be used.
        /// </summary>
        private int     _pendingUse = -1;

        // ---- owner-side state ------------------------------------------------

        private static readonly Vector3 NoDestination = new Vector3(float.MaxValue, 0, float.MaxValue);
        /// <summary>
        /// One shared list for every instance, sized for 16 hits at the start; whoever fills it
        /// must clear it first so results from an earlier raycast do not carry over.
        /// </summary>
        private static readonly List<RaycastHit> HitBuffer = new List<RaycastHit>(16);

        /// <summary>
        /// The island the ship unloads you onto next, picked by <see cref="SailFromNearest{T}"/>
        /// before you reach the dock; <see cref="OpenChartRpc"/> sails there instead of opening
        /// the chart. <c>-1</c> when none is picked.
        /// </summary>
        public static int PendingSail = -1;

        /// <summary>
        /// One ready-time per ability, sized from Abilities.All at construction, so it is indexed
        /// the same way as that array and must be rebuilt if the array grows.
        /// </summary>
        private readonly float[] _abilityReady = new float[Abilities.All.Length];
        /// <summary>
        /// Starts with a budget of 20 tokens.
        /// </summary>
        private float _rpcTokens = 20f;
        /// <summary>
        /// Starting walk speed, in metres per second, which is the unit a NavMeshAgent uses for
        /// speed.
        /// </summary>
        private float _walkSpeed = 4.6f;
        /// <summary>
        /// Starts full at 100, the same top of the 0–100 range that RunEnergy starts at; this float
        /// keeps the fractions that the byte copy drops.
        /// </summary>
        private float _energy = 100f;
    }
}
