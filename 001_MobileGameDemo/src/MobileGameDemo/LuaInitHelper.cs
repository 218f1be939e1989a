/*
 * Creates one shared UniLua state with the standard libraries on the first Awake; later instances
 * reuse it.
 */
using UnityEngine;
using UniLua;

namespace MobileGameDemo
{
    public class LuaInitHelper : MonoBehaviour
    {
        public static ILuaState Lua = null;
        private void Awake()
        {
            if(Lua == null)
            {
                Lua = LuaAPI.NewState();
                Lua.L_OpenLibs();
            }
        }
    }
}
