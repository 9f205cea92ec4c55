/*
 * Animates every fighting character on a networked Unity object, and holds the synced health, name
 * and death state that the nameplate overlay reads. Each frame LateUpdate builds a Pose from
 * walking, then overlays exactly one of a running special move, a work activity or the current
 * attack swing, and writes it onto limb transforms found by name under body. Specials and attack
 * swings are started through Rpcs sent to everyone, so each peer times them from its own clock.
 * Their props, rings and sparks are primitives kept in one keyed dictionary and reused each frame
 * until EndSpecial destroys them. Command-line flags can pin a special, attack or work animation
 * at a chosen point.
 */
using System.Collections.Generic;
using System.Globalization;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;

namespace GrandLine
{
    /// Anything that stands in the world: player or mob.
    ///
    ///   HP            : 0..MaxHp (synced)
    ///   AttackStyle   : what the model's weapon does
    public abstract class Combatant : NetworkBehaviour, INameplate
    {
        public NetworkVariable<int>  Hp    = new NetworkVariable<int>();
        public NetworkVariable<int>  MaxHp = new NetworkVariable<int>();
        public NetworkVariable<bool> Dead  = new NetworkVariable<bool>(false);
        /// <summary>
        /// FixedString32Bytes holds up to 29 bytes of UTF-8, so longer names cannot be stored in
        /// it.
        /// </summary>
        public NetworkVariable<FixedString32Bytes> Name = new NetworkVariable<FixedString32Bytes>();

        /// <summary>
        /// Root of the visible model. Limbs are looked up under it by name, and its own local
        /// position and rotation carry bob, lunge, lean and the death pose. While it is null no
        /// special starts and LateUpdate does nothing.
        /// </summary>
        [SerializeField] protected Transform body;

        /// True where the name stands alone, without "the" in front of it.
        public virtual bool ProperName => true;
        /// <summary>
        /// With ProperName false, a name of "Crab" reads "the Crab"; with it true, just "Crab".
        /// </summary>
        public string Described => ProperName ? Name.Value.ToString() : $"the {Name.Value}";

        /// The player to award kill credit to, if any.
        public virtual PlayerController KillCredit => null;

        public Transform PlateAnchor => transform;
        /// <summary>
        /// Two spaces separate name and level, e.g. "Crab  (Lv 3)".
        /// </summary>
        public virtual string PlateName => $"{Name.Value}  (Lv {DisplayLevel})";
        public int PlateHp       => Hp.Value;
        public int PlateMaxHp    => MaxHp.Value;
        public bool PlateDead    => Dead.Value;
        public virtual string PlateBubble => null;
        /// <summary>
        /// The base class returns the amount unchanged; overrides can show a different figure than
        /// the one TakeDamage applies.
        /// </summary>
        public virtual int PreviewDamage(int amount, bool ability) => amount;
        public abstract int DisplayLevel { get; }
        public abstract bool PlateIsPlayer { get; }

        public abstract void TakeDamage(int amount, Combatant from, bool ability = false);

        /// True while it can still fight, be fought and stand in the way.
        public bool IsAlive => IsSpawned && !Dead.Value;

        /// What the character is doing with its hands, if anything.
        protected virtual Activity BusyWith => Activity.None;
        /// <summary>
        /// Every effect object made by Fx or Group, under its key. A key is built once and reused
        /// on later frames, and EndSpecial destroys all of them, work props included.
        /// </summary>
        private readonly Dictionary<string, GameObject> _fx = new Dictionary<string, GameObject>();
        /// <summary>
        /// Names of one-shot cues that have already fired. EndSpecial clears it, so each run of a
        /// special plays its sounds once; work sounds add the beat number to the name so they fire
        /// once per swing.
        /// </summary>
        private readonly HashSet<string> _cues = new HashSet<string>();
        /// <summary>
        /// Starts 10 seconds in the past, so beat fractions begin far above 1 and nothing
        /// beat-driven shows: with GetSeconds at 0.9, h starts at about 11.
        /// </summary>
        private float _beatStart = -10f;

        /// Reports the point a working swing connects, from the person doing it.
        /// The animation and its effect share one clock, as they do for combat.
        protected void OnWorkBeat(int itemId)
        {
            // Batch mode runs without graphics, so there is no beat to show.
            if (Application.isBatchMode) return;
            // Restarts the beat clock that Gotten, Fish and Cook measure from, and records which
            // item the beat is about.
            _beatStart = Time.time;
            _beatItem = itemId;
            // Lets Fish or Cook play the beat sound again for this new beat, since Cue fires each
            // name only once.
            _cues.Remove("beat-sound");
        }

        public override void OnNetworkSpawn()
        {
            // Calling the handler once with the current value makes a combatant that is already
            // dead on spawn lie down. Passing the same value twice means no death sound plays.
            Dead.OnValueChanged += OnDeadChanged;
            OnDeadChanged(Dead.Value, Dead.Value);
            if (OverlayController.Instance != null) OverlayController.Instance.Register(this);
        }

        public override void OnNetworkDespawn()
        {
            Dead.OnValueChanged -= OnDeadChanged;
            if (OverlayController.Instance != null) OverlayController.Instance.Unregister(this);
            // Destroys any special or work props left on the character.
            EndSpecial();
        }

        // -------- Particular moves ---------------------------------------------

        /// Said to everyone with a named move and, where there is a quarry, who it was on.
        protected void PlaySpecial(SpecialMove move, Combatant target)
        {
            // Without a spawned target, the move aims at a point 3 units straight ahead.
            bool has = target != null && target.IsSpawned;
            // Id 0 is sent when there is no target, and hasTarget tells receivers to ignore it.
            // The world position goes too, so a peer that cannot find the object still has a point
            // to aim at.
            SpecialAnimRpc((byte)move, has ? target.NetworkObjectId : 0, has,
                has ? target.transform.position : transform.position + transform.forward * 3f);
        }

        /// <summary>
        /// Runs on every peer, the sender included, so each one starts the animation locally.
        /// </summary>
        [Rpc(SendTo.Everyone)]
        private void SpecialAnimRpc(byte move, ulong targetId, bool hasTarget, Vector3 at)
        {
            Transform target = null;
            // If the id is not among this peer's spawned objects, target stays null and the move
            // aims at the position that was sent.
            if (hasTarget && NetworkManager != null && NetworkManager.SpawnManager != null
                && NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(targetId, out var them)
                && them != null) target = them.transform;
            // A byte is sent over the wire and cast back to SpecialMove here.
            StartSpecial((SpecialMove)move, target, at);
        }

        private SpecialMove _special;
        private float _specialStart;
        private Transform _specialTarget;
        private Vector3 _specialAt;
        private Vector3 _launchedFrom;

        private void StartSpecial(SpecialMove move, Transform target, Vector3 at)
        {
            // Clearing first means a special that starts while another runs begins with no
            // leftover props or fired cues.
            EndSpecial();
            // Nothing is shown without graphics, without a body, or while dead; the special field
            // stays None, so SpecialProgress returns -1.
            if (Application.isBatchMode || move == SpecialMove.None || body == null || Dead.Value) return;
            // The hold transforms and rest poses the props need come from FindLimbs.
            if (!_limbsFound) FindLimbs();
            _special = move;
            _specialStart = Time.time;
            _specialTarget = target;
            _specialAt = at;
            AudioFx.Play(Sfx.Swing, transform.position, 0.5f);
        }

        /// <summary>
        /// Settable from the command line for recordings; a negative FreezeSpecialAt leaves
        /// specials running at normal speed.
        /// </summary>
        private static readonly SpecialMove FreezeSpecial;
        private static readonly float FreezeSpecialAt = -1f;
        private bool _freezeStarted;

        /// <summary>
        /// Runs once for the type. Reads "-freeze-special" as a move name, optionally followed by
        /// ":fraction". "name:0.7" pins the move at 0.7 of its length; with no colon, or a fraction
        /// that does not parse, the point is 0.5. Invariant culture makes "0.7" read the same on
        /// every machine.
        /// </summary>
        static Combatant()
        {
            var arg = GameArgs.Get("-freeze-special", "");
            if (string.IsNullOrEmpty(arg)) return;
            var parts = arg.Split(':');
            FreezeSpecial = SpecialMoves.Parse(parts[0]);
            FreezeSpecialAt = parts.Length > 1 &&
                float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var at) ? at : 0.5f;
        }

        /// How far into its special the character is, 0..1, or -1 if it is not doing one.
        private float SpecialProgress()
        {
            // Only for this peer's own player, and only once, after the delay (7 seconds from
            // level load unless "-freeze-special-delay" says otherwise). The special starts
            // locally with no Rpc, so other peers do not see it.
            if (FreezeSpecial != SpecialMove.None && !_freezeStarted && IsOwner &&
                this is PlayerController && Time.timeSinceLevelLoad > GameArgs.GetFloat("-freeze-special-delay", 7f))
            {
                _freezeStarted = true;
                Transform target = null;
                // Squared distances are compared, so 400 means only living mobs within 20 units
                // are picked; the nearest one wins.
                float best = 20f * 20f;
                foreach (var m in Object.FindObjectsByType<Mob>(FindObjectsSortMode.None))
                {
                    var sq = (m.transform.position - transform.position).sqrMagnitude;
                    if (m.IsAlive && sq < best) { best = sq; target = m.transform; }
                }
                if (target != null) Face(target.position);
                // The ahead point is used only when no mob was found, since TargetGround follows a
                // target transform whenever there is one.
                StartSpecial(FreezeSpecial, target, transform.position + transform.forward * 3f);
            }
            if (_special == SpecialMove.None) return -1f;
            // Fraction of the move's length so far: with a 1.2-second move, 0.6 seconds in gives
            // 0.5.
            var t = (Time.time - _specialStart) / SpecialMoves.Seconds(_special);
            // On the owner, a frozen move keeps returning the same fraction, so it never reaches 1
            // and never ends.
            if (FreezeSpecialAt >= 0f && _special == FreezeSpecial && IsOwner) t = FreezeSpecialAt;
            // At the end the props are destroyed and -1 is returned, which lets LateUpdate fall
            // through to work or attack poses on the same frame.
            if (t >= 1f) { EndSpecial(); return -1f; }
            return t;
        }

        private void EndSpecial()
        {
            // Destroys every keyed effect, work props as well as special ones; the muzzle flash is
            // not in this dictionary and stays.
            foreach (var fx in _fx.Values) if (fx != null) Destroy(fx);
            _fx.Clear();
            _cues.Clear();
            _special = SpecialMove.None;
            _specialTarget = null;
            // Only once FindLimbs has recorded rest positions: puts the arm back to normal length
            // and shows held items again.
            if (_restTaken) { SetStretch(1f); PutAwayHeld(false); }
        }

        /// <summary>
        /// Follows the target as it moves; with no target, the fixed point sent with the Rpc.
        /// </summary>
        private Vector3 TargetGround =>
            _specialTarget != null ? _specialTarget.position : _specialAt;
        /// <summary>
        /// Roughly chest height, 1.05 above the target's feet.
        /// </summary>
        private Vector3 TargetChest => TargetGround + Vector3.up * 1.05f;

        /// <summary>
        /// True on the first call where t has reached at, and false afterwards until _cues is
        /// cleared. With at 0.6 it is false for t 0.59, true for the first frame at or past 0.6,
        /// then false again.
        /// </summary>
        private bool Cue(string name, float t, float at)
        {
            if (t < at || _cues.Contains(name)) return false;
            _cues.Add(name);
            return true;
        }

        private void SpecialPose(float t, ref Pose p)
        {
            // The chest in this character's own space, so the arm angles AimFrom gives are
            // relative to the way it faces.
            var local = transform.InverseTransformPoint(TargetChest);
            // A move not listed here leaves the walking pose unchanged.
            switch (_special)
            {
                case SpecialMove.Pistol:    Pistol(t, local, ref p); break;
                case SpecialMove.OniGiri:   OniGiri(t, local, ref p); break;
                case SpecialMove.Tempo:     Tempo(t, local, ref p); break;
                case SpecialMove.LeadStar:  LeadStar(t, local, ref p); break;
                case SpecialMove.Meal:      Meal(t, ref p); break;
                case SpecialMove.Peacock:   Peacock(t, ref p); break;
            }
        }

        /// <summary>
        /// Shoulder joints in the character's local space, used as the origin when aiming an arm;
        /// the left mirrors the right across X.
        /// </summary>
        private static readonly Vector3 ShoulderR = new Vector3(0.43f, 1.38f, 0f);
        private static readonly Vector3 ShoulderL = new Vector3(-0.43f, 1.38f, 0f);

        // -------- Props --------------------------------------------------------

