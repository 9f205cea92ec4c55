using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Components;

namespace GrandLine
{
    /// <summary>
    /// A pirate: one per player, owned by that player's client.
    ///
    /// The client sends intentions over RPCs (click to move, click a mob to attack, press an ability,
    /// equip or drop an item, press use on an interactable); the server checks range, levels and
    /// inventory before changing anything, and everyone else sees the result through networked
    /// variables and the scene.
    /// </summary>
    [RequireComponent(typeof(NetworkObject), typeof(NavMeshAgent), typeof(NetworkTransform))]
    public partial class PlayerController : Combatant
    {
        // ---- agility course ---------------------------------------------

        private AgilityObstacle _obstacle;
        private float _obstacleStart;
        // Lap tracking, SERVER side: which course we're running and the next step we expect.
        private string _lapCourse;
        private int _lapNext;
        // Owner side, -lap test runs: when to try the next obstacle.
        private float _testNextTry;
        // Firemaking, SERVER side: lighting is a process, not an instant — a strike at the logs every
        // few seconds until one catches.
        private bool _lighting;
        private int _fireLog;
        private float _nextStrike;
        private const float StrikeSeconds = 1.8f;
        // After lighting a fire you step to a side tile so you're not standing on it; you should
        // face it once the path is done.
        private Vector3 _faceFireAt;
        private float _faceFireUntil;
        private float _nextQuestCheck;
        private float _nextPathComplaint;
        private float _stalledSince;
        private const float RespawnSeconds = 3f;
        private const float DeathBerryLoss = 0.05f;
        private const float BubbleSeconds = 6f;
        private const int MaxChatLength = 120;
        private NavMeshAgent _agent;
        private NetworkTransform _netTransform;
        private Camera _camera;
        private Mob _target;
        private Mob _shownTarget;
        private Interactable _interact;
        private int _pendingUseItem;
        public int CookFirst;
        private WorkSpot _work;
        private float _nextWork;
        private float _nextAttack;
        private float _nextRegen;
        private float _nextAutoplay;
        private string _bubble;
        private float _bubbleUntil;
        private System.Random _rng;
        private float _nextAutofight;
        private const float RpcBurst = 20f;
        private const float RpcPerSecond = 10f;
        private const float ChatInterval = 0.7f;
        private float _rpcLastRefill;
        private float _nextChat;
        private float _nextThrottleWarning;
        private int _droppedRequests;
        public const float RunMultiplier = 1.85f;
        private const float DrainPerSecond = 2f;
        private const float RegenPerSecond = 0.6666667f;
        private string _contractIsland;
        public bool OnObstacle => _obstacle != null;

        // ---- agility course: clambering, server side ---------------------
        //
        // An obstacle takes you off the nav-mesh and the server moves you along its path.

        /// <summary>Server only: start on an obstacle.</summary>
        public void RunObstacle(AgilityObstacle obstacle)
        {
            // Refused while already on an obstacle, while dead, or for an obstacle without a
            // definition.
            if (_obstacle != null || Dead.Value || obstacle.Def == null) return;
            // Clambering IS the action: drop what you were doing.
            SetTarget(null);
            _interact = null;
            StopWork();
            _lastDestination = NoDestination;
            _obstacle        = obstacle;
            _obstacleStart   = Time.time;
            // With the agent off, its own steering can't fight the position this script sets each
            // frame. It stays off until TickAgility reaches the end.
            _agent.enabled   = false;   // hands the way to the path, lerped by the server
            transform.position = obstacle.Course.World(obstacle.Def.Start);
            ObstacleIndex.Value  = (sbyte)obstacle.Index;
            CurrentActivity.Value = Activity.Agility;
            // Only obstacle 0 starts a lap. Starting mid-course leaves the lap state alone, and
            // TickAgility then resets it unless that step was the expected one.
            if (obstacle.Index == 0) { _lapCourse = obstacle.Course.Id; _lapNext = 0; }
        }

