/*
 * Boots a Netcode for GameObjects session from command-line flags: Start wires the NetworkManager
 * callbacks and builds the world, then starts a dedicated server, a host or a client (optionally
 * after an update check), or shows the menu. On the server, ApproveConnection parses a JSON login
 * payload and runs the cheap checks on the main thread. It then verifies or hashes the password on
 * a worker task and sends the verdict back through a queue that Update drains, where
 * FinishApproval answers the waiting connection. Approved characters sit in _pending until the
 * player object claims them and in _online until disconnect. SaveCharacter, SaveAll and the
 * autosave loop write them through the CharacterStore, while DevHooks schedules flag-driven
 * actions so a headless run can drive a client.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;

namespace GrandLine
{
    /// <summary>
    /// Lives in the Bootstrap scene. Reads the command line, then either
    /// starts a dedicated server or joins one.
    ///
    /// Process roles:
    ///   -server             dedicated server
    ///   -host               listen server: server + first client, one process
    ///   -client <address>   client, connecting by IP or a DuckDNS name
    /// </summary>
    public class GameBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Fallback handed to GameArgs.GetPort when no port is given on the command line. A
        /// dedicated server serves its update files on the same port as the game.
        /// </summary>
        public const ushort DefaultPort = 7777;
        /// <summary>
        /// Interval for the Autosave loop. The loop waits before its first save, so a server first
        /// saves 30 seconds after PrepareServer starts the loop.
        /// </summary>
        private const float AutosaveSeconds = 30f;

        /// <summary>
        /// Inspector references. The world is built on every role, the spawner is only used once a
        /// server starts, and the hud shows menus and status on clients.
        /// </summary>
        [SerializeField] private WorldBuilder world;
        [SerializeField] private MobSpawner spawner;
        [SerializeField] private HudController hud;
        /// <summary>
        /// Per-client party and trade state. OnClientDisconnected calls Forget on both, so a
        /// departed client id leaves no entries behind.
        /// </summary>
        public PartyManager Parties { get; } = new PartyManager();
        public TradeManager Trades { get; } = new TradeManager();

        /// <summary>Popups (the right-click menu) live on the canvas, so this is how
        /// an actor with no other way to reach it can open one.</summary>
        public static GameBootstrap Instance { get; private set; }
        /// <summary>
        /// Set in Awake so that any Start, which runs after every Awake in the scene, can already
        /// reach it. A second instance would replace the first.
        /// </summary>
        void Awake() => Instance = this;

        /// <summary>
        /// Cached in Start. Every entry point below assumes Start has already run.
        /// </summary>
        private NetworkManager _net;
        private UnityTransport _transport;
        private CharacterStore _store;
        /// <summary>
        /// Draws fresh spawn points in FinishApproval. That method runs from the Update queue, so
        /// this Random is only touched on the main thread.
        /// </summary>
        private readonly System.Random _spawnRng = new System.Random();
        /// <summary>
        /// Characters that have been approved but not yet claimed by their player object.
        /// ClaimCharacter removes an entry once it is read, and a disconnect removes any leftover.
        /// </summary>
        private readonly Dictionary<ulong, CharacterData> _pending = new Dictionary<ulong, CharacterData>();
        /// <summary>
        /// Every approved character by client id until it disconnects. It holds the same object as
        /// _pending, so state copied in by SaveCharacter lands on the live record that IsOnline and
        /// ResetPassword also see.
        /// </summary>
        private readonly Dictionary<ulong, CharacterData> _online = new Dictionary<ulong, CharacterData>();
        /// <summary>
        /// Lower-cased names whose password work is still running. A second login on the same name
        /// is refused until FinishApproval or the failure path removes the name.
        /// </summary>
        private readonly HashSet<string> _checking = new HashSet<string>(); // names mid-lookup
        private UpdateServer _updates;
        private bool _updating;   // the pre-login update check is running
        /// <summary>
        /// Guards Connect and Login against a second start while ConnectRoutine is waiting on DNS.
        /// </summary>
        private bool _resolving;  // waiting on a DNS lookup before connecting
        /// <summary>
        /// Set just before a deliberate shutdown so that the local disconnect callback skips its
        /// error menu once. Connect and StartHost clear it.
        /// </summary>
        private bool _loggingOut;

        // Wrong-password throttle: five misses locks the name for a minute.
        private readonly Dictionary<string, (int misses, float lockedUntil)> _failures
            = new Dictionary<string, (int, float)>();
        /// <summary>
        /// Worked example: the first four misses store (1, 0) up to (4, 0). The fifth stores (0,
        /// now + 60), so once the lock expires the count starts again from zero.
        /// </summary>
        private const int MaxFailures = 5;
        private const float LockoutSeconds = 60f;

        // Work threads can't touch netcode; they queue here and Update drains it.
        private readonly ConcurrentQueue<System.Action> _mainThread = new ConcurrentQueue<System.Action>();

        /// <summary>
        /// Order matters here. The callbacks and the approval hook must be wired, and the world
        /// built, before any of the starts below, because approval and spawning rely on both.
        /// </summary>
        void Start()
        {
            // Assumes the scene has a NetworkManager singleton with a UnityTransport on the same
            // object. Both references are reused by every entry point.
            _net = NetworkManager.Singleton;
            _transport = _net.GetComponent<UnityTransport>();
            // WebGL clients can't do UDP, so they dial in over WebSockets; any
            // native build or server keeps the faster ENet transport.
            _transport.UseWebSockets = GameArgs.Has("-ws");
            _net.OnServerStarted += OnServerStarted;
            _net.OnClientConnectedCallback += OnClientConnected;
            _net.OnClientDisconnectCallback += OnClientDisconnected;
            // Netcode only calls this hook when connection approval is enabled in the
            // NetworkConfig. It is a plain assignment, so OnDestroy leaves it in place.
            _net.ConnectionApprovalCallback = ApproveConnection;

            // Islands are plain code, so server and client build identical
            // worlds with no scene wiring or network traffic.
            world.Build();

            // The port from the command line, or 7777 when none is given.
            ushort port = GameArgs.GetPort(DefaultPort);
            // -name wins, then the remembered ClientIdentity.Name, then "Pirate". For example,
            // with no -name flag and no stored name, the name is Pirate, and with no -password
            // flag the password is Pirate too.
            string name = GameArgs.Get("-name") ?? (string.IsNullOrEmpty(ClientIdentity.Name) ? "Pirate" : ClientIdentity.Name);
            // Tests pass no password; they each use their own name, so it
            // looks brand new and claims it. A name is simply its password.
            string password = GameArgs.Get("-password") ?? GameArgs.Get("-secret") ?? name;
            // Without -login-only the payload asks for creation, so an unknown name becomes a new
            // account instead of being refused.
            bool create = !GameArgs.Has("-login-only"); // headless test accounts may not exist yet

            // The role flags are checked in this order, so -server wins over -host and -client
            // when several are given. The -updated and -update-failed branches only open the menu
            // with a message.
            if (GameArgs.Has("-server"))
            {
                StartServer(port);
            }
            else if (GameArgs.Has("-host"))
            {
                StartHost(port, name, password, create);
            }
            else if (GameArgs.Has("-client"))
            {
                // A bare -client flag with no value dials loopback.
                string address = GameArgs.Get("-client", "127.0.0.1");
                bool checkUpdates = GameArgs.Has("-check-updates");
                // With -check-updates the client first runs the update check through Login.
                // Otherwise it dials straight away.
                if (checkUpdates) Login(address, port, name, password, create);
                else Connect(address, port, name, password, create);
            }
            else if (GameArgs.Has("-updated"))
            {
                hud.ShowMenu(this, $"Updated to version {GameArgs.Get("-updated", BuildInfo.Version)}. Log in to set sail.");
            }
            else if (GameArgs.Has("-update-failed"))
            {
                hud.ShowMenu(this, $"The update couldn't be installed (details in {GameArgs.Get("-update-failed", "the update log")}).");
            }
            else
            {
                hud.ShowMenu(this, "");
            }

            // Always started, but it only queues steps for the flags that are present.
            StartCoroutine(DevHooks());
        }

        /// <summary>
        /// Stops the update file server and unhooks the three events that Start added.
        /// </summary>
        void OnDestroy()
        {
            _updates?.Stop();
            // Start may never have cached the manager, so there is nothing to unhook.
            if (_net == null) return;
            _net.OnServerStarted -= OnServerStarted;
            _net.OnClientConnectedCallback -= OnClientConnected;
            _net.OnClientDisconnectCallback -= OnClientDisconnected;
        }

        void OnApplicationQuit()
        {
            // Quit shuts the NetworkManager down, which drops the clients, so save
            // here while the connected clients are still around to read.
            if (_net != null && _net.IsServer) SaveAll();
        }

        // ---- entry points -------------------------------------------------

        public void StartServer(ushort port)
        {
            // A server thinks in seconds and never draws, so 60Hz would only
            // make it spin and broadcast faster than any client needs to hear.
            Application.targetFrameRate = 30;
            // Must come before StartServer so that the nav mesh, the store and autosave exist
            // before the first approval arrives.
            PrepareServer();
            _transport.SetConnectionData("127.0.0.1", port, "0.0.0.0");
            _net.StartServer();
            // Same port for files and the game: a dedicated server is one thing to open in the firewall.
            _updates = UpdateServer.StartFor(port);
            hud.ShowStatus($"Dedicated server listening on port {port}.");
            Debug.Log($"[GrandLine] Dedicated server {BuildInfo.Version} listening on {port}");
        }

        /// <summary>
        /// Listen server: one process runs the server setup and also fills in its own login
        /// payload.
        /// </summary>
        public void StartHost(ushort port, string name, string password, bool create)
        {
            // Clears a flag left over from an earlier logout, so a later external disconnect still
            // shows its reason.
            _loggingOut = false;
            PrepareServer();
            // Fills ClientIdentity and the connection payload before the host starts, since
            // approval reads that payload.
            SetLogin(name, password, create);
            _transport.SetConnectionData("127.0.0.1", port, "0.0.0.0");
            _net.StartHost();
            Debug.Log($"[GrandLine] Host on {port}");
        }

        /// <summary>Checks the server's files and updates if it has newer,
        /// then connects.</summary>
        public void Login(string address, ushort port, string name, string password, bool create, string label = null)
        {
            // Ignored while an update check or a DNS lookup is running, or while a session is
            // already listening, so repeated clicks start at most one login.
            if (_updating || _resolving || _net.IsListening) return;
            StartCoroutine(LoginRoutine(address, port, name, password, create, label));
        }

        /// <summary>Connects without rechecking the files (login does).</summary>
        public void Connect(string address, ushort port, string name, string password, bool create, string label = null)
        {
            // Refuses a second connect while a lookup is running or a session is already up.
            if (_resolving || _net.IsListening) return;
            _loggingOut = false;
            // The payload must be in place before ConnectRoutine calls StartClient.
            SetLogin(name, password, create);
            hud.ShowStatus("Connecting to " + (label ?? address) + "…");

            // UnityTransport only resolves names for you at dial time, and only with DNS
            // checking compiled in. Ours is off, so "not fully resolved" is what a DuckDNS
            // name (or "localhost") gets. Resolve it on a thread first.
            _resolving = true;
            StartCoroutine(ConnectRoutine(address, port, name, label));
        }

        private IEnumerator ConnectRoutine(string address, ushort port, string name, string label)
        {
            // A literal IP address skips the lookup and is dialled as given.
            string ip = address;

            if (!System.Net.IPAddress.TryParse(address, out _))
            {
                // The task does the lookup off the main thread. It is polled once per frame so the
                // game keeps rendering meanwhile.
                var lookup = System.Net.Dns.GetHostAddressesAsync(address);
                while (!lookup.IsCompleted) yield return null;

                System.Net.IPAddress chosen = null;
                // Prefers the first IPv4 address and otherwise takes the first address of any
                // family. For example, results [IPv6 A, IPv4 B] pick B, and a result of only [IPv6
                // A] picks A.
                if (!lookup.IsFaulted)
                    foreach (var candidate in lookup.Result)
                    {
                        if (candidate.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) { chosen = candidate; break; }
                        if (chosen == null) chosen = candidate;
                    }
                // A failed lookup and an empty result both leave chosen null. _resolving is
                // cleared so the player can retry from the menu.
                if (chosen == null)
                {
                    _resolving = false;
                    // On an empty but successful lookup the Exception is null, so nothing is
                    // printed after the colon.
                    Debug.Log($"[GrandLine] Couldn't look up {address}: {lookup.Exception?.GetBaseException().Message}");
                    hud.ShowMenu(this, $"Couldn't reach {label ?? address}. Check your internet connection and try again.");
                    yield break;
                }
                ip = chosen.ToString();
            }

            _resolving = false;
            // The two-argument overload sets only the address and port a client dials.
            _transport.SetConnectionData(ip, port);
            _net.StartClient();
            Debug.Log($"[GrandLine] Connecting to {address} ({ip}):{port} as {name}");
        }

        /// <summary>
        /// On a server or host it saves first, because shutting down removes the connected clients
        /// that SaveAll walks. _loggingOut is set before Shutdown so the local disconnect callback
        /// treats the shutdown as deliberate.
        /// </summary>
        public void Logout()
        {
            if (_net == null) return;
            if (_net.IsServer) SaveAll();
            _loggingOut = true;
            _net.Shutdown(false);
            hud.ShowMenu(this, "Logged out. The Grand Line will keep.");
            Debug.Log("[GrandLine] Logged out");
        }

        public void Quit()
        {
            // Saves while the clients are still connected, for the same reason as in Logout.
            if (_net != null && _net.IsServer) SaveAll();
            Debug.Log("[GrandLine] Quit");
            Application.Quit();
        }

        /// <summary>
        /// Server-only setup shared by StartServer and StartHost. The nav mesh is needed by
        /// FinishApproval to check saved positions, and the store holds every account.
        /// </summary>
        private void PrepareServer()
        {
            world.BuildNavMesh();
            _store = new CharacterStore();
            StartCoroutine(Autosave());
        }

        /// <summary>
        /// Only a digest of the password leaves the client, made by Passwords.ClientDigest. The
        /// server hashes that digest again with its own salt. ApproveConnection rejects the payload
        /// unless Version matches its own build exactly.
        /// </summary>
        private void SetLogin(string name, string password, bool create)
        {
            ClientIdentity.Name = name;
            var payload = new LoginPayload
            {
                Name = name,
                Password = Passwords.ClientDigest(name, password),
                Create = create,
                Version = BuildInfo.Version,
                Secret = ClientIdentity.Secret,
            };
            // These bytes travel with the connection request and reach ApproveConnection as
            // request.Payload.
            _net.NetworkConfig.ConnectionData = Encoding.UTF8.GetBytes(JsonUtility.ToJson(payload));
        }

        /// <summary>
        /// Runs queued work from the approval tasks on the main thread. It drains until the queue
        /// is empty, so anything queued while the loop runs also runs in this frame.
        /// </summary>
        void Update()
        {
            while (_mainThread.TryDequeue(out var work)) work();
        }

        // ---- connection approval (server) ----------------------------------

        private void ApproveConnection(NetworkManager.ConnectionApprovalRequest request,
                                       NetworkManager.ConnectionApprovalResponse response)
        {
            // Runs on the main thread. Every cheap rejection happens here, synchronously, before
            // any work goes to a task.
            string json = Encoding.UTF8.GetString(request.Payload);
            LoginPayload login = null;
            // Malformed JSON and a null result both fall into the out-of-date message below.
            try { login = JsonUtility.FromJson<LoginPayload>(json); }
            catch (System.Exception) { /* reported as an outdated client */ }

            // Versions must match as exact strings. A payload with no version is described as an
            // old version.
            if (login == null || login.Version != BuildInfo.Version)
            {
                Reject(response, $"Your game is out of date (you have {(string.IsNullOrEmpty(login?.Version) ? "an old version" : login.Version)}, this server runs {BuildInfo.Version}). Restart it to update.");
                return;
            }

            // Surrounding spaces are trimmed before validation, so " Pirate " and "Pirate" name
            // the same account.
            string name = login.Name?.Trim();
            if (!CharacterStore.IsValidName(name))
            {
                Reject(response, "Pick a name of 3–16 letters, digits or spaces, starting with a letter.");
                return;
            }
            if (string.IsNullOrEmpty(login.Password))
            {
                Reject(response, "Enter your password.");
                return;
            }

            // This lower-cased key makes throttling, in-flight checks and failure counts ignore
            // case.
            string key = name.ToLowerInvariant();
            // A name still inside its lockout is refused before any hashing. realtimeSinceStartup
            // keeps counting even when timeScale is changed.
            if (_failures.TryGetValue(key, out var fail) && Time.realtimeSinceStartup < fail.lockedUntil)
            {
                Reject(response, $"Too many wrong passwords for \"{name}\". Try again in a minute.");
                return;
            }
            // Refuses a name that is mid-check or already online, so two connections can never
            // both pass on the same name.
            if (_checking.Contains(key) || IsOnline(name))
            {
                Reject(response, $"\"{name}\" is already sailing.");
                return;
            }

            // The saved character is loaded here on the main thread. Only the hash work moves to
            // the task.
            var data = _store.Load(name);
            if (data == null && !login.Create)
            {
                Reject(response, $"No pirate called \"{name}\" sails here. Check the name, or make a New account.");
                return;
            }

            // From here on the name is reserved until FinishApproval or the failure path frees it.
            // Setting Pending makes Netcode wait for a later answer instead of reading this
            // response now.
            _checking.Add(key);
            response.Pending = true;

            // Hashing is deliberately slow, so it runs off the main thread and the
            // connection is answered later, once we know what the password was.
            ulong clientId = request.ClientNetworkId;
            // Everything the task needs is copied into locals. data itself is only compared with
            // null on the worker and then handed back to the main thread.
            string digest = login.Password;               // already hashed on the client
            // A hash of this client's secret, compared with the SecretHash of accounts that have
            // no password.
            string secretHash = CharacterStore.Hash(login.Secret);
            string salt = data?.PasswordSalt;
            string hash = data?.PasswordHash;
            string legacyHash = data?.SecretHash;
            // Zero when there is no saved character; it is only read when a stored hash exists.
            int iterations = data?.PasswordIterations ?? 0;
            bool create = login.Create;

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    Verdict verdict;
                    string newSalt = null, newHash = null;
                    int newIterations = 0;
                    // No saved character gives Created. When a password hash is stored, a match
                    // logs in and a mismatch is Taken if the client asked to create, WrongPassword
                    // otherwise. With no password hash, an empty legacy hash or one equal to this
                    // client's secret gives Claimed. Any other legacy hash gives Taken or
                    // UnclaimedLegacy.
                    if (data == null)
                        verdict = Verdict.Created;
                    else if (!string.IsNullOrEmpty(hash))
                        verdict = Passwords.Verify(digest, salt, hash, iterations) ? Verdict.LogIn : (create ? Verdict.Taken : Verdict.WrongPassword);
                    else if (string.IsNullOrEmpty(legacyHash) || string.Equals(legacyHash, secretHash, System.StringComparison.Ordinal))
                        verdict = Verdict.Claimed;
                    else
                        verdict = create ? Verdict.Taken : Verdict.UnclaimedLegacy;

                    // Only new and claimed accounts need a fresh salted hash. A normal login keeps
                    // the stored one.
                    if (verdict == Verdict.Created || verdict == Verdict.Claimed)
                        Passwords.Create(digest, out newSalt, out newHash, out newIterations);

                    // The answer goes back through the queue because FinishApproval touches
                    // netcode, the store and the dictionaries, which this worker thread must not
                    // touch.
                    _mainThread.Enqueue(() => FinishApproval(clientId, response, name, data, verdict, newSalt, newHash, newIterations));
                }
                catch (System.Exception e)
                {
                    // On any exception the name's reservation is released on the main thread and
                    // the waiting connection is refused.
                    _mainThread.Enqueue(() =>
                    {
                        Debug.LogError($"[GrandLine] Login check for {name} failed: {e}");
                        _checking.Remove(key);
                        RejectPending(response, "The server couldn't check your login. Try again.");
                    });
                }
            });
        }

        /// <summary>
        /// Outcomes of the password check. LogIn, Created and Claimed admit the client; the other
        /// three reject it.
        /// </summary>
        private enum Verdict { LogIn, Created, Claimed, WrongPassword, Taken, UnclaimedLegacy }

        /// <summary>
        /// Runs from Update on the main thread. The reservation is released first, so every path
        /// below, rejections included, frees the name.
        /// </summary>
        private void FinishApproval(ulong clientId, NetworkManager.ConnectionApprovalResponse response,
                                    string name, CharacterData data, Verdict verdict, string salt, string hash, int iterations)
        {
            string key = name.ToLowerInvariant();
            _checking.Remove(key);

            switch (verdict)
            {
                // WrongPassword, and Taken when a real password is stored, both count as a miss.
                // Taken against a legacy-only account skips this and falls to the plain Taken
                // case.
                case Verdict.WrongPassword:
                // A new account's password checked against a saved one is a guess at it too.
                case Verdict.Taken when !string.IsNullOrEmpty(data.PasswordHash):
                    // A missing entry yields the default tuple (0, 0), so the first miss stores
                    // (1, 0).
                    _failures.TryGetValue(key, out var f);
                    int misses = f.misses + 1;
                    _failures[key] = misses >= MaxFailures
                        ? (0, Time.realtimeSinceStartup + LockoutSeconds)
                        : (misses, 0f);
                    // Jumps to the plain Taken handler, so a creation attempt on a
                    // password-protected name is counted but answered as taken rather than as a
                    // wrong password.
                    if (verdict == Verdict.Taken) goto case Verdict.Taken;   // counted, and answered as taken
                    RejectPending(response, "Wrong password.");
                    return;

                case Verdict.Taken:
                    RejectPending(response, $"\"{name}\" is taken. Pick another name, or log in if it's yours.");
                    return;

                case Verdict.UnclaimedLegacy:
                    RejectPending(response, $"\"{name}\" was made before passwords. Log in once from the computer that made it to set one, or ask an admin to /resetpassword it.");
                    return;
            }

            // Any admitting verdict clears this name's miss count.
            _failures.Remove(key);

            // The client may have given up while its password was being checked.
            if (_net == null || !_net.IsServer || !_net.PendingClients.ContainsKey(clientId))
            {
                // Sets both fields so the deferred response is closed out even though the client
                // is gone.
                response.Approved = false;
                response.Pending = false;
                return;
            }

            if (verdict == Verdict.Created)
            {
                // Two machines can race on the same new name.
                if (_store.Load(name) != null)
                {
                    RejectPending(response, $"\"{name}\" is taken. Pick another name, or log in if it's yours.");
                    return;
                }
                // The legacy SecretHash starts empty. The password fields are filled in the next
                // block.
                data = new CharacterData { Name = name, SecretHash = "" };
            }

            if (verdict == Verdict.Created || verdict == Verdict.Claimed)
            {
                // Logging in is how accounts made before passwords set one.
                data.PasswordSalt = salt;
                data.PasswordHash = hash;
                data.PasswordIterations = iterations;
                data.SecretHash = "";
                // Saved at once, so the new password survives even if the player leaves before the
                // first autosave.
                _store.Save(data);
            }

            string why = verdict == Verdict.Created ? "New character: " + name
                      : verdict == Verdict.Claimed ? "Password set for " + name
                      : $"Loaded character: {name} (Lv {data.Level}, {data.Xp} XP, {data.Berries} berries)";
            Debug.Log($"[GrandLine] {why}");

            // The same object goes in both maps: in _pending until the player object claims it,
            // and in _online until disconnect.
            _pending[clientId] = data;
            _online[clientId] = data;
            response.Approved = true;
            response.CreatePlayerObject = true;
            // A saved position is used only if a nav mesh point lies within 2 units of it.
            // Otherwise, and for every new character, a random spawn point is drawn. This is why
            // PrepareServer builds the nav mesh first.
            response.Position = (data.HasPosition && NavMesh.SamplePosition(data.Position, out var pos, 2f, NavMesh.AllAreas))
                ? pos.position
                : PlayerController.SpawnPoint(_spawnRng);
            response.Rotation = Quaternion.identity;
            // Clearing Pending releases the response that ApproveConnection left waiting.
            response.Pending = false;
        }

        /// <summary>
        /// A linear scan that ignores case, matching the lower-cased keys used in approval.
        /// </summary>
        private bool IsOnline(string name)
        {
            foreach (var c in _online.Values)
            {
                if (string.Equals(c.Name, name, System.StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// For synchronous rejections, where Pending was never set.
        /// </summary>
        private static void Reject(NetworkManager.ConnectionApprovalResponse response, string reason)
        {
            response.Approved = false;
            response.Reason = reason;
            Debug.Log($"[GrandLine] Rejected login: {reason}");
        }

        /// <summary>
        /// For responses that ApproveConnection deferred, which also need Pending cleared before
        /// Netcode acts on them.
        /// </summary>
        private static void RejectPending(NetworkManager.ConnectionApprovalResponse response, string reason)
        {
            Reject(response, reason);
            response.Pending = false;
        }

        // ---- accounts (server only) ----------------------------------------

        /// <summary>Clears a name's password, for someone locked out of the
        /// computer that made their account. The account and its progress stay.</summary>
        public string ResetPassword(string name)
        {
            // Trimmed the same way as in approval, so the failure key below matches.
            name = name?.Trim();
            // _store only exists once PrepareServer has run, so on a pure client every name is
            // reported as not found.
            if (_store == null || !CharacterStore.IsValidName(name)) return "No such character.";

            // The character might be online as well as saved.
            CharacterData data = null;
            // Prefers the online copy, so the next save of the live character does not write the
            // old password back. If several match, the last one wins.
            foreach (var c in _online.Values)
                if (string.Equals(c.Name, name, System.StringComparison.OrdinalIgnoreCase)) data = c;
            if (data == null) data = _store.Load(name);
            if (data == null) return $"No character called \"{name}\".";

            // With PasswordHash and SecretHash both empty, the next login takes the Claimed path,
            // which stores the password it was given.
            data.PasswordHash = data.PasswordSalt = data.SecretHash = "";
            data.PasswordIterations = 0;
            _store.Save(data);
            // Also lifts any lockout on the name.
            _failures.Remove(name.ToLowerInvariant());
            Debug.Log($"[GrandLine] Password reset for {data.Name}");
            return $"Password cleared for {data.Name}. Their next login sets a new one.";
        }

        /// <summary>Names in the server's command line (-admin a,b) are the ones allowed
        /// to run the console commands. No flag, nobody.</summary>
        public bool IsAdmin(string name)
        {
            // Read from the command line on every call. Entries are split on commas, trimmed and
            // compared ignoring case, so "-admin Ann, Bo" admits "bo".
            string admins = GameArgs.Get("-admin", null);
            // A missing or empty flag means no one is an admin.
            if (string.IsNullOrEmpty(admins)) return false;
            foreach (string admin in admins.Split(','))
            {
                if (string.Equals(admin.Trim(), name, System.StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        // ---- persistence ---------------------------------------------------

        public CharacterData ClaimCharacter(ulong clientId)
        {
            // A one-shot handoff: the data is returned once and removed, so a second call for the
            // same client returns null.
            if (!_pending.TryGetValue(clientId, out var data)) return null;
            _pending.Remove(clientId);
            return data;
        }

        public void SaveCharacter(PlayerController player)
        {
            // Only characters still in _online are saved. The player's state is copied into the
            // shared data object and then written to the store.
            if (_store == null || !_online.TryGetValue(player.OwnerClientId, out var data)) return;
            player.WriteTo(data);
            _store.Save(data);
        }

        /// <summary>
        /// Saves only clients whose player object carries a PlayerController. Clients between
        /// approval and spawn are skipped.
        /// </summary>
        private void SaveAll()
        {
            // Null off the server, so this does nothing on a pure client.
            if (_store == null) return;
            foreach (var client in _net.ConnectedClientsList)
            {
                var player = client.PlayerObject != null ? client.PlayerObject.GetComponent<PlayerController>() : null;
                if (player != null) SaveCharacter(player);
            }
        }

        /// <summary>
        /// An endless loop that ends only when this object is destroyed or its GameObject is
        /// deactivated. The IsServer check skips saving after the session has shut down, for
        /// example after a host logs out.
        /// </summary>
        private IEnumerator Autosave()
        {
            // One wait object is reused for every pass.
            var wait = new WaitForSeconds(AutosaveSeconds);
            while (true)
            {
                yield return wait;
                if (_net.IsServer) SaveAll();
            }
        }

        // ---- lifecycle callbacks -------------------------------------------

        private void OnServerStarted()
        {
            // Runs for both dedicated servers and hosts, once the server side is up.
            spawner.SpawnAll();
            Debug.Log("[GrandLine] Server started; marines spawned");
        }

        private void OnClientConnected(ulong clientId)
        {
            Debug.Log($"[GrandLine] Client {clientId} connected");
        }

        /// <summary>
        /// On the server it saves if the player object can still be found, then drops the client
        /// from every per-client table. On a client only the local client's own disconnect is
        /// handled.
        /// </summary>
        private void OnClientDisconnected(ulong clientId)
        {
            Debug.Log($"[GrandLine] Client {clientId} disconnected");
            if (_net.IsServer)
            {
                if (_net.ConnectedClients.TryGetValue(clientId, out var client) && client.PlayerObject != null)
                {
                    var player = client.PlayerObject.GetComponent<PlayerController>();
                    if (player != null) SaveCharacter(player);
                }

                Parties.Forget(clientId);
                Trades.Forget(clientId);
                _pending.Remove(clientId);
                _online.Remove(clientId);
            }
            else if (clientId == _net.LocalClientId)
            {
                // We disconnected ourselves (menu or quit), so the menu is
                // already showing; only report disconnects from the outside.
                if (_loggingOut) { _loggingOut = false; return; }
                // Netcode delivers the Reason set on a rejected approval as DisconnectReason,
                // which is how the rejection messages above reach this menu.
                var reason = string.IsNullOrEmpty(_net.DisconnectReason) ? "Disconnected from server." : _net.DisconnectReason;
                hud.ShowMenu(this, reason);
            }
        }

        // ---- dev hooks: let a headless test drive a running client ----------
        // Everything here is opt-in from the command line, so a plain launch is unaffected.

        private IEnumerator DevHooks()
        {
            // Each present flag adds a (delay, action) pair. The delay is in seconds from the
            // start of this coroutine, read from the matching -<flag>-delay flag with a per-flag
            // default.
            var steps = new List<(float at, System.Action run)>();
            string shot = GameArgs.Get("-screenshot");
            string say = GameArgs.Get("-say");
            float quitAfter = GameArgs.GetFloat("-autoquit", 0f);

            // Each action checks PlayerController.Local when it fires, so a step that runs before
            // the player spawns does nothing.
            if (GameArgs.Has("-recruit"))
                steps.Add((GameArgs.GetFloat("-recruit-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.InteractNearest<RecruitNpc>(); }));

            if (GameArgs.Has("-ferry"))
                steps.Add((GameArgs.GetFloat("-ferry-delay", 3f), () => {
                    var me = PlayerController.Local;
                    if (me == null) return;
                    IslandDef from = Islands.Nearest(me.transform.position);
                    IslandDef onward = Islands.Next(from);
                    // Sails to the island that follows the nearest one, passing its position in
                    // Islands.All as the index.
                    me.SailFromNearest<FerryNpc>(System.Array.IndexOf(Islands.All, onward));
                }));

            // A destination by id, so tests don't depend on how far the station
            // happens to stand from each island.
            if (GameArgs.Has("-sail"))
            {
                IslandDef dest = Islands.Get(GameArgs.Get("-sail", "shells"));
                int index = System.Array.IndexOf(Islands.All, dest);
                steps.Add((GameArgs.GetFloat("-sail-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.SailFromNearest<ShipNpc>(index); }));
            }

            // Talking to the ship is how you open the chart from afar, so the
            // headless SailTo test drives the same way a player does.
            if (GameArgs.Has("-chart"))
            {
                // "-chart ship" talks to the ship; any other value, or none, talks to the nearest
                // Harbour.
                bool ship = GameArgs.Get("-chart", "") == "ship";
                steps.Add((GameArgs.GetFloat("-chart-delay", 3f), () => {
                    var me = PlayerController.Local;
                    if (me == null) return;
                    if (ship) me.InteractNearest<ShipNpc>();
                    else me.InteractNearest<Harbour>();
                }));
            }

            if (GameArgs.Has("-stowall"))
                steps.Add((GameArgs.GetFloat("-stowall-delay", 8f), () => {
                    var me = PlayerController.Local;
                    ShipNpc ship = me != null ? me.Nearest<ShipNpc>() : null;
                    if (ship != null) me.StowAllRpc(ship.NetworkObjectId);
                }));

            // Opens the hold panel and switches to it, so a screenshot shows what
            // actually reaches the screen rather than just what the server sends.
            if (GameArgs.Has("-hold"))
                steps.Add((GameArgs.GetFloat("-hold-delay", 10f), () => {
                    var me = PlayerController.Local;
                    ShipNpc ship = me != null ? me.Nearest<ShipNpc>() : null;
                    if (ship != null && HudController.Instance != null) HudController.Instance.OpenHold(ship);
                }));

            if (GameArgs.Has("-offer"))
                steps.Add((GameArgs.GetFloat("-offer-delay", 8f), () => { if (PlayerController.Local != null) PlayerController.Local.TradeOfferRpc(0); }));

            if (GameArgs.Has("-offer-berries"))
            {
                int amount;
                // A value that is not a number leaves amount at 0, since that is what TryParse
                // gives on failure.
                int.TryParse(GameArgs.Get("-offer-berries", "0"), out amount);
                steps.Add((GameArgs.GetFloat("-offer-berries-delay", 8f), () => { if (PlayerController.Local != null) PlayerController.Local.TradeBerriesRpc(amount); }));
            }

            if (GameArgs.Has("-accept"))
                steps.Add((GameArgs.GetFloat("-accept-delay", 10f), () => { if (PlayerController.Local != null) PlayerController.Local.TradeAcceptRpc(); }));

            if (GameArgs.Has("-board"))
                steps.Add((GameArgs.GetFloat("-board-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.InteractNearest<BountyBoard>(); }));

            // A second visit, past the cooldown, so a test can see the poster change.
            if (GameArgs.Has("-board2"))
                steps.Add((GameArgs.GetFloat("-board2-delay", 20f), () => { if (PlayerController.Local != null) PlayerController.Local.InteractNearest<BountyBoard>(); }));

            if (GameArgs.Has("-kaya"))
                steps.Add((GameArgs.GetFloat("-kaya-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.InteractNearest<FlagNpc>(); }));

            if (GameArgs.Has("-boss"))
                steps.Add((GameArgs.GetFloat("-boss-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.AttackNearestBoss(); }));

            if (GameArgs.Has("-shop"))
                steps.Add((GameArgs.GetFloat("-shop-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.InteractNearest<ShopNpc>(); }));

            if (GameArgs.Has("-buy"))
            {
                int buyId;
                // Defaults to item id 2, and an unparsable value gives 0.
                int.TryParse(GameArgs.Get("-buy", "2"), out buyId);
                steps.Add((GameArgs.GetFloat("-buy-delay", 6f), () => { if (PlayerController.Local != null) PlayerController.Local.BuyFromNearest(buyId); }));
            }

            if (GameArgs.Has("-bank"))
                steps.Add((GameArgs.GetFloat("-bank-delay", 6f), () => { if (PlayerController.Local != null) PlayerController.Local.InteractNearest<BankerNpc>(); }));

            if (GameArgs.Has("-deposit-all"))
                steps.Add((GameArgs.GetFloat("-deposit-all-delay", 10f), () => {
                    var me = PlayerController.Local;
                    var banker = me != null ? me.Nearest<BankerNpc>() : null;
                    if (banker != null) me.DepositAllRpc(banker.NetworkObjectId);
                }));

            if (GameArgs.Has("-withdraw"))
                steps.Add((GameArgs.GetFloat("-withdraw-delay", 12f), () => {
                    var me = PlayerController.Local;
                    var banker = me != null ? me.Nearest<BankerNpc>() : null;
                    // Withdraws with both arguments 0.
                    if (banker != null) me.WithdrawRpc(banker.NetworkObjectId, 0, 0);
                }));

            if (GameArgs.Has("-worn"))
                steps.Add((GameArgs.GetFloat("-worn-delay", 6f), () => { if (HudController.Instance != null) HudController.Instance.ShowWornTab(); }));

            if (GameArgs.Has("-run"))
                steps.Add((GameArgs.GetFloat("-run-delay", 4f), () => { if (PlayerController.Local != null) PlayerController.Local.ToggleRun(); }));

            if (GameArgs.Has("-dropall"))
                steps.Add((GameArgs.GetFloat("-dropall-delay", 6f), () => { if (PlayerController.Local != null) PlayerController.Local.DropEverything(); }));

            // Drives the real HUD menu path, not just the server: the menu's shape
            // is what is tried here, and only a popup proves it.
            if (GameArgs.Has("-worldmenu"))
            {
                string kind = GameArgs.Get("-worldmenu", "mob");
                steps.Add((GameArgs.GetFloat("-worldmenu-delay", 8f), () => { if (HudController.Instance != null) HudController.Instance.TestWorldMenu(kind); }));
            }

            if (GameArgs.Has("-select"))
            {
                int sel;
                int.TryParse(GameArgs.Get("-select", "0"), out sel);
                steps.Add((GameArgs.GetFloat("-select-delay", 6f), () => { if (HudController.Instance != null) HudController.Instance.TestSelect(sel); }));
            }

            if (GameArgs.Has("-useon"))
            {
                string on = GameArgs.Get("-useon", "fire");
                steps.Add((GameArgs.GetFloat("-useon-delay", 8f), () => { if (HudController.Instance != null) HudController.Instance.TestUseOn(on); }));
            }

            if (GameArgs.Has("-tab"))
            {
                string tabName = GameArgs.Get("-tab", "bag");
                steps.Add((GameArgs.GetFloat("-tab-delay", 6f), () => { if (HudController.Instance != null) HudController.Instance.ShowTabByName(tabName); }));
            }

            if (GameArgs.Has("-specials"))
                steps.Add((GameArgs.GetFloat("-specials-delay", 6f), () => { if (HudController.Instance != null) HudController.Instance.ShowSpecialsTab(); }));

            // Opens the Logout/Quit menu, so a screenshot shows what a player sees
            // before they commit to either, rather than the game it ended.
            if (GameArgs.Has("-gamemenu"))
                steps.Add((GameArgs.GetFloat("-gamemenu-delay", 6f), () => { if (HudController.Instance != null) HudController.Instance.ShowGameMenu(); }));

            if (GameArgs.Has("-rightclick"))
            {
                int rcSlot;
                int.TryParse(GameArgs.Get("-rightclick", "0"), out rcSlot);
                steps.Add((GameArgs.GetFloat("-rightclick-delay", 8f), () => { if (HudController.Instance != null) HudController.Instance.RightClickBagSlot(rcSlot); }));
            }

            // Moves an item between two bag rows as the "client" would have.
            if (GameArgs.Has("-move"))
                steps.Add((GameArgs.GetFloat("-move-delay", 8f), () => { if (PlayerController.Local != null) PlayerController.Local.MoveItemRpc(0, 27); }));

            // Logs back out to the character select, so tests can exercise each account.
            if (GameArgs.Has("-logout"))
                steps.Add((GameArgs.GetFloat("-logout-delay", 10f), () => Logout()));

            // Puts the whole bag on, to show a worn equipment doll.
            if (GameArgs.Has("-wear"))
                steps.Add((GameArgs.GetFloat("-wear-delay", 6f), () => { if (PlayerController.Local != null) PlayerController.Local.WearEverything(); }));

            // Uses whatever consumable the character starts with, off the bag screen.
            if (GameArgs.Has("-use"))
                steps.Add((GameArgs.GetFloat("-use-delay", 8f), () => { if (PlayerController.Local != null) PlayerController.Local.UseFirstConsumable(); }));

            if (GameArgs.Has("-pickup"))
                steps.Add((GameArgs.GetFloat("-pickup-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.InteractNearest<GroundItem>(); }));

            if (GameArgs.Has("-fish"))
                steps.Add((GameArgs.GetFloat("-fish-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.InteractNearest<FishingSpot>(); }));

            if (GameArgs.Has("-cook"))
                steps.Add((GameArgs.GetFloat("-cook-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.InteractNearest<CookingFire>(); }));

            // Talk to a named shop, for testing without depending on which one
            // is standing closest to the spawn point.
            if (GameArgs.Has("-visit"))
            {
                // Underscores become spaces so a name with several words fits in one argument;
                // "Shop_keeper" becomes "Shop keeper".
                string who = GameArgs.Get("-visit", "Shopkeeper").Replace('_', ' ');
                steps.Add((GameArgs.GetFloat("-visit-delay", 4f), () => { if (PlayerController.Local != null) PlayerController.Local.VisitNearest(who); }));
            }

            // Start the first course's challenge, without needing the ground
            // pad to actually cover its body, which depends on where it spawned.
            if (GameArgs.Has("-course"))
                steps.Add((GameArgs.GetFloat("-course-delay", 4f), () => { if (PlayerController.Local != null) PlayerController.Local.StartFirstCourse(); }));

            if (GameArgs.Has("-smith"))
            {
                // Any value other than "anvil" visits the Furnace.
                string which = GameArgs.Get("-smith", "furnace") == "anvil" ? "Anvil" : "Furnace";
                steps.Add((GameArgs.GetFloat("-smith-delay", 4f), () => {
                    if (PlayerController.Local != null) PlayerController.Local.VisitNearest(which);
                }));
            }

            if (GameArgs.Has("-chop"))
                steps.Add((GameArgs.GetFloat("-chop-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.WorkNearest(Activity.Woodcutting); }));

            if (GameArgs.Has("-mine"))
                steps.Add((GameArgs.GetFloat("-mine-delay", 3f), () => { if (PlayerController.Local != null) PlayerController.Local.WorkNearest(Activity.Mining); }));

            if (GameArgs.Has("-light"))
                steps.Add((GameArgs.GetFloat("-light-delay", 5f), () => { if (PlayerController.Local != null) PlayerController.Local.LightFirstLogs(); }));

            if (GameArgs.Has("-mapclick"))
            {
                // An "x,y" pair parsed in the invariant culture, so "0.5" reads the same on
                // machines that use a comma as the decimal mark.
                string[] xy = GameArgs.Get("-mapclick", "0.5,0.8").Split(',');
                var at = new Vector2(
                    float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture),
                    float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture));
                steps.Add((GameArgs.GetFloat("-mapclick-delay", 5f), () => { if (HudController.Instance != null) HudController.Instance.ClickMinimap(at); }));
            }

            if (GameArgs.Has("-bag"))
                steps.Add((GameArgs.GetFloat("-bag-delay", 3f), () => { if (HudController.Instance != null) HudController.Instance.OpenBag(); }));

            if (GameArgs.Has("-ability"))
            {
                int slot;
                int.TryParse(GameArgs.Get("-ability", "0"), out slot);
                steps.Add((GameArgs.GetFloat("-ability-delay", 12f), () => { if (PlayerController.Local != null) PlayerController.Local.UseAbilityRpc(slot); }));
            }

            if (GameArgs.Has("-roster"))
                steps.Add((GameArgs.GetFloat("-roster-delay", 3f), () => { if (HudController.Instance != null) HudController.Instance.OpenRoster(); }));

            if (say != null)
            {
                steps.Add((GameArgs.GetFloat("-say-delay", 6f), () => { if (PlayerController.Local != null) PlayerController.Local.Say(say); }));
            }

            // A second message, for a burst.
            string say2 = GameArgs.Get("-say2");
            // Its default delay of 10 seconds puts it after -say's default of 6.
            if (say2 != null)
            {
                steps.Add((GameArgs.GetFloat("-say2-delay", 10f), () => { if (PlayerController.Local != null) PlayerController.Local.Say(say2); }));
            }

            if (shot != null)
            {
                steps.Add((GameArgs.GetFloat("-screenshot-delay", 8f), () => {
                    // Creates the parent folder so the capture has somewhere to write. A relative
                    // path is resolved against the working directory.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(shot)));
                    ScreenCapture.CaptureScreenshot(System.IO.Path.GetFullPath(shot));
                    Debug.Log($"[GrandLine] Screenshot requested: {shot}");
                }));
            }

            // Only a positive value schedules a quit. It is sorted with the other steps, so any
            // step with a longer delay never runs.
            if (quitAfter > 0f)
            {
                steps.Add((quitAfter, () => { Debug.Log("[GrandLine] Auto-quit"); Application.Quit(); }));
            }

            // Sorting by delay lets one pass wait between steps. List.Sort is not stable, so steps
            // with equal delays may run in either order.
            steps.Sort((a, b) => a.at.CompareTo(b.at));
            float start = Time.time;
            foreach (var step in steps)
            {
                // Waits are measured from start, not from the previous step, so time spent in
                // earlier steps is not added on. For example, delays of 3 and 8 wait 3 seconds,
                // then about 5 more.
                float wait = start + step.at - Time.time;
                if (wait > 0f) yield return new WaitForSeconds(wait);
                step.run();
            }
        }

        // ---- pre-login update check (client) -------------------------------

        private IEnumerator LoginRoutine(string address, ushort port, string name, string password, bool create, string label)
        {
            // Blocks Login while the check runs. It is cleared before Connect is called.
            _updating = true;
            // Starts as Failed, so if the callback never sets an outcome, the routine takes the
            // failure branch.
            var outcome = Updater.Outcome.Failed;
            string problem = null;
            // The update check's progress lines appear in the HUD status while it runs.
            yield return Updater.CheckAndInstall(address, port, hud.ShowStatus, (o, why) => { outcome = o; problem = why; });
            _updating = false;

            switch (outcome)
            {
                case Updater.Outcome.Installing:
                    Application.Quit(); // the update script waits for us to exit, then relaunches as the update
                    break;
                case Updater.Outcome.Failed:
                    Debug.Log($"[Updater] Not updated: {problem}");
                    // A command-line client has no menu yet, so it lands on the menu with the
                    // reason. A login from the menu only updates the status.
                    if (GameArgs.Has("-client")) hud.ShowMenu(this, problem);
                    else hud.ShowStatus(problem);
                    break;
                // Any outcome other than Installing or Failed goes on to connect without a second
                // check.
                default:
                    Connect(address, port, name, password, create, label);
                    break;
            }
        }
    }
}
