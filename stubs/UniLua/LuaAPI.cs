// Working replacement of the UniLua members that this project calls, over MoonSharp; not UniLua.
using MoonSharp.Interpreter;

namespace UniLua
{
    public interface ILuaState
    {
        void L_OpenLibs();
    }

    public static class LuaAPI
    {
        /// <summary>
        /// A real Lua state, with no libraries open yet.
        /// </summary>
        public static ILuaState NewState()
        {
            return new LuaState();
        }
    }

    class LuaState : ILuaState
    {
        internal readonly Script mScript = new Script(CoreModules.None);

        /// <summary>
        /// Opens the standard libraries.
        /// </summary>
        public void L_OpenLibs()
        {
            mScript.Globals.RegisterCoreModules(CoreModules.Preset_Complete);
        }
    }
}