        /// <summary>Server only: ease along the current obstacle; finish and XP at the end.</summary>
        private void TickAgility()
        {
            if (_obstacle == null) return;
            var def    = _obstacle.Def;
            var course = _obstacle.Course;
            // Fraction of the obstacle done, from 0 at the start to 1 or more once it is over. For
            // example, with Seconds = 4 and 2 s elapsed, f = 0.5.
            float f = (Time.time - _obstacleStart) / def.Seconds;
            if (f < 1f)
            {
                Vector3 at   = course.World(AgilityCourse.Along(def.Path, f));
                // The heading is taken from a point 5% further along the path, capped at the end.
                // Near the end both points coincide, and the check below keeps the last rotation
                // instead of looking along a zero vector.
                Vector3 ahead = course.World(AgilityCourse.Along(def.Path,
                                             Mathf.Min(1f, f + 0.05f))) - at;
                // The look direction is kept flat so the body stays upright on slopes.
                ahead.y = 0;
                if (ahead.sqrMagnitude > 0.0001f)
                    transform.rotation = Quaternion.LookRotation(ahead);
                transform.position = at;
                return;
            }
            Vector3 end = course.World(def.End);
            transform.position = end;
            // The agent is turned back on and warped to the end point so its internal position
            // matches the transform. isStopped keeps it from resuming any earlier path.
            _agent.enabled = true;
            _agent.Warp(end);
            _agent.isStopped = true;
            // The index is read before _obstacle is cleared, because the lap check below needs it.
            int completed = _obstacle.Index;
            _obstacle = null;
            ObstacleIndex.Value  = -1;
            CurrentActivity.Value = Activity.None;
            GainSkillXp(Skill.Agility, def.Xp);
            // A lap only comes from running EVERY step in order on one course: anything else
            // forgets the progress, and running the same obstacle twice gets you nowhere.
            if (_lapCourse == course.Id && _lapNext == completed)
            {
                _lapNext++;
                if (_lapNext == course.Obstacles.Length)
                {
                    GainSkillXp(Skill.Agility, course.LapXp);
                    LogRpc($"You finish a lap of the {course.Name.ToLowerInvariant()}. (+{course.LapXp} Agility XP)");
                    _lapCourse = null;
                }
            }
            else _lapCourse = null;
        }

        /// <summary>
        /// OWNER ONLY, test runs with -lap: run the course obstacle by obstacle — walk to the next
        /// obstacle, clamber it, then the one after.
        /// </summary>
        private void TestLap()
        {
            if (!IsOwner || !GameArgs.Has("-lap") ||
                Time.timeSinceLevelLoad < GameArgs.GetFloat("-lap-delay", 4f))
                return;

            // Follow the server's idea of where we are: completing an obstacle arms the next one.
            if (ObstacleIndex.Value != _testLast)
            {
                // The server sets ObstacleIndex to -1 when an obstacle is finished. A change from
                // a real index to -1 therefore means that step is done, and the next one is armed.
                if (ObstacleIndex.Value < 0 && _testLast >= 0) _testNext = _testLast + 1;
                _testLast = ObstacleIndex.Value;
            }
            // Nothing is sent while clambering. Otherwise an attempt is made at most once every
            // 1.5 s, so a refused interact is retried rather than spammed.
            if (ObstacleIndex.Value >= 0 || Time.time < _testNextTry) return;
            _testNextTry = Time.time + 1.5f;

            AgilityObstacle next = null;
            float best = float.MaxValue;
            foreach (var o in Object.FindObjectsByType<AgilityObstacle>(FindObjectsSortMode.None))
            {
                if (o.Def == null) continue;
                // Once a step is known, the obstacle is picked by index. Until then, the nearest
                // obstacle is used.
                if (_testNext >= 0)
                {
                    // The modulo wraps onto the next lap. For example, with 5 obstacles, _testNext
                    // = 5 picks obstacle 0.
                    if (o.Index != _testNext % o.Course.Obstacles.Length) continue;
                    next = o;
                    break;
                }
                float d = (o.transform.position - transform.position).sqrMagnitude;
                if (d < best) { best = d; next = o; }
            }
            if (next != null) InteractRpc(next.NetworkObjectId);
        }

        /// <summary>Owner: start on the first obstacle of a course.</summary>
        public void StartFirstCourse()
        {
            if (!IsOwner) return;
            // The first course found, not the nearest one.
            foreach (var o in Object.FindObjectsByType<AgilityObstacle>(FindObjectsSortMode.None))
                if (o.Index == 0) { InteractRpc(o.NetworkObjectId); return; }
        }

        // ---- firemaking: lighting a fire, server side -------------------

