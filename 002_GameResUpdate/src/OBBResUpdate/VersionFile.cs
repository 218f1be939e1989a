namespace OBBResUpdate
{
    //服务端版本配置表
    class VersionFile
    {
        /// <summary>
        /// Fields start null; nothing here fills or checks them.
        /// </summary>
        public string mText;     //公告内容
        public string mServerVersionFileIP;     //服务器IP
        public string mServerIncrementPackIP;     //增量包下载IP
        public string mVersion;     //新版本
        public string mForceUpdateURL;     //强制更新地址
    }
}