        /// Turning an arm to point at something from a fixed shoulder.
        private static void AimFrom(Vector3 shoulder, Vector3 local,
            out float pitch, out float yaw, out float reach)
        {
            // Pitch is -90 minus the elevation: a target level and straight ahead gives -90 (arm
            // raised forward), one straight below gives 0 (arm hanging). For d = (2, 0, 0) the
            // result is pitch -90, yaw 90, reach 2.
            var d = local - shoulder;
            var horizontal = new Vector2(d.x, d.z).magnitude;
            pitch = -90f - Mathf.Atan2(d.y, horizontal) * Mathf.Rad2Deg;
            yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            reach = d.magnitude;
        }

        private void Pistol(float t, Vector3 local, ref Pose p)
        {
            AimFrom(ShoulderR, local, out var pitch, out var yaw, out var reach);
            // How many times its normal length the arm must become to reach the target: a reach of
            // 3.15 gives (3.15 - 0.25) / 0.58 = 5. Anything under 0.83 gives 1, and the result is
            // capped at 14.
            float stretch = Mathf.Clamp((reach - 0.25f) / 0.58f, 1f, 14f);
            // Yaw stays 0 during the draw, so the arm comes up straight ahead first.
            float pitchOut; float yawOut = 0f;

            if (t < 0.30f)        // draw, while starting to lean over
            {
                var k = Smooth(t / 0.30f);
                pitchOut = Mathf.Lerp(0f, 50f, k);
                p.Spin = 25f * k; p.Lean = -6f * k;
            }
            else if (t < 0.42f)   // snap into line with the quarry
            {
                var k = Smooth((t - 0.30f) / 0.12f);
                p.Spin = Mathf.Lerp(25f, -15f, k); p.Lean = Mathf.Lerp(-6f, 8f, k);
                // Lean and spin are taken off the arm angles, so the arm still points at the
                // target after the body has turned and tilted.
                pitchOut = Mathf.Lerp(50f, pitch - p.Lean, k);
                yawOut = Mathf.Lerp(0f, yaw - p.Spin, k);
                p.Stretch = Mathf.Lerp(1f, stretch, k);
            }
            else if (t < 0.75f)   // steady, the arm fully stretched
            {
                // This ease starts at 0.55, so from 0.42 to 0.55 k is 0 and the arm holds fully
                // stretched with the body twisted; from 0.55 to 0.75 the body straightens and the
                // arm shrinks back to normal length.
                var k = Smooth((t - 0.55f) / 0.20f);
                p.Spin = Mathf.Lerp(-15f, 0f, k); p.Lean = Mathf.Lerp(8f, 0f, k);
                pitchOut = pitch - p.Lean;
                yawOut = yaw - p.Spin;
                p.Stretch = Mathf.Lerp(stretch, 1f, k);
            }
            else                  // put away while the ring runs out
            {
                // In this last phase Stretch keeps the Pose default of 1 and spin and lean are 0,
                // so only the arm angles ease down.
                var k = Smooth((t - 0.75f) / 0.25f);
                pitchOut = Mathf.Lerp(pitch, 0f, k);
                yawOut = Mathf.Lerp(yaw, 0f, k);
            }

            p.ArmR = pitchOut;
            p.ArmRYaw = yawOut;
            // The off hand comes up to -35 by t 0.15 as a guard, and eases back to 0 over the last
            // fifth.
            p.ArmL = t < 0.8f ? -35f * Smooth(t / 0.15f) : Mathf.Lerp(-35f, 0f, Smooth((t - 0.8f) / 0.2f));

            // A ring of 14 pieces from t 0.42 to 0.64, 0.35 short of the chest on this side. It is
            // turned so its plane faces along the shot, and its radius widens from 0.2 to 1.1.
            Ring("pistol-air", t, 0.42f, 0.22f, TargetChest - transform.forward * 0.35f,
                Quaternion.LookRotation(transform.forward) * Quaternion.Euler(90f, 0f, 0f),
                0.2f, 1.1f, 0.09f, new Color(0.95f, 0.97f, 1f), 1.2f, 14);
        }

        private void OniGiri(float t, Vector3 local, ref Pose p)
        {
            // Hides whatever the hands normally hold while the blades are out.
            p.HideHeld = true;
            // Group returns null and builds nothing when a hand is missing, so a one-armed model
            // simply shows fewer blades.
            Group("katana-r", _holdR, g => { Hold(g, 40f); Katana(g); });
            Group("katana-l", _holdL, g => { Hold(g, 40f); Katana(g); });
            // A third blade fixed to the body itself, near head height and turned side-on.
            Group("katana-m", body, g =>
            {
                g.localPosition = new Vector3(-0.1f, 1.72f, 0.31f);
                g.localRotation = Quaternion.Euler(0f, 90f, 0f);
                Katana(g);
            });

            // The leap covers the flat distance to the target plus 1.4, clamped to 1.6..4.5. A
            // target 2 away gives 3.4, so the character lands past it.
            float jump = Mathf.Clamp(new Vector2(local.x, local.z).magnitude + 1.4f, 1.6f, 4.5f);

            if (t < 0.30f)        // gather, both arms high, the body sinking into the jump
            {
                var k = Smooth(t / 0.30f);
                p.ArmR = -75f * k; p.ArmRYaw = -45f * k;
                p.ArmL = -75f * k; p.ArmLYaw = 45f * k;
                p.Lift = -0.14f * k; p.Lean = 14f * k;
                p.KneeL = p.KneeR = 40f * k;
                p.ElbowL = p.ElbowR = 20f;
            }
            else if (t < 0.50f)   // the jump, and the swing down onto the quarry
            {
                var k = Smooth((t - 0.30f) / 0.20f);
                // Lunge moves the whole body forward along its local Z in LateUpdate.
                p.Lunge = jump * k;
                p.ArmR = Mathf.Lerp(-75f, -62f, k); p.ArmRYaw = Mathf.Lerp(-45f, 80f, k);
                p.ArmL = Mathf.Lerp(-75f, -62f, k); p.ArmLYaw = Mathf.Lerp(45f, -80f, k);
                p.Lift = Mathf.Lerp(-0.14f, 0f, k); p.Lean = Mathf.Lerp(14f, 22f, k);
            }
            else if (t < 0.82f)   // around and back, five more cuts
            {
                p.Lunge = jump;
                p.ArmR = -62f; p.ArmRYaw = 80f;
                p.ArmL = -62f; p.ArmLYaw = -80f;
                p.Lean = Mathf.Lerp(22f, 6f, Smooth((t - 0.50f) / 0.32f));
            }
            else                  // down onto the far side, blades together
            {
                var k = Smooth((t - 0.82f) / 0.18f);
                p.Lunge = jump * (1f - k);
                p.ArmR = Mathf.Lerp(-62f, 0f, k); p.ArmRYaw = Mathf.Lerp(80f, 0f, k);
                p.ArmL = Mathf.Lerp(-62f, 0f, k); p.ArmLYaw = Mathf.Lerp(-80f, 0f, k);
                p.Lean = Mathf.Lerp(6f, 0f, k);
            }

            // Long bright cuts in the body, across and slightly off each other as the swings land.
            for (int i = -1; i <= 1; i++)
            {
                var key = "cut" + i.ToString();
                var g = Streak(key, t, 0.48f, 0.34f, 2.6f, 0.07f, new Color(0.85f, 0.95f, 1f), 4f);
                // Streak returns null outside its time window.
                if (g == null) continue;
                g.position = TargetChest + Vector3.up * (i * 0.12f);
                g.rotation = Quaternion.LookRotation(transform.forward) * Quaternion.Euler(0f, 0f, i * 32f + 6f);
            }
        }

        /// <summary>
        /// Puts a prop at the grip point 0.62 below the hand transform, tipped forward by lean
        /// degrees.
        /// </summary>
        private static void Hold(Transform g, float lean)
        {
            g.localRotation = Quaternion.Euler(lean, 0f, 0f);
            g.localPosition = new Vector3(0f, -0.62f, 0.02f);
        }

        private void Katana(Transform g)
        {
            // Blade, guard and grip laid along local Z. FxMat caches by colour, so every katana
            // shares these three materials.
            Bit(PrimitiveType.Cube, g, new Vector3(0f, 0f, 0.52f), new Vector3(0.045f, 0.02f, 0.86f), FxMat(new Color(0.86f, 0.88f, 0.92f)));
            Bit(PrimitiveType.Cube, g, new Vector3(0f, 0f, 0.07f), new Vector3(0.13f, 0.03f, 0.05f), FxMat(new Color(0.85f, 0.7f, 0.3f)));
            Bit(PrimitiveType.Cube, g, new Vector3(0f, 0f, -0.07f), new Vector3(0.045f, 0.045f, 0.22f), FxMat(new Color(0.12f, 0.12f, 0.14f)));
        }

        private void Tempo(float t, Vector3 local, ref Pose p)
        {
            p.HideHeld = true;

            Group("tact", _holdR, g =>  // a long bar with a ball at each end for a baton
            {
                g.localPosition = new Vector3(0f, -0.62f, 0.02f);
                var blue = FxMat(new Color(0.3f, 0.52f, 0.95f));
                Bit(PrimitiveType.Cylinder, g, new Vector3(0f, -0.08f, 0f), new Vector3(0.06f, 0.42f, 0.06f), blue);
                Bit(PrimitiveType.Sphere, g, new Vector3(0f, -0.5f, 0f), Vector3.one * 0.1f, blue);
                Bit(PrimitiveType.Sphere, g, new Vector3(0f, 0.34f, 0f), Vector3.one * 0.1f, blue);
            });

            // Only the angles are needed; the reach is discarded.
            AimFrom(ShoulderR, local, out var pitch, out var yaw, out _);

            if (t < 0.3f)          // raised, then spun overhead
            {
                var k = Smooth(t / 0.3f);
                p.ArmR = -172f * k; p.ArmL = -25f * k;
            }
            else if (t < 0.55f)
            {
                // 720 degrees of yaw over 0.25 of the move is two full turns overhead.
                p.ArmR = -172f; p.ArmRYaw = 720f * (t - 0.3f) / 0.25f; p.ArmL = -25f;
            }
            else if (t < 0.85f)    // brought down onto the foe
            {
                // The strike itself takes only 0.07 of the move (0.55 to 0.62); the arm then holds
                // on the target until 0.85.
                var k = Smooth((t - 0.55f) / 0.07f);
                p.ArmR = Mathf.Lerp(-172f, pitch, k); p.ArmRYaw = yaw * k; p.ArmL = -25f;
                p.Lean = 6f * k;
            }
            else
            {
                var k = Smooth((t - 0.85f) / 0.15f);
                p.ArmR = Mathf.Lerp(pitch, 0f, k); p.ArmRYaw = Mathf.Lerp(yaw, 0f, k);
                p.ArmL = Mathf.Lerp(-25f, 0f, k); p.Lean = Mathf.Lerp(6f, 0f, k);
            }

            var foot = TargetGround;
            var cloud = foot + Vector3.up * 6.5f;
            // Two eased ramps multiplied: the cloud grows between t 0.1 and 0.4 and shrinks over
            // the last 0.15.
            float grow = Smooth((t - 0.1f) / 0.3f) * (1f - Smooth((t - 0.85f) / 0.15f));

            var grey = FxMat(new Color(0.30f, 0.31f, 0.36f));
            var flash = FxMat(new Color(0.55f, 0.55f, 0.62f), 1.2f);
            // Two flashes, 0.60 to 0.66 and 0.69 to 0.76, during which the cloud glows and the
            // bolt shows.
            bool flashing = (t >= 0.60f && t < 0.66f) || (t >= 0.69f && t < 0.76f);
            for (int i = 0; i < Puffs.Length; i++)
            {
                var g = Fx("cloud" + i, PrimitiveType.Sphere, grey).transform;
                // Fx sets a material only when it first builds a piece, so the flash material is
                // swapped in here on every frame.
                g.GetComponent<Renderer>().sharedMaterial = flashing ? flash : grey;
                // Puffs spread out from 60% to their full offset as the cloud grows.
                g.position = cloud + Puffs[i].off * Mathf.Lerp(0.6f, 1f, grow);
                var s = Puffs[i].size * grow;
                g.localScale = new Vector3(s, s * 0.55f, s);
            }

            var bolt = FxMat(new Color(1f, 0.93f, 0.55f), 7f);
            // The second flash uses a different seed, so its zigzag takes another path.
            int zigs = t < 0.68f ? 1 : 2;
            var from = cloud - Vector3.up * 0.4f;
            // Seven segments joining the eight points Zig gives for i = 0..7.
            for (int i = 0; i < 7; i++)
            {
                var g = Fx("bolt" + i, PrimitiveType.Cube, bolt);
                g.SetActive(flashing);
                if (!flashing) continue;
                Between(g.transform, Zig(from, foot, i, 7, zigs), Zig(from, foot, i + 1, 7, zigs),
                    0.16f, false);
            }

            // The thunder sound lands with the first flash at 0.6.
            if (Cue("thunder", t, 0.6f)) AudioFx.Play(Sfx.Boom, foot, 0.9f);

            // The ring widens out to the ability's range, showing the area it covers.
            var range = Abilities.RangeOf(SpecialMove.Tempo);
            Ring("tempo-ground", t, 0.6f, 0.28f, foot + Vector3.up * 0.12f, Quaternion.identity,
                0.5f, range, 0.22f, new Color(1f, 0.9f, 0.45f), 4f, 30);
        }

