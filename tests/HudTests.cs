using System.Linq;
using GrandLine;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace GrandLine.Tests
{
    /// <summary>The HUD's screens, driven through the host's scene as a player's clicks would.</summary>
    [Collection("Game")]
    public class HudTests
    {
        static VisualElement Root => HudController.Instance.GetComponent<UIDocument>().rootVisualElement;
        static bool Shows(string name) => Root.Q(name) is VisualElement e && UIInput.CanClick(e);
        static string Text(string name) => (Root.Q(name) as TextElement)?.text;

        [Fact]
        public void TheMenuShowsOnAPlainStartAndWantsANameAndPasswordBeforeLoggingIn()
        {
            Scene.Start();
            Scene.Run(0.5f);
            Assert.True(Shows("login"));
            Assert.False(Shows("game"));
            ((TextField)Root.Q("password")).value = "";
            Root.Q("login-button").Click();
            Assert.Equal("Enter your name and password.", ((Label)Root.Q("login").Q(className: "message")).text);
        }
    }
}