        /// <summary>Firemaking: start lighting the logs in a bag slot.</summary>
        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void LightRpc(int bagIndex)
        {
            // Holding covers the bag index sent by the client, so a bad slot is refused before
            // Inventory is read.
            if (Throttled() || Dead.Value || !Holding(bagIndex)) return;
            int item = Inventory[bagIndex];
            Resource logs = Skills.LogsFor(item);
            if (logs == null) { LogRpc("You can't light that."); return; }

            // No tinderbox, no fire.
            if (CountInBag(Skills.Tinderbox) == 0)
            { LogRpc("You need a tinderbox to light a fire. Shops sell them."); return; }
            if (SkillLevel(Skill.Firemaking) < logs.FireLevel)
            {
                LogRpc($"You need a Firemaking level of {logs.FireLevel} to burn " +
                       $"{Items.Get(item).Name.ToLowerInvariant()}.");
                return;
            }
            if (!CanLightHere(transform.position)) { LogRpc("You can't light a fire here."); return; }

            SetTarget(null); _interact = null; StopWork();
            _agent.isStopped = true;
            _lastDestination = NoDestination;
            _lighting        = true;
            _fireLog         = item;
            // The first strike comes one StrikeSeconds after starting, never on the same frame.
            _nextStrike      = Time.time + StrikeSeconds;
            CurrentActivity.Value = Activity.Firemaking;
            LogRpc("You attempt to light the logs.");
        }

        /// <summary>Owner: light a fire with the first logs in the bag.</summary>
        public void LightFirstLogs()
        {
            for (int i = 0; i < Inventory.Count; i++)
                if (Skills.LogsFor(Inventory[i]) != null) { LightRpc(i); return; }
        }

        /// <summary>On the nav-mesh, and no fire already there.</summary>
        private static bool CanLightHere(Vector3 at)
        {
            // The spot has to sample onto the nav-mesh within 0.6. Any fire within 1.4 of the
            // sampled point blocks it. This is the same 1.4 used for the step-aside.
            if (!NavMesh.SamplePosition(at, out var hit, 0.6f, NavMesh.AllAreas)) return false;
            foreach (var fire in Object.FindObjectsByType<CookingFire>(FindObjectsSortMode.None))
                if ((fire.transform.position - hit.position).sqrMagnitude < 1.4f * 1.4f) return false;
            return true;
        }

        private void TickFiremaking()
        {
            if (!_lighting || Time.time < _nextStrike) return;
            // The next strike is scheduled before any check, so a failed roll simply waits another
            // 1.8 s.
            _nextStrike = Time.time + StrikeSeconds;

            Resource logs = Skills.LogsFor(_fireLog);
            // Re-checked on every strike because the bag can change while lighting: the logs may
            // be dropped or used, or the other required item may be gone.
            if (logs == null || CountInBag(_fireLog) == 0 || CountInBag(Skills.Tinderbox) == 0)
            { StopWork(); return; }

            // A failed roll costs nothing and keeps lighting. Only success takes a log.
            if (_rng.NextDouble() >= Skills.LightChance(SkillLevel(Skill.Firemaking), logs)) return;

            TakeFromBag(_fireLog);
            Vector3 at = transform.position;
            var spawner = MobSpawner.Instance;
            if (spawner != null && spawner.FirePrefab != null)
            {
                var fire = Object.Instantiate(spawner.FirePrefab, at, Quaternion.identity);
                // The burn time is set before Spawn, so the value is in place when the fire goes
                // live.
                fire.GetComponent<BurnOut>().Seconds = logs.BurnSeconds;
                fire.GetComponent<NetworkObject>().Spawn();
            }
            GainSkillXp(Skill.Firemaking, logs.FireXp);
            LogRpc("The fire catches and the logs begin to burn.");
            StopWork();
            // Step aside so you aren't standing on your own fire: to the first side tile that's land.
            foreach (var side in new[] { Vector3.left, Vector3.right, Vector3.back, Vector3.forward })
            {
                // Sides are tried in the order left, right, back, forward, 1.4 away. If none is on
                // the nav-mesh the player stays put, but still turns to face the fire.
                if (!NavMesh.SamplePosition(at + side * 1.4f, out var sideHit, 0.5f, NavMesh.AllAreas))
                    continue;
                _agent.isStopped = false;
                _agent.SetDestination(sideHit.position);
                break;
            }
            // Face the fire once we've stepped to the side (see FaceNewFire).
            _faceFireAt    = at;
            // The facing lasts only 2 s. A step-aside walk that takes longer than that ends
            // without turning.
            _faceFireUntil = Time.time + 2f;
        }