        /// <summary>
        /// The jitter depends only on index and seed, so a bolt keeps the same shape from frame to
        /// frame. Inner points are pushed up to 0.55 sideways.
        /// </summary>
        private static Vector3 Zig(Vector3 from, Vector3 to, int i, int n, int seed)
        {
            var p = Vector3.Lerp(from, to, i / (float)n);
            if (i == 0 || i == n) return p;     // fixed at both ends, so the line arrives where the blow does
            return p + new Vector3(Mathf.Sin(i * 12.9f + seed * 4.1f), 0f, Mathf.Cos(i * 7.3f + seed * 2.7f)) * 0.55f;
        }

        private void LeadStar(float t, Vector3 local, ref Pose p)
        {
            p.HideHeld = true;

            var wood = FxMat(new Color(0.47f, 0.31f, 0.17f));

            // Left hand holds the fork out; the right draws the band.
            Group("slingshot", _holdL, g =>
            {
                g.localPosition = new Vector3(0f, -0.62f, 0.02f);
                Bit(PrimitiveType.Cylinder, g, new Vector3(0f, -0.1f, 0f), new Vector3(0.05f, 0.12f, 0.05f), wood);
                Bit(PrimitiveType.Cube, g, new Vector3(-0.06f, -0.3f, 0f), new Vector3(0.035f, 0.17f, 0.035f), wood).localRotation = Quaternion.Euler(0f, 0f, -22f);
                Bit(PrimitiveType.Cube, g, new Vector3(0.06f, -0.3f, 0f), new Vector3(0.035f, 0.17f, 0.035f), wood).localRotation = Quaternion.Euler(0f, 0f, 22f);
            });

            AimFrom(ShoulderL, local, out var lPitch, out var lYaw, out _);
            AimFrom(ShoulderR, local, out var rPitch, out var rYaw, out _);

            const float raise = 0.25f;
            // The left arm aims at the target over the first quarter and lowers over the last
            // 0.15.
            float hold = Smooth(t / raise) * (1f - Smooth((t - 0.85f) / 0.15f));
            p.ArmL = lPitch * hold; p.ArmLYaw = lYaw * hold;

            if (t < raise)
            {
                // The right arm rises with the left, on the same aim, before drawing back.
                p.ArmR = rPitch * hold; p.ArmRYaw = -20f * hold;
            }
            else if (t < 0.55f)      // the hand goes back, as far as the elbow will go
            {
                var k = Smooth((t - raise) / 0.30f);
                p.ArmR = Mathf.Lerp(rPitch, -70f, k); p.ArmRYaw = Mathf.Lerp(-20f, -30f, k);
                // The elbow bends to 100 as the band is pulled.
                p.ElbowR = 100f * k; p.ElbowL = 0f;
                p.Spin = 12f * k; p.Lean = -5f * k;
            }
            else if (t < 0.85f)      // released
            {
                // The release is quick: 0.06 of the move, 0.55 to 0.61.
                var k = Smooth((t - 0.55f) / 0.06f);
                p.ArmR = Mathf.Lerp(-70f, rPitch - 8f, k); p.ArmRYaw = Mathf.Lerp(-30f, 0f, k);
                p.ElbowR = Mathf.Lerp(100f, 0f, k); p.ElbowL = 0f;
                p.Spin = Mathf.Lerp(12f, 0f, k); p.Lean = Mathf.Lerp(-5f, 0f, k);
            }
            else p.ArmR = Mathf.Lerp(rPitch - 8f, 0f, Smooth((t - 0.85f) / 0.15f));

            // The band, from the end the hand lets go of.
            var fork = _holdL != null
                ? _holdL.TransformPoint(new Vector3(0f, -0.98f, 0.02f))
                : transform.position;
            var band = Fx("band", PrimitiveType.Cube, FxMat(new Color(0.55f, 0.3f, 0.2f)));
            // The band shows from 0.18 until the release at 0.55, and only with a right hand to
            // draw it.
            band.SetActive(t > 0.18f && t < 0.55f && _holdR != null);
            if (band.activeSelf)
                Between(band.transform, fork, _holdR.TransformPoint(new Vector3(0f, -0.58f, 0.02f)), 0.035f);

            // The snap plays at the release, the same moment the ball starts flying.
            if (Cue("snap", t, 0.55f)) AudioFx.Play(Sfx.Swing, transform.position, 0.7f);

            var ball = Fx("ball", PrimitiveType.Sphere, FxMat(new Color(0.22f, 0.22f, 0.25f)));
            var trail = Fx("trail", PrimitiveType.Sphere, FxMat(new Color(1f, 0.85f, 0.55f), 2.5f));
            bool flying = t >= 0.55f && t < 0.7f;
            ball.SetActive(flying); trail.SetActive(flying);
            if (flying)
            {
                // The launch point is kept once at release, so the ball flies from where the fork
                // was and not from the hand as it drops.
                if (Cue("launched", t, 0.55f)) _launchedFrom = fork;
                var k = (t - 0.55f) / 0.15f;
                var from = _launchedFrom;
                // The flight takes 0.55 to 0.70 along a straight line to the chest, with an arc
                // peaking 0.3 above it halfway.
                var now = Vector3.Lerp(from, TargetChest, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.3f;
                ball.transform.position = now;
                ball.transform.localScale = Vector3.one * 0.17f;
                // The trail reaches up to 1.2 behind the ball, shorter near the start, where less
                // ground has been covered.
                var back = (from - now).normalized;
                Between(trail.transform,
                    now + back * Mathf.Min(1.2f, Vector3.Distance(from, now)), now, 0.09f, true);
            }

            var puff = Fx("puff", PrimitiveType.Sphere, FxMat(new Color(0.8f, 0.77f, 0.7f)));
            // The impact puff runs 0.70 to 0.88, growing from 0.3 to 1.2 across and shrinking away
            // after 60% of that.
            float h = (t - 0.7f) / 0.18f;
            puff.SetActive(h >= 0f && h < 1f);
            if (puff.activeSelf)
            {
                puff.transform.position = TargetChest;
                puff.transform.localScale = Vector3.one * (0.3f + 0.9f * Smooth(h))
                    * (1f - Smooth((h - 0.6f) / 0.4f));
            }
        }

        private void Meal(float t, ref Pose p)
        {
            p.HideHeld = true;

            var meat = Group("meat", _holdR, g =>   // joint of cooked meat on the bone, in the right hand
            {
                g.localPosition = new Vector3(0f, -0.66f, 0.08f);
                Bit(PrimitiveType.Sphere, g, new Vector3(0f, 0f, 0.10f), new Vector3(0.22f, 0.18f, 0.26f), FxMat(new Color(0.62f, 0.30f, 0.20f)));
                var bone = FxMat(new Color(0.94f, 0.92f, 0.86f));
                Bit(PrimitiveType.Cylinder, g, new Vector3(0f, 0f, -0.10f), new Vector3(0.05f, 0.10f, 0.05f), bone).localRotation = Quaternion.Euler(90f, 0f, 0f);
                Bit(PrimitiveType.Sphere, g, new Vector3(-0.03f, 0f, -0.21f), Vector3.one * 0.06f, bone);
                Bit(PrimitiveType.Sphere, g, new Vector3(0.03f, 0f, -0.21f), Vector3.one * 0.06f, bone);
            });
            // The first child is the meat, built first; it shrinks to 40% of its size between t
            // 0.2 and 0.8 as it is eaten.
            if (meat != null) meat.GetChild(0).localScale = new Vector3(0.22f, 0.18f, 0.26f)
                * Mathf.Lerp(1f, 0.4f, Smooth((t - 0.2f) / 0.6f));

            if (t < 0.18f)         // lifted to the mouth
            {
                var k = Smooth(t / 0.18f);
                p.ArmR = -75f * k; p.ArmRYaw = -35f * k; p.ElbowR = Mathf.Lerp(12f, 95f, k);
            }
            else if (t < 0.8f)     // eaten, with the elbow working as it goes down
            {
                // The absolute sine over 0..3π gives three humps between t 0.18 and 0.8, one per
                // bite.
                var chew = Mathf.Abs(Mathf.Sin((t - 0.18f) / 0.62f * 3f * Mathf.PI));
                p.ArmR = -75f + 12f * chew; p.ArmRYaw = -35f; p.ElbowR = 95f - 25f * chew;
            }
            else
            {
                var k = Smooth((t - 0.8f) / 0.2f);
                p.ArmR = Mathf.Lerp(-75f, 0f, k); p.ArmRYaw = Mathf.Lerp(-35f, 0f, k);
                p.ElbowR = Mathf.Lerp(95f, 12f, k);
            }

            // The other hand holds the plate, quite still, with a little lean toward it.
            var plate = Smooth((t - 0.1f) / 0.15f) * (1f - Smooth((t - 0.85f) / 0.15f));
            // A small fast tremble of up to 4 degrees on top of the plate arm.
            p.ArmL = -28f * plate + Mathf.Sin(t * 40f) * 4f * plate;
            p.ArmLYaw = 38f * plate;
            p.Lean = -4f * plate;

            // The sizzle starts almost at once and the second sound plays at 0.85.
            if (Cue("sizzle", t, 0.01f)) AudioFx.Play(Sfx.Sizzle, transform.position, 0.4f);
            if (Cue("full", t, 0.85f)) AudioFx.Play(Sfx.Coin, transform.position, 0.5f);

            var motes = FxMat(new Color(0.2f, 0.85f, 0.3f), 1.3f);
            var cam = Camera.main;
            for (int i = 0; i < 6; i++)
            {
                // Built in world space with no parent, then placed around the character each
                // frame.
                var g = Group("heal" + i, null, b =>
                {
                    Bit(PrimitiveType.Cube, b, Vector3.zero, new Vector3(0.26f, 0.07f, 0.07f), motes);
                    Bit(PrimitiveType.Cube, b, Vector3.zero, new Vector3(0.07f, 0.26f, 0.07f), motes);
                }, world: true);
                // The motes appear only in the second half of the move.
                float h = (t - 0.5f) / 0.5f;
                g.gameObject.SetActive(h >= 0f && h < 1f);
                if (h < 0f) continue;
                // Six motes 60 degrees apart circle at radius 0.6. Each rises up to 1.6 on its own
                // phase, offset by 0.17, and wraps back to the bottom.
                float ang = i * 60f * Mathf.Deg2Rad + t * 2f;
                float rise = Mathf.Repeat(h + i * 0.17f, 1f) * 1.6f;
                g.position = transform.position + new Vector3(Mathf.Cos(ang) * 0.6f, 0.9f + rise, Mathf.Sin(ang) * 0.6f);
                // Turned to the camera's rotation so the crosses always face the viewer.
                if (cam != null) g.rotation = cam.transform.rotation;
                g.localScale = Vector3.one * (1f - Smooth((h - 0.8f) / 0.2f));
            }
        }

        private void Peacock(float t, ref Pose p)
        {
            p.HideHeld = true;

            var gold = FxMat(new Color(1f, 0.82f, 0.35f), 2f);

            // One of these in each hand, each with six points around the edge.
            void Slasher(string key, Transform hand)
            {
                var g = Group(key, hand, s =>
                {
                    s.localPosition = new Vector3(0f, -0.72f, 0.02f);
                    for (int i = 0; i < 3; i++)          // three crossing bars make the wheel
                        Bit(PrimitiveType.Cube, s, Vector3.zero, new Vector3(0.34f, 0.02f, 0.05f), gold)
                            .localRotation = Quaternion.Euler(0f, i * 60f, 0f);
                });
                // Spins at 1600 degrees for each unit of t about the held line.
                if (g != null) g.localRotation = Quaternion.Euler(0f, t * 1600f, 0f);   // about the held line
            }

            // One coloured streak, set just in front of the target and pointing back at it.
            void Fan(string key, float start, float angle, Color c)
            {
                var g = Streak(key, t, start, 0.26f, 1.9f, 0.08f, c, 3.5f);
                if (g == null) return;
                g.position = TargetChest - transform.forward * 0.25f;   // from just before the quarry,
                g.rotation = Quaternion.LookRotation(transform.forward)  // pointing back at it
                    * Quaternion.Euler(0f, 0f, angle);
            }

            Slasher("slasher-r", _holdR);
            Slasher("slasher-l", _holdL);

            // Both arms out, and moved side to side out of step with each other.
            var spread = Smooth(t / 0.12f) * (1f - Smooth((t - 0.85f) / 0.15f));
            // 2.2 full side-to-side swings over the move.
            float wave = t * Mathf.PI * 2f * 2.2f;
            p.ArmR = -80f * spread; p.ArmL = -80f * spread;
            p.ArmRYaw = 70f * Mathf.Sin(wave) * spread;
            // The left arm runs 0.9 radians behind the right, so the two are never in step.
            p.ArmLYaw = -70f * Mathf.Sin(wave + 0.9f) * spread;
            p.Spin = 10f * Mathf.Sin(wave) * spread;

            for (int i = 0; i < PeacockColours.Length; i++)
            {
                // Five fans starting 0.06 apart from t 0.28, spread from -60 to 60 degrees in
                // 30-degree steps.
                Fan("fan" + i, 0.28f + i * 0.06f, -60f + i * 30f, PeacockColours[i]);
            }
        }

        /// <summary>
        /// Offset from the cloud's centre and base size of each of the six puffs.
        /// </summary>
        private static readonly (Vector3 off, float size)[] Puffs =
        {
            (Vector3.zero, 2.6f), (new Vector3(1.4f, 0.2f, 0.4f), 1.9f), (new Vector3(-1.4f, 0.1f, -0.3f), 2.0f),
            (new Vector3(0.4f, 0.5f, -1.2f), 1.7f), (new Vector3(-0.5f, 0.4f, 1.1f), 1.8f), (new Vector3(0.1f, 0.7f, 0.1f), 1.5f),
        };

        /// <summary>
        /// One colour per peacock fan, in order.
        /// </summary>
        private static readonly Color[] PeacockColours =
        {
            new Color(0.2f, 0.9f, 0.8f), new Color(0.3f, 0.5f, 1.0f), new Color(0.3f, 1.0f, 0.45f),
            new Color(1.0f, 0.8f, 0.3f), new Color(0.72f, 0.42f, 1.0f),
        };

        // -------- Drawing ------------------------------------------------------

        private static readonly Dictionary<(Color32, float), Material> FxMats =
            new Dictionary<(Color32, float), Material>();

        /// <summary>
        /// Returns the living piece under this key, or builds a collider-less, shadowless
        /// primitive. Material and parent apply only when a piece is first built, so callers that
        /// change colour must set sharedMaterial themselves.
        /// </summary>
        private GameObject Fx(string key, PrimitiveType type, Material mat, Transform parent = null)
        {
            if (_fx.TryGetValue(key, out var g) && g != null) return g;
            g = GameObject.CreatePrimitive(type);
            // The collider is removed so effects neither block movement nor get hit.
            Destroy(g.GetComponent<Collider>());
            g.name = "Fx:" + key;
            if (parent != null) g.transform.SetParent(parent, false);
            var r = g.GetComponent<Renderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = ShadowCastingMode.Off;
            _fx[key] = g;
            return g;
        }

        /// A group of pieces, built once by `build` and kept under `key`.
        private Transform Group(string key, Transform parent, System.Action<Transform> build,
            bool world = false)
        {
            // A hand-held group whose hand is missing returns null, and the caller skips it. With
            // world set, the group sits at the scene root and the caller places it every frame.
            if (_fx.TryGetValue(key, out var g) && g != null) return g.transform;
            if (parent == null && !world) return null;
            g = new GameObject("Fx:" + key);
            if (parent != null) g.transform.SetParent(parent, false);
            // build runs only the first time a key is seen, or again after EndSpecial has
            // destroyed the group.
            build(g.transform);
            _fx[key] = g;
            return g.transform;
        }

        /// <summary>
        /// Pieces made here are not kept in _fx; they go when their parent group is destroyed.
        /// </summary>
        private static Transform Bit(PrimitiveType type, Transform parent, Vector3 at, Vector3 size, Material mat)
        {
            var g = GameObject.CreatePrimitive(type);
            Destroy(g.GetComponent<Collider>());
            g.name = type.ToString();
            var t = g.transform;
            t.SetParent(parent, false);
            t.localPosition = at;
            t.localScale = size;
            var r = g.GetComponent<Renderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = ShadowCastingMode.Off;
            return t;
        }

        /// A piece stretched from one point to another along its local Z,
        /// turned to face the far end.
        private static void Between(Transform t, Vector3 a, Vector3 b, float thickness, bool sphere = false)
        {
            // From a = (0,0,0) to b = (0,0,2) at thickness 0.1, a unit cube is centred at (0,0,1)
            // and scaled (0.1, 0.1, 2), so it spans both points.
            var d = b - a;
            t.position = (a + b) * 0.5f;
            // With the points almost together the old rotation is kept, because LookRotation needs
            // a non-zero direction.
            if (d.sqrMagnitude > 1e-6f) t.rotation = Quaternion.LookRotation(d);
            // For spheres the length never drops below the thickness, so the piece stays round
            // when the points meet.
            t.localScale = new Vector3(thickness, thickness, Mathf.Max(d.magnitude, sphere ? thickness : 0.001f));
        }

        /// <summary>
        /// A cube along local X that appears at start and lasts life. It reaches full length in the
        /// first quarter and thins away after 35%. With start 0.48 and life 0.34, t 0.565 gives h
        /// 0.25: full length, full thickness.
        /// </summary>
        private Transform Streak(string key, float t, float start, float life, float length, float thickness, Color color, float glow)
        {
            var g = Fx(key, PrimitiveType.Cube, FxMat(color, glow));
            float h = (t - start) / life;
            g.SetActive(h >= 0f && h < 1f);
            if (!g.activeSelf) return null;
            var grow = Smooth(h / 0.25f);
            var fade = 1f - Smooth((h - 0.35f) / 0.65f);
            g.transform.localScale = new Vector3(length * grow, thickness * fade, thickness * fade);
            return g.transform;
        }

        private void Ring(string key, float t, float start, float life, Vector3 centre,
            Quaternion rotation, float from, float to, float size, Color color, float glow, int count)
        {
            // h runs 0 to 1 over the ring's life; outside that window every piece is hidden.
            float h = (t - start) / life;
            bool on = h >= 0f && h < 1f;
            var mat = FxMat(color, glow);
            float d = Mathf.Lerp(from, to, Smooth(h));
            // Piece size starts at size and shrinks to nothing after 30% of the life.
            float fade = size * (1f - Smooth((h - 0.3f) / 0.7f));
            for (int i = 0; i < count; i++)
            {
                var g = Fx(key + i, PrimitiveType.Cube, mat);
                g.SetActive(on);
                if (!on) continue;
                // count pieces evenly spaced; 14 gives about 25.7 degrees apart.
                var ang = i / (float)count * Mathf.PI * 2f;
                var p = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                g.transform.position = centre + rotation * (p * d);
                // Each piece faces along the circle's tangent, (-z, 0, x) of its direction from
                // the centre.
                g.transform.rotation = rotation * Quaternion.LookRotation(new Vector3(-p.z, 0f, p.x));
                g.transform.localScale = new Vector3(fade, fade, fade * 2.2f);
            }
        }

        private Material FxMat(Color color, float glow = 0f)
        {
            // The cache is static, shared by every combatant. Color32 rounds to bytes, so colours
            // differing by less than a step share one material.
            var key = ((Color32)color, glow);
            if (FxMats.TryGetValue(key, out var m) && m != null) return m;

            // Plain flat shading, matching the blocky figures. URP's Lit shader is
            // what lets the emission show without lighting the colour away.
            var src = body != null ? body.GetComponentInChildren<Renderer>(true) : null;
            // A copy of the body's own material keeps effects on the same shader as the figure,
            // with the plain URP Lit shader when there is none. Because of the shared cache,
            // whichever combatant first asks for a key supplies the base for everyone.
            m = src != null ? new Material(src.sharedMaterial) : new Material(Shader.Find("Universal Render Pipeline/Lit"));
            m.name = glow > 0f ? "Fx glow" : "Fx";
            m.SetColor("_BaseColor", color);
            m.SetFloat("_Metallic", 0f);
            m.SetFloat("_Smoothness", 0.35f);
            if (glow > 0f)
            {
                m.EnableKeyword("_EMISSION");
                // Emission is the colour times glow, so glow 2 doubles its brightness.
                m.SetColor("_EmissionColor", color * glow);
            }
            else
            {
                m.DisableKeyword("_EMISSION");
                // Non-glowing materials get emission turned off and black, since the copied source
                // may have had it on.
                m.SetColor("_EmissionColor", Color.black);
            }
            FxMats[key] = m;
            return m;
        }

        // -------- Working ------------------------------------------------------

        /// What is done with the hands visibly, chosen from what the character is
        /// doing rather than anything remembered here, so walking over cancels it.
        private Activity _working;
        private float _workStart;
        private int _beatItem;
        private Transform _workSpot;

        /// <summary>
        /// Lengths of the fishing cast, the fishing catch beat and the cooking flip.
        /// </summary>
        private const float CastSeconds = 1.1f;
        private const float CatchSeconds = 1.3f;
        private const float FlipSeconds = 0.9f;

        /// Settable positions for the recordings. -1 in normal play.
        private static readonly float FreezeWorkAt = GameArgs.GetFloat("-freeze-work", -1f);
        /// <summary>
        /// Pins attack swings at this fraction when non-negative.
        /// </summary>
        private static readonly float FreezeAttackAt = GameArgs.GetFloat("-freeze-attack", -1f);
        private AgilityObstacle _agility;

        /// True while the hands are given over to this, else frees them.
        private bool Working(bool moving)
        {
            // No work in batch mode or during a special. Agility keeps its pose while moving,
            // because the obstacle itself carries the character; any other activity stops when it
            // moves.
            var want = Application.isBatchMode || _special != SpecialMove.None ? Activity.None
                : BusyWith == Activity.Agility ? Activity.Agility
                : moving ? Activity.None : BusyWith;
            // Nothing changes while the wanted activity stays the same, so the props and clocks
            // carry on.
            if (want == _working) return _working != Activity.None;

            // A change of activity clears the old one's props, restarts the work clock and drops
            // any beat still showing.
            EndSpecial();
            _working = want;
            _workStart = Time.time;
            _beatStart = -10f;
            _workSpot = null;
            if (want == Activity.None) return false;

            _agility = null;
            if (want == Activity.Agility)
            {
                // 9 is 3 squared: the nearest obstacle with a definition within 3 units is picked,
                // or none.
                float best = 9f;
                foreach (var o in Object.FindObjectsByType<AgilityObstacle>(FindObjectsSortMode.None))
                {
                    var sq = (o.transform.position - transform.position).sqrMagnitude;
                    if (o.Def != null && sq < best) { best = sq; _agility = o; }
                }
                return true;
            }

            // The nearest work spot of the same kind within 12 units. With none, _workSpot stays
            // null and StrikePoint and Fish use points in front of the character.
            float bestSq = 12f * 12f;
            foreach (var spot in Object.FindObjectsByType<WorkSpot>(FindObjectsSortMode.None))
            {
                if (spot.Kind != want) continue;
                var sq = (spot.transform.position - transform.position).sqrMagnitude;
                if (sq < bestSq) { bestSq = sq; _workSpot = spot.transform; }
            }
            return true;
        }

        private void WorkPose(ref Pose p)
        {
            p.HideHeld = true;

            // For recordings, after 1.6 seconds of work the beat clock is reset each frame to the
            // set fraction of one cycle. With 0.5 while fishing, _beatStart becomes now minus
            // 0.65, so h stays at 0.5.
            if (FreezeWorkAt >= 0f && IsOwner && Time.time - _workStart > 1.6f)
            {
                var cycle = _working == Activity.Fishing ? CatchSeconds
                    : _working == Activity.Cooking ? FlipSeconds : GetSeconds;
                _beatStart = Time.time - FreezeWorkAt * cycle;
                // Fixed item ids per activity, used only when no beat has reported an item.
                if (_beatItem == 0) _beatItem = _working == Activity.Fishing ? 27
                    : _working == Activity.Cooking ? Skills.RecipeFor(27).Cooked
                    : _working == Activity.Woodcutting ? 58
                    : _working == Activity.Smelting ? 73
                    : _working == Activity.Smithing ? 78 : 62;
            }

            // An activity not listed here keeps the walking pose, with held items hidden.
            if (_working == Activity.Fishing) Fish(ref p);
            else if (_working == Activity.Cooking) Cook(ref p);
            else if (_working == Activity.Woodcutting) Chop(ref p);
            else if (_working == Activity.Mining) Mine(ref p);
            else if (_working == Activity.Firemaking) Kindle(ref p);
            else if (_working == Activity.Smelting) Smelt(ref p);
            else if (_working == Activity.Smithing) Hammer(ref p);
            else if (_working == Activity.Agility) Obstacle(ref p);
        }

        /// Each kind of obstacle reads in its own way.
        private void Obstacle(ref Pose p)
        {
            var def = _agility != null ? _agility.Def : null;
            if (def == null) return;
            // How far through the obstacle the character is, used by the rope swing; u is a fast
            // clock for the limb cycles.
            float t = Mathf.Clamp01((Time.time - _workStart) / def.Seconds);
            float u = Time.time * 7f;

            switch (def.Kind)
            {
                case ObstacleKind.Log:
                case ObstacleKind.Beam:
                    // Arms held out wide for balance, rocking slowly.
                    p.ArmL = -88f; p.ArmLYaw = -80f + Mathf.Sin(u * 0.6f) * 10f;
                    p.ArmR = -88f; p.ArmRYaw = 80f + Mathf.Sin(u * 0.6f) * 10f;
                    p.ElbowL = p.ElbowR = 10f;
                    p.LegL = Mathf.Sin(u) * 16f; p.LegR = -Mathf.Sin(u) * 16f;
                    // Each knee bends only on its own half of the step cycle.
                    p.KneeL = 8f + Mathf.Max(0f, -Mathf.Cos(u)) * 25f;
                    p.KneeR = 8f + Mathf.Max(0f, Mathf.Cos(u)) * 25f;
                    p.Spin = Mathf.Sin(u * 0.5f) * 6f;
                    break;
                case ObstacleKind.Net:
                case ObstacleKind.Wall:
                    // Arms and legs move in opposition as it climbs.
                    float climb = Mathf.Sin(u * 1.2f);
                    p.ArmL = -150f + climb * 25f; p.ArmR = -150f - climb * 25f;
                    p.ElbowL = 45f + climb * 25f; p.ElbowR = 45f - climb * 25f;
                    p.LegL = -45f - climb * 25f; p.LegR = -45f + climb * 25f;
                    p.KneeL = p.KneeR = 80f;
                    p.Lean = -8f;
                    break;
                case ObstacleKind.Pipe:
                    float crawl = Mathf.Sin(u);
                    // Lowered 0.75 and tipped 80 degrees forward, so the body lies nearly flat.
                    p.Lift = -0.75f; p.Lean = 80f;               // lying forwards, held up on the toes and hands
                    p.ArmL = -95f + crawl * 25f; p.ArmR = -95f - crawl * 25f;
                    p.ElbowL = p.ElbowR = 70f;
                    p.LegL = 20f - crawl * 20f; p.LegR = 20f + crawl * 20f;
                    p.KneeL = p.KneeR = 70f;
                    break;
                case ObstacleKind.Rope:
                    p.ArmL = p.ArmR = -172f;                     // hanging from it
                    p.ElbowL = p.ElbowR = 15f;
                    p.LegL = p.LegR = -45f; p.KneeL = p.KneeR = 60f;
                    p.Lean = Mathf.Lerp(-20f, 20f, t);           // swung out from it and back across
                    // The rope itself, from the bough down to where the hands go.
                    var g = Fx("rope", PrimitiveType.Cube, FxMat(new Color(0.62f, 0.50f, 0.32f)));
                    // The top of the rope is a fixed point in the course's own space, converted to
                    // world; the rope hangs from there to just above the head.
                    var top = _agility.Course.World(new Vector3(18.5f, 6.2f, 2f));
                    Between(g.transform, top, transform.position + Vector3.up * 2.4f, 0.06f);
                    break;
            }
        }

        private void Smelt(ref Pose p)
        {
            // A 1.4-second cycle, expressed as 0..1.
            var t = Mathf.Repeat(Time.time - _workStart, 1.4f) / 1.4f;
            var hang = Mathf.Sin(t * Mathf.PI * 2f);
            p.ArmR = p.ArmL = -62f - hang * 10f;         // both hands at the work, letting it swing
            p.ElbowR = p.ElbowL = 45f - hang * 20f;
            p.ArmRYaw = -12f; p.ArmLYaw = 12f;
            p.Lean = 8f + hang * 4f;

            var at = StrikePoint(0.75f);
            // Flying up off it and down into the crucible.
            Chips("embers", t, 0.45f, 0.4f, at, new Color(1f, 0.55f, 0.15f), 0.06f, 0.7f, 4f);

            // Shows the bar rising to the hand after a beat.
            Gotten(at);
        }

        private void Hammer(ref Pose p)
        {
            // Item 72 in the right hand, built once.
            Tool(72);
            // 0.8-second cycle: raised over 0.55, struck down in the next 0.15, so it lands at
            // 0.7, when the clang and sparks come.
            var t = Mathf.Repeat(Time.time - _workStart, 0.8f) / 0.8f;
            var strike = t < 0.55f ? Mathf.Lerp(-40f, -120f, Smooth(t / 0.55f))
                : Mathf.Lerp(-120f, -40f, Smooth((t - 0.55f) / 0.15f));
            p.ArmR = strike;
            p.ElbowR = t < 0.55f ? Mathf.Lerp(30f, 80f, Smooth(t / 0.55f))
                : Mathf.Lerp(80f, 25f, Smooth((t - 0.55f) / 0.15f));
            p.ArmL = -48f; p.ElbowL = 55f;             // the other at the work, steadying it
            p.ArmLYaw = 20f; p.Lean = 10f;

            // The swing count makes each clang cue unique: 2.5 seconds of work gives swing 3 and
            // the cue "clang3".
            var beat = Mathf.FloorToInt((Time.time - _workStart) / 0.8f);
            var at = StrikePoint(0.95f);
            if (Cue("clang" + beat, t, 0.55f + 0.15f)) AudioFx.Play(Sfx.Hit, at, 0.3f);
            Chips("sparks", t, 0.55f + 0.15f, 0.2f, at, new Color(1f, 0.85f, 0.4f), 0.05f, 1.2f, 5f);

            Gotten(at);
        }

        private void Kindle(ref Pose p)
        {
            // Lowered 0.42 and leaning 18 degrees, one leg forward and one knee down.
            p.Lift = -0.42f; p.Lean = 18f;                // down on one knee, at the fire
            p.LegL = -80f; p.KneeL = 95f; p.LegR = 20f; p.KneeR = 115f;
            p.ElbowL = p.ElbowR = 45f;
            float shake = Mathf.Sin((Time.time - _workStart) * 14f);
            p.ArmR = -48f + shake * 9f; p.ArmRYaw = -18f + shake * 10f;  // flicking it in
            p.ArmL = -40f; p.ArmLYaw = 20f;

            // Built once in world space and set 0.9 in front of the character every frame.
            var pile = Group("kindling", null, g =>
            {
                var def = Items.Get(58);
                if (def != null) ItemModels.Build(def, g, FxMat(Color.white)).localScale = Vector3.one * 1.3f;
            }, true);
            var at = transform.position + transform.forward * 0.9f;
            pile.position = at;
            pile.rotation = transform.rotation * Quaternion.Euler(0f, 90f, 0f);

            // Runs on the same 14 radians per second as the hand's shake, about one cycle every
            // 0.45 seconds, so the sparks come with each flick.
            float spark = Mathf.Repeat((Time.time - _workStart) * 14f / (Mathf.PI * 2f), 1f);
            Chips("sparks", spark, 0.2f, 0.35f, at + Vector3.up * 0.3f,
                new Color(1f, 0.8f, 0.3f), 0.05f, 0.5f, 5f);

            var smoke = FxMat(new Color(0.75f, 0.75f, 0.74f));
            float elapsed = Time.time - _workStart;
            for (int i = 0; i < 3; i++)
            {
                var g = Fx("wisp" + i, PrimitiveType.Sphere, smoke);
                // Smoke appears only after 1.2 seconds at the fire.
                g.SetActive(elapsed > 1.2f);
                // Three wisps a third of a 1.6-second cycle apart, each rising 1.2 and growing and
                // shrinking on a sine.
                float t = Mathf.Repeat(Time.time / 1.6f + i / 3f, 1f);
                g.transform.position = at + new Vector3(Mathf.Sin(t * 5f + i) * 0.1f, 0.2f + t * 1.2f, 0f);
                g.transform.localScale = Vector3.one * 0.18f * Mathf.Sin(t * Mathf.PI);
            }
        }

        /// An item held where a tool normally is.
        private Transform Tool(int itemId)
        {
            // Keyed by item, so each tool is its own group. An unknown item leaves the group
            // empty.
            return Group("tool" + itemId, _holdR, g =>
            {
                var def = Items.Get(itemId);
                if (def == null) return;
                Quaternion lean = Quaternion.Euler(40f, 0f, 0f);
                g.localRotation = lean;
                // The tool is tipped 40 degrees forward and moved 0.2 along the tipped forward
                // from the grip point.
                g.localPosition = new Vector3(0f, -0.62f, 0.02f) + lean * new Vector3(0f, 0f, 0.2f);
                ItemModels.Build(def, g, FxMat(Color.white)).localScale = Vector3.one;
            });
        }

        /// Where the struck work sits, for the chips and sparks to start at.
        private Vector3 StrikePoint(float height)
        {
            // Without a work spot, a point 1.8 ahead stands in as the work.
            var spot = _workSpot != null ? _workSpot.position : transform.position + transform.forward * 1.8f;
            var toward = transform.position - spot; toward.y = 0f;
            float off = _working == Activity.Mining ? 0.9f
                : _working == Activity.Smelting ? 0.85f
                : _working == Activity.Smithing ? 0.35f : 0.45f;
            // Moved back toward the character by a distance per activity. Mining at a spot 3 ahead
            // gives a point 0.9 closer, at height 0.7. If the character stands right on the spot,
            // the direction is zero and the spot itself is used.
            return spot + toward.normalized * off + Vector3.up * height;
        }

        private const float ChopSeconds = 1.2f;
        private const float MineSeconds = 1.1f;
        private const float GetSeconds = 0.9f;

        /// Swung from the side, back and across into the trunk.
        private void Chop(ref Pose p)
        {
            Tool(56);
            // A 1.2-second cycle: drawn back to 75 degrees by 0.45, swung across to -25 by 0.6,
            // then back to rest. The hit lands at 0.58.
            var t = Mathf.Repeat(Time.time - _workStart, ChopSeconds) / ChopSeconds;
            var swing = t < 0.45f ? Mathf.Lerp(0f, 75f, Smooth(t / 0.45f))
                : t < 0.6f ? Mathf.Lerp(75f, -25f, Smooth((t - 0.45f) / 0.15f))
                : Mathf.Lerp(-25f, 0f, Smooth((t - 0.6f) / 0.4f));
            p.ArmR = -78f; p.ArmRYaw = swing;         // to the target's side, then out over it
            p.ArmL = -55f; p.ArmLYaw = 25f + swing * 0.3f;
            p.Spin = swing * 0.3f;                    // lines up with the face it works
            p.Lean = t >= 0.45f && t < 0.7f ? 6f : 0f;
            // The swing count keeps each chop's cue name unique, so the sound plays once per
            // swing.
            var beat = Mathf.FloorToInt((Time.time - _workStart) / ChopSeconds);
            var at = StrikePoint(1.1f);
            if (Cue("chop" + beat, t, 0.45f + 0.13f)) AudioFx.Play(Sfx.Hit, at, 0.35f);
            Chips("chips", t, 0.45f + 0.13f, 0.3f, at,
                ItemLooks.Wood, 0.09f, 1.2f);
            Gotten(at);
        }

        /// Down from overhead and up off it, a beat to each swing of the pick.
        private void Mine(ref Pose p)
        {
            Tool(57);     // kept through the swings between hits
            // 1.1-second cycle: raised overhead by 0.45, brought down by 0.58, where the hit
            // sounds.
            var t = Mathf.Repeat(Time.time - _workStart, MineSeconds) / MineSeconds;
            var swing = t < 0.45f ? Mathf.Lerp(-30f, -165f, Smooth(t / 0.45f))
                : t < 0.58f ? Mathf.Lerp(-165f, -35f, Smooth((t - 0.45f) / 0.13f))
                : Mathf.Lerp(-35f, -30f, Smooth((t - 0.58f) / 0.42f));
            p.ArmR = swing;                    // reaching out over it, not above
            p.ArmL = swing * 0.85f; p.ArmLYaw = 18f;
            p.Lean = t >= 0.5f && t < 0.8f ? 14f : t < 0.45f ? -4f * Smooth(t / 0.45f) : 0f;
            var beat = Mathf.FloorToInt((Time.time - _workStart) / MineSeconds);
            var at = StrikePoint(0.7f);
            if (Cue("pick" + beat, t, 0.45f + 0.12f)) AudioFx.Play(Sfx.Hit, at, 0.35f);
            // Larger than woodcutting's, with a little grit from the face.
            Chips("sparks", t, 0.45f + 0.12f, 0.22f, at, new Color(1f, 0.85f, 0.4f), 0.06f, 1.6f, 4f);
            Chips("grit", t, 0.45f + 0.12f, 0.3f, at, new Color(0.5f, 0.48f, 0.45f), 0.08f, 0.9f, 0f);
            Gotten(at);
        }

        /// Small splinters leaving the strike point and arcing out away from it,
        /// one for every strike. `key` separates the wood's from the stone's,
        /// which come from different places.
        private void Chips(string key, float t, float start, float life, Vector3 at, Color color, float size, float spread, float glow = 0f)
        {
            // Five cubes fanned at -40, -20, 0, 20 and 40 degrees around the direction back toward
            // the character. Each flies out spread times h, with a hop and a drop; with spread 1.2
            // and h 0.5, a chip is 0.6 out and 0.225 up.
            var h = (t - start) / life;
            var mat = FxMat(color, glow);
            Vector3 away = transform.position - at; away.y = 0f; away.Normalize();
            for (int i = 0; i < 5; i++)
            {
                var g = Fx(key + i, PrimitiveType.Cube, mat);
                g.SetActive(h >= 0f && h < 1f);
                if (!g.activeSelf) continue;
                float fan = (i - 2) * 0.5f;
                var across = Quaternion.Euler(0f, fan * 40f, 0f) * away;
                g.transform.position = at + across * (spread * h)
                    + Vector3.up * (Mathf.Sin(h * Mathf.PI) * 0.5f * spread - 0.3f * h * h);
                g.transform.rotation = Quaternion.Euler(h * 400f + i * 60f, h * 300f, 0f);
                g.transform.localScale = Vector3.one * size * (1f - h * 0.5f);
            }
        }

        /// What was cut or dug, or the bar brought out of the smelter, rises to the hand.
        private void Gotten(Vector3 from)
        {
            // The item rises for one GetSeconds after each beat. Outside that window every group
            // whose key starts with "got" is hidden.
            float h = (Time.time - _beatStart) / GetSeconds;
            if (!(h >= 0f && h < 1f)) { HideFx("got"); return; }
            // One group per item id, so a new kind of catch builds its own model.
            var item = Group("got" + _beatItem, null, g =>
            {
                var def = Items.Get(_beatItem);
                if (def != null) ItemModels.Build(def, g, FxMat(Color.white)).localScale = Vector3.one * 1.2f;
            }, true);
            item.gameObject.SetActive(true);
            var to = transform.position + transform.right * 0.6f + transform.forward * 0.4f;
            // It reaches the hand in the first 60%, with an arc up to 0.8 high, and shrinks away
            // over the last quarter.
            var at = Vector3.Lerp(from, to, Smooth(h / 0.6f));
            at.y += Mathf.Sin(Mathf.Clamp01(h / 0.6f) * Mathf.PI) * 0.8f;
            item.position = at;
            item.rotation = Quaternion.Euler(0f, h * 200f, 0f);
            item.localScale = Vector3.one * (1f - Smooth((h - 0.75f) / 0.25f));
        }

        /// Rod held out, then the arm sweeping in the line as the fish breaks the surface.
        private void Fish(ref Pose p)
        {
            var rod = Group("rod", _holdR, g =>   // held out and down, toward the spot
            {
                g.localPosition = new Vector3(0f, -0.6f, 0.02f);
                g.localRotation = Quaternion.Euler(20f, 0f, 0f);
                var wood = FxMat(new Color(0.42f, 0.28f, 0.15f));
                Bit(PrimitiveType.Cylinder, g, new Vector3(0f, 0f, 0.9f), new Vector3(0.05f, 1.1f, 0.05f), wood).localRotation = Quaternion.Euler(90f, 0f, 0f);
                Bit(PrimitiveType.Cylinder, g, new Vector3(0f, 0f, -0.05f), new Vector3(0.09f, 0.12f, 0.09f), FxMat(new Color(0.15f, 0.12f, 0.1f))).localRotation = Quaternion.Euler(90f, 0f, 0f);
                Bit(PrimitiveType.Cylinder, g, new Vector3(0.06f, -0.04f, 0.2f), new Vector3(0.1f, 0.03f, 0.10f), FxMat(ItemLooks.Steel)).localRotation = Quaternion.Euler(0f, 0f, 90f);
            });
            // Without a right hand there is no rod and no fishing pose.
            if (rod == null) return;

            // The rod tip, 2 along the group's local Z.
            var tip = rod.TransformPoint(new Vector3(0f, 0f, 2f));                 // the end of the rod
            var spot = _workSpot != null ? _workSpot.position : transform.position + transform.forward * 3.5f;
            var toward = transform.position - spot; toward.y = 0f;
            // The float sits 0.4 from the spot toward the character, just below it, bobbing
            // gently.
            var bob = spot + toward.normalized * 0.4f + Vector3.up * (-0.1f + Mathf.Sin(Time.time * 2.4f) * 0.035f);

            // k covers the single cast after work starts; h covers the latest catch beat. The cast
            // takes precedence while both run.
            var k = (Time.time - _workStart) / CastSeconds;
            float h = (Time.time - _beatStart) / CatchSeconds;   // the landing beat, once there is one
            float sway = -55f + Mathf.Sin(Time.time * 1.3f) * 3f;   // the rod's own play, through every phase

            Vector3 floatAt = bob;
            bool wiggle = true;
            if (k < 1f)           // cast, once: down, then across in a looping arc
            {
                p.ArmR = k < 0.35f ? Mathf.Lerp(0f, -150f, Smooth(k / 0.35f)) : Mathf.Lerp(-150f, sway, Smooth((k - 0.35f) / 0.25f));
                p.ArmL = Mathf.Lerp(0f, -48f, Smooth(k / 0.6f)); p.ArmLYaw = Mathf.Lerp(0f, 22f, Smooth(k / 0.6f));
                var arc = Mathf.Clamp01((k - 0.45f) / 0.4f);
                // The float stays at the tip until k 0.45, then arcs 1.2 high over to its resting
                // place by k 0.85.
                floatAt = arc <= 0f ? tip : Vector3.Lerp(tip, bob, arc) + Vector3.up * Mathf.Sin(arc * Mathf.PI) * 1.2f;
            }
            else if (h >= 0f && h < 1f)
            {
                // Arm raised to -118 over the first 20% of the catch, held, then back to the rod's
                // sway.
                p.ArmR = h < 0.2f ? Mathf.Lerp(sway, -118f, Smooth(h / 0.2f))
                    : h < 0.8f ? -118f : Mathf.Lerp(-118f, sway, Smooth((h - 0.8f) / 0.2f));
                p.ArmL = -48f; p.ArmLYaw = 22f;
                p.Lean = -6f * Mathf.Sin(Mathf.Clamp01(h / 0.8f) * Mathf.PI);
                // The catch rises from the spot along the line, off to the side and above the hand.
                if (Cue("beat-sound", h, 0.02f)) AudioFx.Play(Sfx.Splash, spot, 0.6f);

                var catchLook = Group("catch" + _beatItem, null, g => { var def = Items.Get(_beatItem); if (def != null) ItemModels.Build(def, g, FxMat(Color.white)).localScale = Vector3.one * 1.1f; }, true);
                float arc = Mathf.Clamp01((h - 0.12f) / 0.7f);
                var rest = transform.position + transform.forward * 0.9f + transform.right * 0.5f + Vector3.up * 0.9f;
                var at = Vector3.Lerp(bob, rest, Smooth(arc)) + Vector3.up * Mathf.Sin(arc * Mathf.PI) * 1.6f;
                catchLook.position = at;
                catchLook.rotation = Quaternion.LookRotation(transform.right) * Quaternion.Euler(0f, 0f, Mathf.Sin(Time.time * 22f) * 30f)
                    * Quaternion.Euler(-80f, 0f, 0f);
                // The catch is hidden at 0.9, before the arm has settled.
                catchLook.gameObject.SetActive(h < 0.9f);   // put away just before the arm rests
                floatAt = at + Vector3.up * 0.25f;
                // The float follows the catch, and the bobber is hidden while it does.
                wiggle = false;
                Splash("catch-splash", h, 0.02f, 0.25f, spot);
            }
            else
            {
                p.ArmR = sway; p.ArmL = -48f; p.ArmLYaw = 22f;
                // The prefix also matches the "catch-splash" droplets, so they are hidden too.
                HideFx("catch");
            }

            var bobber = Fx("bobber", PrimitiveType.Sphere, FxMat(new Color(0.9f, 0.18f, 0.12f)));
            bobber.transform.localScale = Vector3.one * 0.13f;
            bobber.transform.position = floatAt;
            // The line always runs from the rod tip to wherever the float is, even while the
            // bobber is hidden.
            bobber.SetActive(wiggle);
            Between(Fx("line", PrimitiveType.Cube, FxMat(new Color(0.9f, 0.9f, 0.86f))).transform,
                tip, floatAt, 0.015f);
        }

        /// Droplets thrown up and out from a point, six small spheres around a ring.
        private void Splash(string key, float t, float start, float life, Vector3 at)
        {
            var h = (t - start) / life;
            var mat = FxMat(new Color(0.9f, 0.95f, 1f));
            int n = 6;
            for (int i = 0; i < n; i++)
            {
                var g = Fx(key + i, PrimitiveType.Sphere, mat);
                g.SetActive(h >= 0f && h < 1f);
                if (!g.activeSelf) continue;
                float ang = i / (float)n * Mathf.PI * 2f;
                // Six droplets spread from radius 0.2 to 0.8, rising on a sine to about 0.5 and
                // shrinking as they go.
                var ring = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * (0.2f + 0.6f * h);
                g.transform.position = at + ring + Vector3.up * (Mathf.Sin(h * Mathf.PI) * 0.6f - 0.1f);
                g.transform.localScale = Vector3.one * 0.12f * (1f - h * 0.6f);
            }
        }

        private void HideFx(string prefix)
        {
            // Hides every effect whose key starts with the prefix: "got" catches every "got" key
            // whatever item id follows.
            foreach (var kv in _fx) if (kv.Key.StartsWith(prefix) && kv.Value != null && kv.Value.activeSelf) kv.Value.SetActive(false);
        }

        // -------- Cooking ------------------------------------------------------

        private void Cook(ref Pose p)
        {
            var hold = _holdR;
            // Without a right hand there is no cooking pose beyond the walk.
            if (hold == null) return;

            // Built in the world and placed at the right hand each frame.
            var pan = Group("pan", null, g =>
            {
                var steel = FxMat(new Color(0.16f, 0.16f, 0.18f));
                Bit(PrimitiveType.Cylinder, g, new Vector3(0f, 0f, 0.62f), new Vector3(0.52f, 0.03f, 0.52f), steel);
                Bit(PrimitiveType.Cylinder, g, new Vector3(0f, 0.03f, 0.62f), new Vector3(0.56f, 0.03f, 0.56f), steel);
                Bit(PrimitiveType.Cube, g, new Vector3(0f, 0.02f, 0.18f), new Vector3(0.05f, 0.04f, 0.46f), FxMat(new Color(0.42f, 0.28f, 0.15f)));
            }, true);

            // Fraction of one flip since the last beat; the flip shows only while it is between 0
            // and 1.
            var flipping = (Time.time - _beatStart) / FlipSeconds;
            bool onBeat = flipping >= 0f && flipping < 1f;     // one run of each item's timing

            // Held over the bench: both elbows up, forearms level.
            p.ArmR = -36f + Mathf.Sin(Time.time * 6f) * 4f;     // hand over its contents,
            p.ArmRYaw = -8f + Mathf.Sin(Time.time * 3f) * 5f;   // watching across them, for signs it is done
            p.ArmL = -18f; p.ArmLYaw = 30f; p.ElbowL = 70f;     // holding the far edge
            p.ElbowR = 25f;
            p.Lean = 12f; p.Lunge = 0.15f;
            if (onBeat)
            {
                // One flick per beat: the arm dips 12 degrees, then jerks up to 22 degrees the
                // other way and settles.
                p.ArmR += flipping < 0.15f ? 12f * Smooth(flipping / 0.15f) : -22f * Mathf.Sin(Mathf.Clamp01((flipping - 0.15f) / 0.35f) * Mathf.PI); // one quick flick, back off
            }

            // The pan is built in world space and moved to the right hand each frame.
            pan.position = hold.TransformPoint(new Vector3(0f, -0.6f, 0.02f));
            pan.rotation = Quaternion.LookRotation(transform.forward);

            // A food's own look in the pan, then thrown as itself at the apex.
            var at = pan.TransformPoint(new Vector3(0f, 0.06f, 0.62f));
            // Between beats a fixed item shows in the pan; on a beat, the item the beat reported.
            var foodDef = Items.Get(onBeat ? _beatItem : 27);
            var food = Group(onBeat ? "flip" + _beatItem : "raw", null, g =>
            {
                if (foodDef != null) ItemModels.Build(foodDef, g, FxMat(Color.white)).localScale = Vector3.one * 0.75f;
            }, true);
            // Hides the other set, so only one food is ever shown in the pan.
            HideFx(onBeat ? "raw" : "flip");
            food.gameObject.SetActive(true);
            // On a beat the food goes up to 0.9 and falls back between flip fractions 0.2 and
            // 0.75, turning a full 360 as it does.
            float lift = onBeat ? Mathf.Sin(Mathf.Clamp01((flipping - 0.2f) / 0.55f) * Mathf.PI) * 0.9f : 0f;
            food.position = at + Vector3.up * lift;
            food.rotation = pan.rotation * Quaternion.Euler(onBeat ? Mathf.Clamp01((flipping - 0.2f) / 0.55f) * 360f : 0f, 90f, 0f);
            if (onBeat && Cue("beat-sound", flipping, 0.02f)) AudioFx.Play(Sfx.Sizzle, at, 0.5f);

            // Steam rising from the pan, dark smoke when it burns.
            bool burning = onBeat && _beatItem == 37;
            var smoke = FxMat(burning ? new Color(0.15f, 0.14f, 0.14f) : new Color(0.92f, 0.92f, 0.9f));
            for (int i = 0; i < 4; i++)
            {
                var g = Fx("steam" + i, PrimitiveType.Sphere, smoke);
                // Fx keeps the first material it was given, so the steam colour is swapped in here
                // each frame.
                g.GetComponent<Renderer>().sharedMaterial = smoke;
                float t = Mathf.Repeat(Time.time / 1.4f + i * 0.25f, 1f);
                float drift = Mathf.Sin(i * 2.1f + Time.time) * 0.15f;
                g.transform.position = at + new Vector3(drift, 0.15f + t * 1.1f, drift * 0.5f);
                g.transform.localScale = Vector3.one * (burning ? 0.34f : 0.2f) * Mathf.Sin(t * Mathf.PI);
            }
        }

        // -------- Public -------------------------------------------------------

        /// The number above the head.
        [Rpc(SendTo.Everyone)]
        protected void ShowHitRpc(int damage)
        {
            // Zero damage plays the miss sound, more quietly than a hit.
            if (OverlayController.Instance != null) OverlayController.Instance.ShowHit(transform, damage);
            AudioFx.Play(damage > 0 ? Sfx.Hit : Sfx.Miss, transform.position, damage > 0 ? 0.9f : 0.6f);
        }

        /// Lean into the strike. Said everywhere so that everyone watches it.
        protected void PlayAttack() => AttackAnimRpc();

        [Rpc(SendTo.Everyone)]
        private void AttackAnimRpc()
        {
            _lungeStart = Time.time;                 // local-only; every client animates from its own clock
            AudioFx.Play(Sfx.Swing, transform.position, 0.5f);
        }

        protected void Face(Vector3 point)
        {
            var d = point - transform.position; d.y = 0f;
            // The height difference is dropped so the character never tilts, and a point almost
            // underfoot keeps the current heading.
            if (d.sqrMagnitude > 1e-3f) transform.rotation = Quaternion.LookRotation(d);
        }

        protected virtual void OnDeadChanged(bool wasDead, bool dead)
        {
            // The sound plays only on the change to dead while spawned; the call from
            // OnNetworkSpawn passes equal values and stays silent.
            if (dead && !wasDead && IsSpawned) AudioFx.Play(Sfx.Death, transform.position, 0.8f);    // just at the moment it falls
            if (dead) EndSpecial();
            // Death ends any special even without a body to lay down.
            if (body == null) return;
            // Lie down on death, stand up on respawn.
            body.localRotation = dead ? Quaternion.Euler(90f, 0f, 0f) : Quaternion.identity;
            // Lying means turned 90 degrees about X and raised 0.4; LateUpdate stops while dead,
            // so this pose is not overwritten.
            body.localPosition = dead ? new Vector3(0f, 0.4f, 0f) : Vector3.zero;
        }

        // -------- Body parts ----------------------------------------------------

        private Vector3 _lastPos;
        /// <summary>
        /// Phase of the stride in radians, advanced only while moving.
        /// </summary>
        private float _bobPhase;
        /// <summary>
        /// Whether the body was offset last frame, so one more frame is written to put it back at
        /// rest.
        /// </summary>
        private bool _posed;
        private const float LungeSeconds = 0.26f;   // the point is reached well before the swing finishes

        private Transform _armL, _armR, _legL, _legR;
        /// <summary>
        /// Rest rotations are kept for both arms and the right leg; the left leg's rotation is
        /// written directly.
        /// </summary>
        private Quaternion _armLRest, _armRRest, _legRRest;
        private Transform _foreL, _foreR, _shinL, _shinR;
        private Transform _holdL, _holdR;
        private bool _limbsFound;
        private bool _restTaken;
        /// <summary>
        /// Recomputed each time FindLimbs runs, from what the hands hold.
        /// </summary>
        private WeaponStyle _heldStyle;
        private GameObject _flash;
        private bool _flashed;
        private bool _poseLogged;
        /// <summary>
        /// Whether held items are hidden now, so PutAwayHeld acts only on a change.
        /// </summary>
        private bool _heldAway;

        /// <summary>
        /// Starts 10 seconds back, so no attack swing is in progress at first.
        /// </summary>
        private float _lungeStart = -10f;

        /// The style the body is using this instant. Overridden by anything without
        /// a kit to choose from.
        protected virtual WeaponStyle AttackStyle => _heldStyle;

        /// Called by the player controller when the kit changes.
        protected void RefreshLimbs() => _limbsFound = false;

        /// <summary>
        /// Each arm part with its rest local position and scale. inHold marks parts under the hand
        /// transform; stretches marks parts that lengthen as well as move.
        /// </summary>
        private readonly List<(Transform t, Vector3 pos, Vector3 scale, bool inHold, bool stretches)> _stretchParts
            = new List<(Transform, Vector3, Vector3, bool, bool)>();
        private float _stretch = 1f;

        /// <summary>
        /// Held items this code hid, which are shown again when the hands are free.
        /// </summary>
        private readonly List<GameObject> _putAway = new List<GameObject>();

        private void FindLimbs()
        {
            // Limbs and rest poses are looked up only on the first call; after RefreshLimbs only
            // the weapon style is worked out again.
            _limbsFound = true;
            if (!_restTaken)
            {
                _restTaken = true;
                _armL = body.Find("ArmL"); _armR = body.Find("ArmR");
                _legL = body.Find("LegL"); _legR = body.Find("LegR");
                if (_armL != null) _armLRest = _armL.localRotation;
                if (_armR != null) _armRRest = _armR.localRotation;
                if (_legR != null) _legRRest = _legR.localRotation;
                _foreL = _armL != null ? _armL.Find("Fore") : null;
                _foreR = _armR != null ? _armR.Find("Fore") : null;
                _shinL = _legL != null ? _legL.Find("Shin") : null;
                _shinR = _legR != null ? _legR.Find("Shin") : null;
                // The hand transforms props are attached to come from BodyShape.Hand for each arm.
                _holdL = BodyShape.Hand(_armL);
                _holdR = BodyShape.Hand(_armR);

                void Keep(Transform t, bool inHold, bool stretches)
                {
                    if (t != null) _stretchParts.Add((t, t.localPosition, t.localScale, inHold, stretches));
                }

                if (_armR != null)
                {
                    Keep(_armR.Find("Sleeve"), false, true);
                    Keep(_armR.Find("Elbow"), false, false);
                    Keep(_foreR, false, false);
                    if (_holdR != _armR)         // a hook is its own piece; the bare hand stays where it is
                    {
                        // When the hand is its own piece, its parts sit in hold space and are
                        // moved about the shoulder in SetStretch.
                        Keep(_holdR.Find("Forearm"), true, true);
                        Keep(_holdR.Find("Cuff"), true, false);
                        Keep(_holdR.Find("Hand"), true, false);
                    }
                    else
                    {
                        Keep(_armR.Find("Cuff"), false, false);
                        Keep(_armR.Find("Hand"), false, false);
                    }
                }
            }
            _heldStyle = StyleOf(_holdR, _holdL);
        }

        private static WeaponStyle StyleOf(Transform right, Transform left)
        {
            // Starts as Punch and looks through the right hand, then the left. A "Held:" child
            // names the style and returns at once, and so do the ranged and claw names; a Heavy
            // name overrides anything found before, while a Thrust name or any other unrecognised
            // child changes the style only while it is still Punch. A right-hand "Spear" and a
            // left-hand "AxeHead" give Heavy.
            var style = WeaponStyle.Punch;
            foreach (var hand in new[] { right, left })
            {
                if (hand == null) continue;
                foreach (Transform c in hand)
                {
                    var n = c.name;
                    if (n.StartsWith("Held:")) return WeaponStyles.Parse(n.Substring(5));
                    // The body's own parts say nothing about the weapon.
                    if (IsOwnPart(n)) continue;
                    // A plain stand-in whose name tells us what it does — for when the
                    // item is not there, and in tests.
                    if (n == "Rifle" || n == "Revolver" || n == "Slingshot") return WeaponStyle.Shoot;
                    if (n == "Claw") return WeaponStyle.Claws;
                    if (n == "AxeHaft" || n == "AxeHead" || n == "Kiribachi") style = WeaponStyle.Heavy;
                    else if ((n == "Spear" || n == "Pike" || n == "Trident") && style == WeaponStyle.Punch) style = WeaponStyle.Thrust;
                    else if (style == WeaponStyle.Punch) style = WeaponStyle.Slash;
                }
            }
            return style;
        }

        /// Everything BodyShape builds, as opposed to the kit on top of it.
        private static bool IsOwnPart(string n) =>
            n == "Hand" || n == "Sleeve" || n == "Shoulder" || n == "Cuff" || n == "Elbow" ||
            n == "Fore" || n == "Forearm" || n == "Hold" || n == "MuzzleFlash" ||
            n.StartsWith("Worn:") || n.StartsWith("Fx:");

        private void Walk(bool moving, ref Pose p)
        {
            // bob follows the stride while moving. When standing, a slow arm sway is offset by
            // instance id, so characters standing together do not move in step.
            float bob = moving ? Mathf.Sin(_bobPhase) : 0f;
            float idle = moving ? 0f : Mathf.Sin(Time.time * 1.8f + GetInstanceID()) * 2.5f;
            // Legs swing 32 degrees each way and the arms 24 degrees, opposite to the legs.
            p.LegL = bob * 32f;
            p.LegR = -bob * 32f;
            p.ArmL = -bob * 24f + idle;
            p.ArmR = bob * 24f + idle;

            // An elbow only ever bends by an amount matched to how far back the arm
            // has swung, or it ends up coming forward while the arm goes back.
            p.ElbowL = 12f + Mathf.Max(0f, -p.ArmL) * 0.7f;
            p.ElbowR = 12f + Mathf.Max(0f, -p.ArmR) * 0.7f;

            // The knee bends as the leg comes back up, held slightly otherwise.
            float pick = moving ? Mathf.Cos(_bobPhase) : 0f;
            // Each knee bends up to 48 extra degrees on its own half of the stride.
            p.KneeL = 4f + Mathf.Max(0f, -pick) * 48f;
            p.KneeR = 4f + Mathf.Max(0f, pick) * 48f;
        }

        /// A separate clock to the run cycle, so that attacking mid-stride does not
        /// stop or lurch anything — and does so the same way for everyone.
        private static void Attack(WeaponStyle style, float t, ref Pose p)
        {
            // Outside 0..1 the walk pose is left as it is.
            if (t < 0f || t >= 1f) return;
            switch (style)
            {
                case WeaponStyle.Slash:
                    // Phase eases the arm to -140 by 0.35 of the swing, then on to 12 by the end.
                    p.ArmR     = Phase(t, 0.35f, 0f, -140f, 12f);
                    p.ElbowR   = Phase(t, 0.35f, 12f, 65f, 8f);
                    break;
                case WeaponStyle.Heavy:
                    p.ArmR     = Phase(t, 0.55f, 0f, -170f, 25f);
                    p.ArmL     = Phase(t, 0.55f, 0f, -150f, 15f);
                    p.ElbowR   = Phase(t, 0.55f, 12f, 70f, 12f);
                    p.ElbowL   = Phase(t, 0.55f, 12f, 75f, 15f);
                    break;
                case WeaponStyle.Punch:
                case WeaponStyle.Thrust:
                    // Punch and thrust pull back to 25, drive forward to -92 by 0.55, then return
                    // to rest.
                    p.ArmR     = t < 0.3f ? Mathf.Lerp(0f, 25f, Smooth(t / 0.3f))
                        : t < 0.55f ? Mathf.Lerp(25f, -92f, Smooth((t - 0.3f) / 0.25f))
                        : Mathf.Lerp(-92f, 0f, Smooth((t - 0.55f) / 0.45f));
                    // A punch winds the elbow up to 110 and a thrust to 70; both straighten fully
                    // at 0.55.
                    p.ElbowR   = t < 0.3f ? Mathf.Lerp(12f, style == WeaponStyle.Punch ? 110f : 70f, Smooth(t / 0.3f))
                        : t < 0.55f ? Mathf.Lerp(style == WeaponStyle.Punch ? 110f : 70f, 0f, Smooth((t - 0.3f) / 0.25f))
                        : Mathf.Lerp(0f, 12f, Smooth((t - 0.55f) / 0.45f));
                    if (style == WeaponStyle.Punch)   // a punch brings the off hand back from its guard
                    {
                        p.ArmL = Mathf.Lerp(-35f, 0f, Smooth(t));
                        p.ElbowL = Mathf.Lerp(110f, 12f, Smooth(t));
                    }
                    break;
                case WeaponStyle.Claws:
                    // Both hands in turn, each twisting over as well as back.
                    p.ArmR = Phase(t, 0.30f, 0f, -85f, -70f);
                    p.ArmRYaw = t < 0.3f ? Mathf.Lerp(0f, 50f, Smooth(t / 0.3f))
                        : Mathf.Lerp(50f, -40f, Smooth((t - 0.3f) / 0.4f));
                    // The left claw starts at 0.35 and runs over the remaining 0.65, so the two
                    // hands strike in turn.
                    var t2 = Mathf.Clamp01((t - 0.35f) / 0.65f);
                    p.ArmL = Phase(t2, 0.30f, 0f, -85f, -40f);
                    p.ArmLYaw = t2 < 0.3f ? Mathf.Lerp(0f, -50f, Smooth(t2 / 0.3f))
                        : Mathf.Lerp(-50f, 40f, Smooth((t2 - 0.3f) / 0.4f));
                    p.ElbowR = 35f; p.ElbowL = 35f;
                    break;
                case WeaponStyle.Shoot:
                    // Raised, braced, and the arm comes back a little on firing.
                    p.ArmR     = t < 0.35f ? Mathf.Lerp(0f, -88f, Smooth(t / 0.35f))
                        : t < 0.55f ? -88f
                        : t < 0.68f ? Mathf.Lerp(-88f, -118f, Smooth((t - 0.55f) / 0.13f))   // recoil
                        : Mathf.Lerp(-118f, 0f, Smooth((t - 0.68f) / 0.32f));
                    // The off hand blends from its walking angle to -60, so the change from the
                    // walk is not a jump.
                    p.ArmL     = t < 0.8f ? Mathf.Lerp(p.ArmL, -60f, Smooth(Mathf.Min(1f, t / 0.3f)))
                        : Mathf.Lerp(-60f, 0f, Smooth((t - 0.8f) / 0.2f));
                    p.ArmLYaw  = -28f * Mathf.Sin(Mathf.Min(1f, t / 0.8f) * Mathf.PI);   // cradling it, not banging it
                    // The muzzle flash shows from 0.55 to 0.62, with the recoil.
                    p.Fire     = t >= 0.55f && t < 0.62f;
                    p.ElbowR   = 4f;        // locked out along it
                    p.ElbowL   = Mathf.Lerp(12f, 55f, Smooth(Mathf.Min(1f, t / 0.3f)));
                    break;
                case WeaponStyle.Kick:
                    // The right leg draws back to 20, kicks out to -105 by 0.6, then returns, with
                    // the knee folding on the draw and straightening on the kick.
                    p.LegR = t < 0.35f ? Mathf.Lerp(0f, 20f, Smooth(t / 0.35f))
                        : t < 0.6f ? Mathf.Lerp(20f, -105f, Smooth((t - 0.35f) / 0.25f))
                        : Mathf.Lerp(-105f, 0f, Smooth((t - 0.6f) / 0.4f));
                    p.KneeR = t < 0.35f ? Mathf.Lerp(5f, 95f, Smooth(t / 0.35f))
                        : t < 0.6f ? Mathf.Lerp(95f, 0f, Smooth((t - 0.35f) / 0.25f))
                        : Mathf.Lerp(0f, 5f, Smooth((t - 0.6f) / 0.4f));
                    p.LegL = 0f; p.KneeL = 12f;
                    p.ArmR = -35f; p.ArmL = -35f;   // balance with the arms
                    p.ElbowR = p.ElbowL = 40f;
                    break;
            }
        }

        private void ApplyPose(in Pose p)
        {
            // The left leg is set outright; the right leg and both arms turn from their rest
            // rotations.
            if (_legL != null) _legL.localRotation = Quaternion.Euler(p.LegL, 0f, 0f);
            if (_legR != null) _legR.localRotation = _legRRest * Quaternion.Euler(p.LegR, 0f, 0f);
            if (_armL != null) _armL.localRotation = _armLRest * Quaternion.Euler(p.ArmL, p.ArmLYaw, 0f);
            // Without a right arm, elbows, knees, stretch, held items and flash are all left
            // alone.
            if (_armR == null) return;
            _armR.localRotation = _armRRest * Quaternion.Euler(p.ArmR, p.ArmRYaw, 0f);
            if (_foreL != null) _foreL.localRotation = Quaternion.Euler(-p.ElbowL, 0f, 0f);
            if (_foreR != null) _foreR.localRotation = Quaternion.Euler(p.Stretch > 1.01f ? 0f : -p.ElbowR, 0f, 0f); // one line, not bent at the wrist
            if (_shinL != null) _shinL.localRotation = Quaternion.Euler(p.KneeL, 0f, 0f);
            if (_shinR != null) _shinR.localRotation = Quaternion.Euler(p.KneeR, 0f, 0f);
            SetStretch(p.Stretch);
            PutAwayHeld(p.HideHeld || p.Stretch > 1.01f);   // one line of sight at a time
            Flash(p.Fire);
        }

        /// <summary>
        /// Clamped smoothstep: anything below 0 gives 0 and above 1 gives 1, so phase fractions can
        /// run out of range freely. Smooth(0.25) is 0.15625 and Smooth(0.5) is 0.5.
        /// </summary>
        private static float Smooth(float x) => Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(x));

