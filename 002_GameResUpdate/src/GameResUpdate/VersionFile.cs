/*
 * Plain holder of string fields, which nothing here fills or checks.
 */
namespace GameResUpdate
{
    class VersionFile
    {
        public string mText;
        public string mServerVersionFileIP;
        public string mServerIncrementPackIP;
        public string mVersion;
        public string mForceUpdateURL;
    }
}