        /// <summary>Once the step-away walk finishes, face the fire.</summary>
        private void FaceNewFire()
        {
            // Facing happens only once the agent is within 0.1 of its destination and the 2 s
            // window is still open.
            if (Time.time < _faceFireUntil && _agent.remainingDistance < 0.1f)
                Face(_faceFireAt);
        }

        // ---- smithing: forge a bar, server side -------------------------

        /// <summary>The recipe being worked, and how many are left in the batch.</summary>
        public SmithRecipe SmithingPlan { get; private set; }
        public int SmithingLeft { get; set; }

        /// <summary>Open the recipe board of a smithing station.</summary>
        public void OpenSmithing(SmithingStation station)
        {
            OpenSmithingRpc(station.NetworkObjectId);
        }

        /// <summary>SERVER→OWNER: the recipe board of a station, for the HUD to draw.</summary>
        [Rpc(SendTo.Owner)]
        private void OpenSmithingRpc(ulong stationId)
        {
            if (HudController.Instance != null)
                HudController.Instance.OpenSmithing(Find<SmithingStation>(stationId));
        }

        [Rpc(SendTo.Server, RequireOwnership = true)]
        public void SmithRpc(ulong stationId, int recipe, int count)
        {
            if (Throttled() || Dead.Value) return;
            var station = Find<SmithingStation>(stationId);
            if (station == null) return;
            // Two units of slack beyond the station's own range allow for the player standing at
            // its edge.
            if (Vector3.Distance(transform.position, station.transform.position) > station.InteractRange + 2f)
            { LogRpc("You need to be at it to use it."); return; }
            var recipes = Smithing.For(station.Furnace);
            // The recipe index comes from the client and is bounds-checked against this station's
            // list.
            if (recipe < 0 || recipe >= recipes.Length) return;

            SmithingPlan = recipes[recipe];
            // MAKE X: the standing order asks for a finite batch; "all of them" still works.
            SmithingLeft = count <= 0 ? 28 : Mathf.Min(count, 28);
            StartWork(station);
        }

        // ---- the local pirate, gear bonuses and the nameplate -----------

        public static PlayerController Local { get; private set; }

        /// <summary>Combat bonuses from the worn gear, recomputed whenever it changes.</summary>
        public int AttackBonus { get; private set; }
        public int HpBonus { get; private set; }

        public override int DisplayLevel => Level.Value;
        public override bool PlateIsPlayer => true;
        public override PlayerController KillCredit => this;

        // Speech bubble over the player's head.
        public override string PlateBubble => Time.time < _bubbleUntil ? _bubble : null;
        public Combatant CurrentTarget => _target;