        /// <summary>
        /// Two legs: rest to up by split, then up to end by 1. Phase(0.175, 0.35, 0, -140, 12) is
        /// halfway up the first leg, -70.
        /// </summary>
        private static float Phase(float t, float split, float rest, float up, float end)
            => t < split
                ? Mathf.Lerp(rest, up, Smooth(t / split))
                : Mathf.Lerp(up, end, Smooth((t - split) / (1f - split)));

        private void SetStretch(float k)
        {
            // Skipped with nothing recorded or no change, so parts are rewritten only when the
            // length changes.
            if (_stretchParts.Count == 0 || Mathf.Approximately(k, _stretch)) return;
            _stretch = k;
            const float ShoulderToHold = 0.29f;
            foreach (var (t, pos, scale, inHold, stretches) in _stretchParts)
            {
                if (t == null) continue;
                // Parts in hold space are measured from the shoulder, 0.29 above the hold. At k =
                // 2, a hold part at y -0.3 goes to (-0.01 x 2) - 0.29 = -0.31, while an arm part
                // at -0.3 goes to -0.6.
                float y = inHold ? (pos.y + ShoulderToHold) * k - ShoulderToHold : pos.y * k;
                t.localPosition = new Vector3(pos.x, y, pos.z);
                if (stretches) t.localScale = new Vector3(scale.x, scale.y * k, scale.z);
            }
        }

