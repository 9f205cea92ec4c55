// Plain stand-in for Unity's engine (UnityEngine): layers and other small types.
namespace UnityEngine
{
    /// <summary>Built-in components the stand-in moves itself once a frame, after the scripts' Update.</summary>
    internal interface ITicked { void Tick(float deltaTime); }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>No pointer events reach the stand-in: there are no devices.</summary>
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }
    }
}
