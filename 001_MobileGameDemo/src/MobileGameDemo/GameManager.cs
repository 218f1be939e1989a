using UnityEngine;

namespace MobileGameDemo
{
    /// <summary>
    /// The client's start, which Launcher adds by name once the resources are checked. It sets up
    /// the shared Lua state.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        private void Awake()
        {
            gameObject.AddComponent<LuaInitHelper>();
        }
    }
}