        /// Whatever is held is hidden while the arm is stretched out or the hands
        /// are busy with props, and shown again afterwards.
        private void PutAwayHeld(bool away)
        {
            // Hides each active non-body child of either hand and remembers it. Items that were
            // already hidden are not recorded, so they stay hidden when the rest come back.
            if (away == _heldAway) return;
            _heldAway = away;
            if (away)
            {
                foreach (var h in new[] { _holdR, _holdL })
                {
                    if (h == null) continue;
                    foreach (Transform c in h)
                        if (!IsOwnPart(c.name) && c.gameObject.activeSelf)
                        { c.gameObject.SetActive(false); _putAway.Add(c.gameObject); }
                }
                return;
            }
            foreach (var g in _putAway) if (g != null) g.SetActive(true);
            _putAway.Clear();
        }

        /// A quick spark down the barrel as the round leaves.
        private void Flash(bool on)
        {
            // Made on the first shot, as a child of the right hand at the barrel's end. Its name
            // is one IsOwnPart skips, so it is neither hidden with held items nor read as a
            // weapon.
            if (on && _flash == null && _holdR != null)
            {
                _flash = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                Destroy(_flash.GetComponent<Collider>());
                _flash.name = "MuzzleFlash";
                _flash.transform.SetParent(_holdR, false);
                _flash.transform.localPosition = new Vector3(0f, -1.3f, 0.05f);  // the open end, not its middle
                _flash.transform.localScale = Vector3.one * 0.28f;
                _flash.GetComponent<Renderer>().sharedMaterial =
                    FxMat(new Color(1f, 0.8f, 0.3f), 3f);   // hot, not a block of gold
            }
            if (_flash != null && _flash.activeSelf != on) _flash.SetActive(on);
            // The shot sound plays only on the frame the flash turns on.
            if (on && !_flashed) AudioFx.Play(Sfx.Boom, transform.position, 0.25f);
            _flashed = on;
        }

