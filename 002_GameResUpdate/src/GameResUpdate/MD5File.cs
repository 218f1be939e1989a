/*
 * Holds text, raw bytes and two string-keyed tables, one of string values and one of integers,
 * both created empty.
 */
using System.Collections.Generic;

namespace GameResUpdate
{
    public class MD5File
    {
        public string mText;
        public byte[] mBytes;
        public Dictionary<string, string> mPathMD5;
        public Dictionary<string, int> mSize;
        public MD5File()
        {
            mPathMD5 = new Dictionary<string, string>();
            mSize = new Dictionary<string, int>();
        }
    }
}
