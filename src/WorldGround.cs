/*
 * Declares a Unity component that adds no fields or behaviour of its own.
 */
using Unity.Netcode;
using Unity.Collections;
using UnityEngine;

namespace GrandLine
{
    public class WorldGround : MonoBehaviour
    {}
}