        protected virtual void LateUpdate()
        {
            // Nothing is animated while dead, so the lying pose set by OnDeadChanged stays.
            if (body == null || Dead.Value) return;

            var pos = transform.position;
            // Speed comes from how far the transform moved since the last frame, whatever moved
            // it. A zero delta time counts as standing still.
            float speed = Time.deltaTime > 0f ? (pos - _lastPos).magnitude / Time.deltaTime : 0f;
            _lastPos = pos;

            float bob = 0f, sway = 0f;
            bool moving = speed > 0.4f;
            if (moving)
            {
                // Faster legs at speed; the 4.6 baseline is the player's run.
                _bobPhase += Time.deltaTime * 11f * Mathf.Clamp(speed / 4.6f, 0.8f, 1.9f);
                // The absolute sine gives two 0.08-high bobs per stride cycle, one per step.
                bob = Mathf.Abs(Mathf.Sin(_bobPhase)) * 0.08f;
                sway = Mathf.Sin(_bobPhase) * 3f;
            }

            if (!_limbsFound) FindLimbs();

            // Stretch must start at 1; every other field starts at 0.
            var p = new Pose { Stretch = 1f };
            Walk(moving, ref p);

            var style = AttackStyle;

            // A running special wins; otherwise work; otherwise the attack swing.
            float spec = SpecialProgress();
            if (spec >= 0f) SpecialPose(spec, ref p);
            else if (Working(moving)) WorkPose(ref p);
            else
            {
                float total = WeaponStyles.Seconds(style);
                float progress = (Time.time - _lungeStart) / total;
                // Pinning moves _lungeStart with the clock, so the lunge below freezes at the same
                // point.
                if (FreezeAttackAt >= 0f) { progress = FreezeAttackAt; _lungeStart = Time.time - progress * total; }
                Attack(style, progress, ref p);

                // Stepping in to land the blow, at the point in the swing it strikes.
                float lunge = (Time.time - _lungeStart - total * WeaponStyles.StrikeAt(style)) / LungeSeconds;
                if (lunge >= 0f && lunge < 1f)
                {
                    // A sine hump scaled by the style's lunge amount; each unit gives 0.3 forward
                    // and 10 degrees of lean at the peak.
                    var k = Mathf.Sin(lunge * Mathf.PI) * WeaponStyles.Lunge(style);
                    p.Lunge = k * 0.3f;
                    p.Lean = k * 10f;
                }
            }

            if (_armR != null) ApplyPose(p); else Flash(false);

            // For recordings, logs the arm and weapon direction once, 9 seconds after level load.
            if ((FreezeAttackAt >= 0f || FreezeSpecial != SpecialMove.None) &&
                IsOwner && !_poseLogged && _armR != null && Time.timeSinceLevelLoad > 9f)
            {
                _poseLogged = true;
                Transform weapon = null;
                foreach (Transform c in _holdR) if (c.name.StartsWith("Held:")) weapon = c;
                string label = spec >= 0f ? _special.ToString() : style.ToString();
                Debug.Log($"[Pose] {label} arm={transform.InverseTransformDirection(-_armR.up):F2}" +
                          $" stretch={_stretch:0.0} lunge={p.Lunge:0.0}" +
                          (weapon != null ? $" weapon={transform.InverseTransformDirection(weapon.forward):F2}" : ""));
            }

            // Whether the body needs any offset this frame.
            bool off = bob != 0f || sway != 0f || p.Lunge != 0f || p.Lift != 0f || p.Lean != 0f || p.Spin != 0f;
            // The body is also written on the first frame after the offsets stop, to set it back
            // to rest; after that it is left alone.
            if (off || _posed)
            {
                body.localPosition = new Vector3(0f, bob + p.Lift, p.Lunge);
                body.localRotation = Quaternion.Euler(p.Lean, p.Spin, sway);
            }
            _posed = off;
        }

        /// <summary>
        /// Angles in degrees. Negative arm pitch raises the arm forward, -90 being level. Stretch
        /// multiplies arm length, Lunge and Lift move the body forward and up, Lean and Spin tip
        /// and turn it, and Fire shows the muzzle flash.
        /// </summary>
        private struct Pose
        {
            public float LegL;
            public float LegR;
            public float ArmL;
            public float ArmR;
            public float ArmLYaw;
            public float ArmRYaw;
            public float ElbowL;
            public float ElbowR;
            public float KneeL;
            public float KneeR;
            public float Stretch;
            public bool HideHeld;
            public bool Fire;
            public float Lunge;
            public float Lift;
            public float Lean;
            public float Spin;
        }
    }
}
