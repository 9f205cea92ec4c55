/*
 * Builds the HUD once in Awake and then drives it each frame. Awake stacks the layers, builds the
 * game and menu screens, and hides both until ShowMenu or Bind picks one. The login buttons check
 * the fields and pass them to the GameBootstrap that ShowMenu handed over. Bind ties the local
 * pirate's networked lists and values to the _dirty flag. Update tracks the pointer, refreshes the
 * top bars every frame, redraws slow parts twice a second, and rebuilds the tab and open window
 * only when _dirty is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace GrandLine
{
    /// <summary>
    /// Every screen of the game, built in code on the HUD's UIDocument with inline styles.
    ///
    /// Layers, bottom to top, each filling the screen and passing clicks through where nothing
    /// is drawn: `overlay` (OverlayController's plates, splats and marker), `game` (bars, quest
    /// line, minimap, chat, the side tabs), `windows` (what the server opens: shop, bank, chart,
    /// smithing, hold, trade), `popup` (the right-click menus) and `menu` (the login screen).
    /// The HUD only sends intentions through PlayerController's calls; what comes back through the
    /// pirate's networked lists marks the HUD dirty and the open tab and window are drawn again.
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public partial class HudController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it points at the most recent HudController to wake.
        /// </summary>
        public static HudController Instance { get; private set; }
        /// <summary>The pointer is over something on the HUD that takes clicks, so the world must not.</summary>
        public static bool PointerOverUI { get; private set; }
        /// <summary>The chat line has the keyboard.</summary>
        public static bool ChatFocused { get; private set; }

        /// <summary>
        /// Ink is the root's default text colour; Dim greys out empty-state text such as empty worn
        /// slots.
        /// </summary>
        static readonly Color Ink = new Color(0.95f, 0.92f, 0.84f), Dim = new Color(0.65f, 0.6f, 0.52f);
        static readonly Color Paper = new Color(0.13f, 0.1f, 0.08f, 0.88f), Gold = new Color(1f, 0.82f, 0.35f);
        /// <summary>Lines kept in the chat box; older ones scroll away.</summary>
        private const int LogLines = 8;
        /// <summary>Slow things (minimap, quest marker, cooldowns) are redrawn this often.</summary>
        private const float SlowSeconds = 0.5f;

        /// <summary>
        /// The layers plus the chat log container; the overlay layer keeps no field because only
        /// OverlayController draws on it.
        /// </summary>
        private VisualElement _root, _game, _windows, _popup, _menu, _log;
        private Label _status, _menuMessage, _hp, _purse, _level, _quest;
        private Button _run;
        private TextField _chat, _name, _password, _address;
        private PlayerController _me;
        private GameBootstrap _bootstrap;
        /// <summary>
        /// Set by the networked-change handlers and the item menu. Update clears it and redraws
        /// once per frame, however many changes arrived in that frame.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Time.time at which Update next redraws the quest line and minimap.
        /// </summary>
        private float _nextSlow;

        void Awake()
        {
            Instance = this;
            _root = GetComponent<UIDocument>().rootVisualElement;
            _root.style.color = Ink;
            _root.style.fontSize = 13;
            // Children added later draw above earlier ones, so this order gives the bottom-to-top
            // stacking of the layers.
            _root.Add(Layer("overlay"));
            _root.Add(_game = Layer("game"));
            _root.Add(_windows = Layer("windows"));
            _root.Add(_popup = Layer("popup"));
            _root.Add(_menu = Layer("menu"));
            // The status label goes onto the root after every layer, so it draws above them all;
            // it stays hidden until ShowStatus gets text.
            _status = Text(_root, "", "status");
            Place(_status, left: 520, top: 8);
            _status.style.display = DisplayStyle.None;
            BuildGame();
            BuildMenu();
            // Nothing interactive shows until ShowMenu or Bind runs; only the click-through layers
            // stay visible.
            _game.style.display = DisplayStyle.None;
            _menu.style.display = DisplayStyle.None;
        }

        // ---- the login menu ----------------------------------------------------------------

        void BuildMenu()
        {
            // Unlike the other layers, the menu backdrop takes clicks itself, so the pointer
            // counts as over the UI and the world gets no clicks while the login shows.
            _menu.pickingMode = PickingMode.Position;
            _menu.style.backgroundColor = new Color(0.05f, 0.09f, 0.16f, 0.96f);
            _menu.style.alignItems = Align.Center;
            _menu.style.justifyContent = Justify.Center;
            var card = Box(_menu, "login", 360);
            Text(card, "GrandLine", "title").style.fontSize = 28;
            _menuMessage = Text(card, "", "message");
            _menuMessage.style.whiteSpace = WhiteSpace.Normal;
            // The -name flag wins, then the remembered identity, then an empty field.
            _name = Field(card, "Name", GameArgs.Get("-name") ?? ClientIdentity.Name ?? "");
            _password = Field(card, "Password", "");
            _password.isPasswordField = true;
            _address = Field(card, "Server", GameArgs.Get("-client") ?? "127.0.0.1");
            var row = Row(card);
            Btn(row, "Log in", () => Join(false), "login-button");
            Btn(row, "New account", () => Join(true), "new-account");
            Btn(row, "Host", () => Host(), "host-button");
        }

        /// <summary>Log in or make a new account on the server in the address field ("host" or "host:port").</summary>
        void Join(bool create)
        {
            // Filled also writes the reason to the menu message when it fails.
            if (!Filled()) return;
            string address = _address.value.Trim();
            ushort port = GameArgs.GetPort(GameBootstrap.DefaultPort);
            // Only the last colon splits, and only when it isn't the first character. "host:7779"
            // gives port 7779 and address "host". A suffix that isn't a valid ushort keeps the
            // whole text as the address and the -port or default port.
            int colon = address.LastIndexOf(':');
            if (colon > 0 && ushort.TryParse(address.Substring(colon + 1), out ushort given)) { port = given; address = address.Substring(0, colon); }
            // The name is trimmed but the password is sent exactly as typed.
            _bootstrap.Login(address, port, _name.value.Trim(), _password.value, create);
        }

        void Host()
        {
            // Hosting takes its port only from -port or the default; a port written in the address
            // field is not used here.
            if (Filled()) _bootstrap.StartHost(GameArgs.GetPort(GameBootstrap.DefaultPort), _name.value.Trim(), _password.value, true);
        }

        bool Filled()
        {
            // Needs a bootstrap (set by ShowMenu), a non-blank name and a non-empty password, then
            // a password length within Passwords' bounds inclusive.
            if (_bootstrap != null && _name.value.Trim().Length > 0 && _password.value.Length > 0)
            {
                if (_password.value.Length >= Passwords.MinLength && _password.value.Length <= Passwords.MaxLength) return true;
                _menuMessage.text = $"A password is {Passwords.MinLength} to {Passwords.MaxLength} characters long.";
                return false;
            }
            _menuMessage.text = "Enter your name and password.";
            return false;
        }

        /// <summary>The login screen, with why it is showing (empty on a plain start).</summary>
        public void ShowMenu(GameBootstrap game, string message)
        {
            _bootstrap = game;
            // Clearing _me stops Update from drawing the bars and makes DrawTab return early,
            // until Bind runs again.
            _me = null;
            CloseWindow();
            ClosePopup();
            _status.style.display = DisplayStyle.None;
            _game.style.display = DisplayStyle.None;
            _menu.style.display = DisplayStyle.Flex;
            _menuMessage.text = message ?? "";
        }

        /// <summary>A line of progress (connecting, updating, serving): on the menu while it shows, else at the top.</summary>
        public void ShowStatus(string message)
        {
            // The menu's inline display style decides which label gets the text. At the top, a
            // null or empty message hides the status line.
            if (_menu.style.display.value == DisplayStyle.Flex) { _menuMessage.text = message ?? ""; return; }
            _status.text = message ?? "";
            _status.style.display = string.IsNullOrEmpty(message) ? DisplayStyle.None : DisplayStyle.Flex;
        }

        // ---- the game: bars, quest line, chat ---------------------------------------------------

        void BuildGame()
        {
            var bars = Box(_game, "bars", 0);
            Place(bars, left: 8, top: 8);
            var row = Row(bars);
            _hp = Text(row, "", "hp");
            // The button's label is rewritten every frame in Update from Running and RunEnergy.
            _run = Btn(row, "", () => { if (_me != null) _me.ToggleRun(); }, "run");
            _purse = Text(row, "", "berries");
            _level = Text(row, "", "level");
            // _level is last in the row, so it gets no right margin.
            foreach (var l in new VisualElement[] { _hp, _run, _purse }) l.style.marginRight = 12;
            _quest = Text(bars, "", "quest");

            var chat = Box(_game, "chat", 420);
            Place(chat, left: 8, bottom: 8);
            _log = new VisualElement { name = "log" };
            chat.Add(_log);
            _chat = new TextField { name = "chat-input", maxLength = 120 };
            // Only Return and keypad Enter send; other keys edit the field as usual.
            _chat.RegisterCallback<KeyDownEvent>(e => { if (e.keyCode is KeyCode.Return or KeyCode.KeypadEnter) SendChat(); });
            chat.Add(_chat);

            BuildMinimap();
            BuildTabs();
        }

        void SendChat()
        {
            string line = _chat.value;
            // The field is cleared and blurred before sending, so the next Update sees ChatFocused
            // false and keys go back to the game. Blank or whitespace-only lines are dropped but
            // still cleared.
            _chat.value = "";
            _chat.Blur();
            if (_me != null && !string.IsNullOrWhiteSpace(line)) _me.Say(line);
        }

        /// <summary>The local pirate has spawned: the game's screens are for them now.</summary>
        public void Bind(PlayerController player)
        {
            _me = player;
            _menu.style.display = DisplayStyle.None;
            _status.style.display = DisplayStyle.None;
            _game.style.display = DisplayStyle.Flex;
            // Each of these lists and values marks the HUD dirty when it changes, so the next
            // Update redraws the open tab and window.
            MarkDirtyOnChange(player.Inventory); MarkDirtyOnChange(player.Equipment); MarkDirtyOnChange(player.SkillXp);
            MarkDirtyOnChange(player.BankIds); MarkDirtyOnChange(player.BankCounts); MarkDirtyOnChange(player.Hold);
            player.Berries.OnValueChanged += (_, _) => _dirty = true;
            player.BankBerries.OnValueChanged += (_, _) => _dirty = true;
            player.Level.OnValueChanged += (_, _) => _dirty = true;
            player.QuestProgress.OnValueChanged += (_, _) => _dirty = true;
            player.ContractProgress.OnValueChanged += (_, _) => _dirty = true;
            // Reopens whichever tab was last shown, or the bag the first time; ShowTab draws it at
            // once.
            ShowTab(_tab ?? "bag");
        }

        void MarkDirtyOnChange(Unity.Netcode.NetworkList<int> list) => list.OnListChanged += _ => _dirty = true;

        /// <summary>A message for this sailor alone.</summary>
        public void Log(string message) => AddLine(message, "log-line");

        /// <summary>Someone said something where we can hear it.</summary>
        public void Chat(string who, string text) => AddLine($"{who}: {text}", "chat-line");

        void AddLine(string text, string cls)
        {
            // Log lines go in as labels, which ignore picking, so text over the chat box never
            // counts as a click target.
            var line = Text(_log, text, cls);
            line.style.whiteSpace = WhiteSpace.Normal;
            // Once a ninth line is added, the loop below removes the oldest, leaving LogLines
            // lines.
            if (cls == "chat-line") line.style.color = new Color(0.6f, 0.85f, 1f);
            while (_log.childCount > LogLines) _log.RemoveAt(0);
        }

        void Update()
        {
            var mouse = Mouse.current;
            var panel = _root.panel;
            PointerOverUI = false;
            if (mouse != null && panel != null)
            {
                Vector2 at = mouse.position.ReadValue();
                // Mouse position has its origin at the bottom left and panel coordinates at the
                // top left, so y is flipped first. Pick returns null when only ignore-picking
                // elements lie under the pointer, so layers, rows and labels never block the
                // world.
                PointerOverUI = panel.Pick(RuntimePanelUtils.ScreenToPanel(panel, new Vector2(at.x, Screen.height - at.y))) != null;
                // Nameplates are hovered only when the pointer isn't on the HUD.
                OverlayController.Hovered = PointerOverUI ? null : NameplateAt(at);
                // A click that lands in the world closes any open popup; clicks on the HUD leave
                // it alone.
                if (!PointerOverUI && (mouse.leftButton.wasPressedThisFrame || mouse.rightButton.wasPressedThisFrame)) ClosePopup();
            }
            // Computed before the _me check, so chat focus is tracked even before a pirate is
            // bound.
            ChatFocused = _chat.focusController != null && _chat.focusController.focusedElement == _chat;
            if (_me == null) return;

            _hp.text = $"HP {_me.Hp.Value}/{_me.MaxHp.Value}";
            _run.text = $"{(_me.Running.Value ? "Run" : "Walk")} {_me.RunEnergy.Value}%";
            _purse.text = $"฿{_me.Berries.Value:N0}";
            _level.text = $"Lv {_me.Level.Value}";
            // The cast to object tests whether an anchor was set at all, bypassing Unity's
            // overloaded ==. Unity's == null is then also true for a destroyed anchor. The window
            // closes when its anchor is destroyed or the pirate is farther than _windowRange from
            // it.
            if ((object)_windowAnchor != null && (_windowAnchor == null || Vector3.Distance(_me.transform.position, _windowAnchor.position) > _windowRange))
                CloseWindow();
            if (Time.time >= _nextSlow)
            {
                _nextSlow = Time.time + SlowSeconds;
                Quest();
                DrawMinimap();
                // These tabs show cooldown timers and other objects' state, which no subscribed
                // list reports, so they redraw every half second.
                if (_tab is "specials" or "crew" or "players") _dirty = true;
            }
            if (_dirty)
            {
                _dirty = false;
                DrawTab();
                // Redraws the open window with the same data, if a window has set a redraw action.
                _drawWindow?.Invoke();
            }
        }

        /// <summary>The quest line, and the overlay's marker at where it leads.</summary>
        void Quest()
        {
            // QuestId is looked up by its string form. With no quest the line is empty. A
            // multi-step quest shows progress capped at Count, so a progress of 7 on a 5-step
            // quest reads 5/5.
            QuestDef quest = Quests.Get(_me.QuestId.Value.ToString());
            _quest.text = quest == null ? "" : quest.Count > 1
                ? $"{quest.Title}  {Mathf.Min(_me.QuestProgress.Value, quest.Count)}/{quest.Count}" : quest.Title;
            Vector3? at = QuestTracker.Locate(quest, _me.transform.position);
            // Without an overlay the marker is skipped, but the quest line above is still updated.
            if (OverlayController.Instance == null) return;
            if (at.HasValue) OverlayController.Instance.ShowMarker(at.Value, QuestTracker.LabelFor(quest));
            else OverlayController.Instance.HideMarker();
        }

        // ---- building blocks -----------------------------------------------------------------

        static VisualElement Layer(string name)
        {
            // Layers ignore picking, so clicks pass through wherever none of their children take
            // them.
            var layer = new VisualElement { name = name, pickingMode = PickingMode.Ignore };
            layer.StretchToParentSize();
            return layer;
        }

        /// <summary>A panel of the HUD's paper; width 0 sizes it to its content.</summary>
        static VisualElement Box(VisualElement parent, string name, float width)
        {
            var box = new VisualElement { name = name };
            box.AddToClassList("box");
            box.style.backgroundColor = Paper;
            box.style.paddingLeft = box.style.paddingRight = 8;
            box.style.paddingTop = box.style.paddingBottom = 6;
            box.style.borderTopLeftRadius = box.style.borderTopRightRadius = box.style.borderBottomLeftRadius = box.style.borderBottomRightRadius = 4;
            // With width 0 the box aligns to the start instead of stretching across its parent, so
            // it shrinks to fit its content.
            if (width > 0) box.style.width = width;
            else box.style.alignSelf = Align.FlexStart;
            parent.Add(box);
            return box;
        }

        static VisualElement Row(VisualElement parent, string name = null)
        {
            // Rows ignore picking and wrap, so a long bag grid or button row flows onto more
            // lines.
            var row = new VisualElement { name = name ?? "", pickingMode = PickingMode.Ignore };
            row.style.flexDirection = FlexDirection.Row;
            row.style.flexWrap = Wrap.Wrap;
            row.style.alignItems = Align.Center;
            parent.Add(row);
            return row;
        }

        static Label Text(VisualElement parent, string text, string cls = null, Color? color = null)
        {
            // Labels ignore picking, so text inside a button or slot lets the click reach the
            // button beneath it.
            var label = new Label(text) { pickingMode = PickingMode.Ignore };
            if (cls != null) label.AddToClassList(cls);
            if (color.HasValue) label.style.color = color.Value;
            parent.Add(label);
            return label;
        }

        static Button Btn(VisualElement parent, string text, Action click, string name = null)
        {
            // Names matter: tabs and slots are found again by name with Q, as in ShowTab and
            // RightClickBagSlot.
            var button = new Button(click) { text = text, name = name ?? "" };
            button.style.backgroundColor = new Color(0.3f, 0.22f, 0.14f);
            button.style.marginRight = 4;
            button.style.marginTop = 2;
            button.style.paddingLeft = button.style.paddingRight = 6;
            parent.Add(button);
            return button;
        }

        static TextField Field(VisualElement parent, string label, string value)
        {
            // The element name is the lowercased label, "Server" becoming "server".
            var field = new TextField(label) { name = label.ToLowerInvariant(), value = value };
            field.style.marginTop = 4;
            parent.Add(field);
            return field;
        }

        static Image Icon(VisualElement parent, Texture2D texture, float size = 32)
        {
            var icon = new Image { image = texture, pickingMode = PickingMode.Ignore };
            icon.style.width = icon.style.height = size;
            parent.Add(icon);
            return icon;
        }

        static void Place(VisualElement e, float? left = null, float? top = null, float? right = null, float? bottom = null)
        {
            // Positions against the parent, setting only the edges passed in.
            e.style.position = Position.Absolute;
            if (left.HasValue) e.style.left = left.Value;
            if (top.HasValue) e.style.top = top.Value;
            if (right.HasValue) e.style.right = right.Value;
            if (bottom.HasValue) e.style.bottom = bottom.Value;
        }
    }
}