        private void Awake()
        {
            _agent = GetComponent<NavMeshAgent>();
            _netTransform = GetComponent<NetworkTransform>();
            // The agent is only enabled on the server, after loading, with a Warp to the spawn
            // position.
            _agent.enabled = false;      // the server turns it on once the pirate is placed
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            TargetId.OnValueChanged += OnTargetChanged;
            // Batch-mode servers skip the held-item visuals.
            if (!Application.isBatchMode)
            {
                Equipment.OnListChanged += OnEquipmentChanged;
                RefreshHeld();
            }
            if (IsServer)
            {
                // The RNG is seeded from the owner's client id, so the same client id gives the
                // same sequence of rolls.
                _rng = new System.Random((int)OwnerClientId * 104729 + 17);
                var saved = GameBootstrap.Instance != null ? GameBootstrap.Instance.ClaimCharacter(OwnerClientId) : null;
                Xp.Value        = saved != null ? saved.Xp : 0;
                Level.Value     = CombatMath.LevelFor(Xp.Value);
                Berries.Value   = saved != null ? saved.Berries : 0;
                _walkSpeed      = _agent.speed;
                // Saved energy is clamped to 0–100. Running resumes only with at least 1 energy
                // left.
                _energy         = Mathf.Clamp(saved != null ? saved.RunEnergy : 100f, 0f, 100f);
                Running.Value   = saved != null && saved.Running && _energy >= 1f;
                Bounty.Value    = saved != null ? saved.Bounty : 0;
                if (saved != null && saved.ContractCount > 0 && !string.IsNullOrEmpty(saved.ContractTarget))
                {
                    _contractIsland        = saved.ContractIsland;
                    ContractTarget.Value   = saved.ContractTarget;
                    ContractCount.Value    = saved.ContractCount;
                    // Saved progress is never allowed past the contract's count.
                    ContractProgress.Value = Mathf.Min(saved.ContractProgress, saved.ContractCount);
                }
                Name.Value      = saved?.Name ?? $"Pirate {OwnerClientId}";

                // Five gear slots, with -1 meaning empty. Unknown or missing ids load as empty.
                for (int s = 0; s < Items.SlotCount; s++) Equipment.Add(saved != null && s < saved.Equipment.Count && Items.Get(saved.Equipment[s]) != null ? saved.Equipment[s] : -1);
                // 28 bag slots, with 0 meaning empty. This is a different empty marker from gear.
                for (int i = 0; i < Items.BagSize; i++) Inventory.Add(saved != null && i < saved.Inventory.Count && Items.Get(saved.Inventory[i]) != null ? saved.Inventory[i] : 0);
                if (saved != null)
                {
                    // At most 400 bank stacks. Unknown ids, non-positive counts and repeated ids
                    // are dropped, and the first stack of an id wins.
                    foreach (var k in saved.Bank)
                        if (Items.Get(k.Id) != null && k.Count > 0 && BankIds.Count < Items.BankSize &&
                            BankIds.IndexOf(k.Id) < 0) { BankIds.Add(k.Id); BankCounts.Add(k.Count); }
                    // Negative saved bank berries load as 0.
                    BankBerries.Value = Mathf.Max(0, saved.BankBerries);
                }
                if (saved != null)
                    foreach (int id in saved.Hold)
                        if (Items.Get(id) != null && Hold.Count < Items.HoldSize) Hold.Add(id);
                // Seven skills. Missing entries load as 0 and negative XP is raised to 0.
                for (int i = 0; i < Skills.Count; i++) SkillXp.Add(saved != null && i < saved.SkillXp.Count ? Mathf.Max(0, saved.SkillXp[i]) : 0);
                // Gear is recalculated before Hp, because the saved Hp is clamped against MaxHp.
                RecalculateGear();
                // Saved Hp of zero or less, or no save at all, starts at full health.
                Hp.Value        = saved != null && saved.Hp > 0 ? Mathf.Min(saved.Hp, MaxHp.Value) : MaxHp.Value;

                _agent.enabled = true;
                _agent.Warp(transform.position);
                // The first regen tick comes 6 s after spawning.
                _nextRegen = Time.time + 6f;
                if (saved != null)
                {
                    foreach (var f in saved.Flags) _flags.Add(f);
                    foreach (var q in saved.QuestsDone) _questsDone.Add(q);
                    SyncQuest(false); // before the progress, which a quest change resets
                    QuestProgress.Value = saved.QuestProgress;
                    // Crew come back with the pirate, unless they have since left.
                    foreach (var crew in saved.Crew)
                    {
                        var def = CrewCatalog.Instance != null ? CrewCatalog.Instance.Get(crew.Id) : null;
                        // Crew ids the catalog doesn't know are skipped.
                        if (def != null && !def.HasLeft(this)) SpawnCrewmate(crew.Id, crew);
                    }
                }
                SyncQuest(false);
            }
            if (IsOwner)
            {
                Local = this;
                _camera = Camera.main;
                if (OrbitCamera.Instance != null) OrbitCamera.Instance.SetTarget(transform);
                if (HudController.Instance != null) HudController.Instance.Bind(this);
                ListenForSounds();
            }
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            TargetId.OnValueChanged -= OnTargetChanged;
            Equipment.OnListChanged -= OnEquipmentChanged;
            if (IsServer)
            {
                // Saved before the crew are despawned and cleared, so WriteTo still sees them.
                if (GameBootstrap.Instance != null) GameBootstrap.Instance.SaveCharacter(this);
                foreach (var crewmate in Crew)
                    if (crewmate != null && crewmate.IsSpawned) crewmate.NetworkObject.Despawn();
                Crew.Clear();
            }
            if (Local == this) Local = null;
            if (_shownTarget != null) _shownTarget.SetSelected(false);
        }

