using System;
using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    /// <summary>Every screen of the game.</summary>
    public class HudController : MonoBehaviour
    {
        public static HudController Instance { get; private set; }
        public static bool PointerOverUI { get; private set; }
        public static bool ChatFocused { get; private set; }

        void Awake() => Instance = this;

        public void ShowMenu(GameBootstrap game, string message) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void ShowStatus(string message) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void Bind(PlayerController player) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void Log(string message) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void Chat(string who, string text) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void OpenShop(ShopNpc shop) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void OpenBank(BankerNpc banker) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void OpenChart(Harbour harbour, int[] fares) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void OpenSmithing(SmithingStation station) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void OpenHold(ShipNpc ship) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void ShowTrade(string other, int[] mine, int myBerries, bool myAccept, int[] theirs, int theirBerries, bool theirAccept) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void CloseTrade() => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void OpenWorldMenu(Vector2 screen) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public bool UseOnWorld(Vector2 screen) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void OpenBag() => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void ShowWornTab() => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void ShowSpecialsTab() => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void ShowTabByName(string name) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void OpenRoster() => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void ShowGameMenu() => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void RightClickBagSlot(int slot) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void ClickMinimap(Vector2 at) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void TestWorldMenu(string kind) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void TestSelect(int index) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
        public void TestUseOn(string kind) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
    }

    /// <summary>Follows and orbits the local pirate.</summary>
    public class OrbitCamera : MonoBehaviour
    {
        public static OrbitCamera Instance { get; private set; }

        void Awake() => Instance = this;

        public void SetTarget(Transform target) => throw new NotImplementedException("The HUD: HudController and OrbitCamera");
    }
}
