/*
 * Holds a text string and a string-to-integer map, which the constructor creates empty.
 */
using System.Collections.Generic;

namespace FirstABPackResUpdate
{
    public class FileSize
    {
        public string mText;
        public Dictionary<string, int> mSize;
        public FileSize()
        {
            mSize = new Dictionary<string, int>();
        }
    }
}