        public void WriteTo(CharacterData data)
        {
            data.Level = Level.Value;
            data.Xp = Xp.Value;
            data.Berries = Berries.Value;
            data.RunEnergy = _energy;
            data.Running = Running.Value;
            // A pirate saved while dead comes back at full health.
            data.Hp = Dead.Value ? MaxHp.Value : Hp.Value;
            data.Position = transform.position;
            data.Flags.Clear();
            data.Flags.AddRange(_flags);
            data.QuestsDone.Clear();
            data.QuestsDone.AddRange(_questsDone);
            data.QuestProgress = QuestProgress.Value;
            data.Inventory.Clear();
            foreach (int id in Inventory) data.Inventory.Add(id);
            data.Equipment.Clear();
            foreach (int id in Equipment) data.Equipment.Add(id);
            data.Hold.Clear();
            foreach (int id in Hold) data.Hold.Add(id);
            data.Bank.Clear();
            for (int i = 0; i < BankIds.Count; i++) data.Bank.Add(new BankStack { Id = BankIds[i], Count = BankCounts[i] });
            data.BankBerries = BankBerries.Value;
            data.Bounty = Bounty.Value;
            // A missing contract island is saved as an empty string rather than null.
            data.ContractIsland = _contractIsland ?? "";
            data.ContractTarget = ContractTarget.Value.ToString();
            data.ContractCount = ContractCount.Value;
            data.ContractProgress = ContractProgress.Value;
            data.SkillXp.Clear();
            foreach (int xp in SkillXp) data.SkillXp.Add(xp);
            data.Crew.Clear();
            foreach (var crewmate in Crew)
            {
                if (crewmate == null) continue;
                var save = new CrewSave();
                crewmate.WriteTo(save);
                data.Crew.Add(save);
            }
        }

        private void Update()
        {
            if (IsOwner) ClientInput();
            if (IsServer) ServerTick();
        }

        private void ClientInput()
        {
            var mouse = Mouse.current;
            bool overUi = HudController.PointerOverUI || HudController.ChatFocused;
            bool canAim = mouse != null && !overUi && _camera != null;

            var hud = HudController.Instance;
            // A held item's click goes to the world first, and a consumed click is a consumed click.
            if (canAim && mouse.leftButton.wasPressedThisFrame &&
                (hud == null || !hud.UseOnWorld(mouse.position.ReadValue())))
                ClickAt(mouse.position.ReadValue());
            if (canAim && mouse.rightButton.wasPressedThisFrame && hud != null)
                hud.OpenWorldMenu(mouse.position.ReadValue());

            // Test runs: attack the nearest living mob whenever there's no target.
            if (GameArgs.Has("-autoplay") && Time.time >= _nextAutoplay &&
                Time.timeSinceLevelLoad >= GameArgs.GetFloat("-autoplay-delay", 0f))
            {
                _nextAutoplay = Time.time + 1f;
                if (TargetId.Value == 0 && !Dead.Value)
                {
                    var mob = NearestLivingMob();
                    if (mob != null) AttackRpc(mob.NetworkObjectId);
                }
            }

            TestLap();

            // Test runs: eat when low, otherwise use the first ready ability on the target.
            if (GameArgs.Has("-autofight") && Time.time >= _nextAutofight && !Dead.Value)
            {
                _nextAutofight = Time.time + 0.5f;
                // Eat below 40% of max health. For example, with max 100 that means Hp 39 or less.
                // The MaxHp check avoids acting before stats are loaded.
                if (MaxHp.Value > 0 && Hp.Value < MaxHp.Value * 0.4f)
                    UseFirstConsumable();
                else if (TargetId.Value != 0)
                {
                    for (int i = 0; i < Abilities.All.Length; i++)
                    {
                        // The first ready ability that isn't a Mend is used, once per half second.
                        if (HasAbility(i) && Time.time >= CooldownEndsAt(i) && Abilities.All[i].Kind != AbilityKind.Mend)
                        {
                            UseAbilityRpc(i);
                            break;
                        }
                    }
                }
                // Ability 4 is checked on its own below 60% health, independent of the branch
                // above.
                if (Hp.Value < MaxHp.Value * 0.6f && HasAbility(4) && Time.time >= CooldownEndsAt(4))
                    UseAbilityRpc(4);
            }
        }

