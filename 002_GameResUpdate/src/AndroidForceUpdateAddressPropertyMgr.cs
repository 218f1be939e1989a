/*
 * Reads a UTF-8 text table of names and URLs from a stream into a dictionary, then answers URL
 * lookups by name. Each line is split on spaces and tabs, and only lines whose first token is "#"
 * become entries.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections.Generic;


public class AndroidForceUpdateAddressProperty
{
    public string mSKDName;
    public string mURL;

    public AndroidForceUpdateAddressProperty( string[] items )
    {
        // Starts at 1 to skip the "#" token; a "#" line with fewer than three tokens throws here.
        int i = 1;
        mSKDName = items[i++];
        mURL = items[i++];
    }
}

public class AndroidForceUpdateAddressPropertyMgr
{
    public Dictionary<string, AndroidForceUpdateAddressProperty> propertyCfgList = new Dictionary<string, AndroidForceUpdateAddressProperty>(); 
        public AndroidForceUpdateAddressPropertyMgr(Stream stream)
    {
        //读取信息，保存到列表里面
        StreamReader file = new StreamReader(stream, Encoding.UTF8);
        string line;
        while ((line = file.ReadLine()) != null)
        {
            char[] splitChars = { ' ', '\t' };
            string[] items = line.Split(splitChars, System.StringSplitOptions.RemoveEmptyEntries);
            if (items.Length == 0)
                continue;
            if (items[0] == "#")
            {
                AndroidForceUpdateAddressProperty cfgFile = new AndroidForceUpdateAddressProperty(items);
                // The indexer overwrites, so when names repeat the last line wins.
                propertyCfgList[cfgFile.mSKDName] = cfgFile;
            }
          
        }
        file.Close();
        file.Dispose();
        // The stream is closed here, so the caller cannot reuse it afterwards.
        stream.Close();
        stream.Dispose();
    }

    public string GetURL(string sdkName)
    {
        if (propertyCfgList.ContainsKey(sdkName))
        {
            return propertyCfgList[sdkName].mURL;
        }
        // Names not found in the table give null.
        return null;
    }
}
