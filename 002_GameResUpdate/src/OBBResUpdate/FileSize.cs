/*
 * Pairs a text value with a dictionary mapping string keys to integer sizes.
 */
using System.Collections.Generic;

namespace OBBResUpdate
{
    public class FileSize
    {
        public string mText;
        public Dictionary<string, int> mSize;
        public FileSize()
        {
            // Starts empty, so callers can add entries without checking for null.
            mSize = new Dictionary<string, int>();
        }
    }
}