        private void ClickAt(Vector2 screen)
        {
            var hits = Physics.RaycastAll(_camera.ScreenPointToRay(screen), 300f);
            if (hits.Length == 0) return;
            // Nearest hit first: a mob attacks, an interactable is used, the ground walks.
            HitBuffer.Clear();
            HitBuffer.AddRange(hits);
            // RaycastAll returns hits in no set order, so they are sorted to let the nearest
            // collider decide.
            HitBuffer.Sort((a, b) => a.distance.CompareTo(b.distance));
            foreach (var hit in HitBuffer)
            {
                var mob = hit.collider.GetComponentInParent<Mob>();
                if (mob != null)
                {
                    // A dead mob still takes the click. Nothing behind it is used and no walk
                    // starts.
                    if (mob.IsAlive) AttackRpc(mob.NetworkObjectId);
                    return;
                }
                var interactable = hit.collider.GetComponentInParent<Interactable>();
                if (interactable != null)
                {
                    InteractRpc(interactable.NetworkObjectId);
                    return;
                }
                if (hit.collider.GetComponentInParent<WorldGround>() != null)
                {
                    MoveRpc(hit.point);
                    return;
                }
            }
        }

        /// <summary>Owner: say something in chat, trimmed and capped.</summary>
        public void Say(string text)
        {
            if (!IsOwner || string.IsNullOrWhiteSpace(text)) return;
            text = text.Trim();
            // The cap is applied after trimming, so surrounding spaces don't count toward the 120
            // characters.
            if (text.Length > MaxChatLength) text = text.Substring(0, MaxChatLength);
            SayRpc(text);
        }

        /// <summary>Owner: use the nearest interactable of a kind.</summary>
        public void InteractNearest<T>() where T : Interactable
        {
            if (!IsOwner) return;
            T target = Nearest<T>();
            if (target != null) InteractRpc(target.NetworkObjectId);
        }

        /// <summary>Owner: work the nearest resource of a kind that isn't spent.</summary>
        public void WorkNearest(Activity kind)
        {
            if (!IsOwner) return;
            ResourceNode best = null;
            float bestDistance = float.MaxValue;
            foreach (var node in Object.FindObjectsByType<ResourceNode>(FindObjectsSortMode.None))
            {
                if (node.Kind != kind || node.Spent.Value) continue;
                float d = (node.transform.position - transform.position).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = node; }
            }
            if (best != null) InteractRpc(best.NetworkObjectId);
        }

        /// <summary>Owner: use the nearest interactable with the given name.</summary>
        public void VisitNearest(string displayName)
        {
            if (!IsOwner) return;
            Interactable best = null;
            float bestDistance = float.MaxValue;
            foreach (var target in Object.FindObjectsByType<Interactable>(FindObjectsSortMode.None))
            {
                if (target.Name.Value.ToString() != displayName) continue;
                float d = (target.transform.position - transform.position).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = target; }
            }
            if (best != null) InteractRpc(best.NetworkObjectId);
        }

        public T Nearest<T>() where T : Component
        {
            T best = default;
            float bestDistance = float.MaxValue;
            foreach (var candidate in Object.FindObjectsByType<T>(FindObjectsSortMode.None))
            {
                float d = (candidate.transform.position - transform.position).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = candidate; }
            }
            return best;
        }

        /// <summary>Owner: buy an item from the nearest shop.</summary>
        public void BuyFromNearest(int itemId)
        {
            if (!IsOwner) return;
            ShopNpc best = null;
            float bestDistance = float.MaxValue;
            foreach (var shop in Object.FindObjectsByType<ShopNpc>(FindObjectsSortMode.None))
            {
                float d = (shop.transform.position - transform.position).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = shop; }
            }
            if (best != null) BuyRpc(best.NetworkObjectId, itemId);
        }

        /// <summary>Owner: wear every wearable item in the bag.</summary>
        public void WearEverything()
        {
            if (!IsOwner) return;
            for (int i = Inventory.Count - 1; i >= 0; i--)
            {
                var def = Items.Get(Inventory[i]);
                if (def != null && def.Slot != Slot.None) EquipRpc(i);
            }
        }

        /// <summary>Owner: drop everything in the bag.</summary>
        public void DropEverything()
        {
            if (!IsOwner) return;
            // Slots holding 0 are empty and are skipped.
            for (int i = 0; i < Inventory.Count; i++)
                if (Inventory[i] > 0) DropRpc(i);
        }
    }
}
