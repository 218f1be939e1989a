/*
 * Holds version-check data: the version text, server addresses for the version file and increment
 * packs, the target version, and a force-update URL.
 */
namespace FirstABPackResUpdate
{
    class VersionFile
    {
        public string mText;

        public string mServerVersionFileIP;//服务器下载脚本配置文件ip //配置文本包含在第一分包内.(download="分包的version文件地址")
        public string mServerIncrementPackIP;//服务器热更增量包ip
        public string mVersion;//当前检查更新的版本号(该热跟新是为了哪个对应版本)
        public string mForceUpdateURL;

      
    }
}
