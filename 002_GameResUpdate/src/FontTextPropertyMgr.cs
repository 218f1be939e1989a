/*
 * Looks up display strings by numeric id for the chosen language and keeps them in a static cache
 * filled from a tab-separated text resource on first use. The language comes from the twelfth line
 * of user.cfg in the persistent data path when that line exists, otherwise from the device
 * language. Each GetLauStr call checks it against the LanguageSet list and falls back to that
 * list's default. All state is static and shared, so the first GetStr call fixes which language's
 * table stays cached.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using MobileGameDemo;

public class FontTextPropertyMgr
{
    /// <summary>
    /// Filled once on the first GetStr call and never reloaded, so changing mLanguage afterwards
    /// does not change the returned strings.
    /// </summary>
    private static Dictionary<UInt32, string> propertyCfgList;
    public static string mLanguage;
    /// <summary>
    /// Set after the first GetLauStr call so user.cfg is read only once per run, even when reading
    /// it failed.
    /// </summary>
    private static bool mCheckUserCfg;

    public static string GetLauStr()
    {
        if (!mCheckUserCfg)
        {
            mLanguage = GetSystemLanguageDeterminedDefaultLanguageStr();
            try
            {
                string userConfigFile = string.Format("{0}/{1}", PublicInfo.ClientUserPersistentDataPath, "user.cfg");
                if (File.Exists(userConfigFile))
                {
                    using (StreamReader sr = new StreamReader(userConfigFile))
                    {
                        int i = 1;
                        // i runs from 1 to 11 before the test fails, so eleven lines are skipped
                        // and the twelfth is read as the language name.
                        while (i++ < 12)
                        {
                            sr.ReadLine();
                        }
                        string strLine = sr.ReadLine();
                        // A file shorter than twelve lines leaves the device-based language in
                        // place.
                        if (strLine != null)
                        {
                            mLanguage = strLine;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Read errors are ignored: mLanguage keeps the device-based value and the flag is
            // still set.
            mCheckUserCfg = true;
        }
        // Runs on every call, so a user.cfg name that is not in the LanguageSet list, or any later
        // value of mLanguage that is not in it, is replaced by the device-based default.
        if (!IsLanguageExist(mLanguage))
        {
            mLanguage = GetSystemLanguageDeterminedDefaultLanguageStr();
        }
        return mLanguage;
    }

    public static string GetStr(UInt32 key)
    {
        if (propertyCfgList == null)
        {
            propertyCfgList = new Dictionary<uint, string>();
            string lauStr = GetLauStr();
            TextAsset assetTxt = Resources.Load(string.Format("{0}/FontText", lauStr)) as TextAsset;

            Stream memStream = new MemoryStream(assetTxt.bytes);
            StreamReader strReader = new StreamReader(memStream, System.Text.Encoding.UTF8);
            string strLine;
            while ((strLine = strReader.ReadLine()) != null)
            {
                char[] spliter = {'\t'};
                // Each line is id, tab, text; empty fields are dropped, so repeated tabs count as
                // one, and a line with no text is skipped.
                string[] strs = strLine.Split(spliter, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length > 1)
                {
                    UInt32 pStrID;
                    string pStr;
                    // The id must be a decimal number, or Convert.ToUInt32 throws.
                    pStrID = Convert.ToUInt32(strs[0]);
                    // Turns the two-character sequence backslash n in the file into a real line
                    // break.
                    pStr = strs[1].Replace("\\n", "\n");
                    // A repeated id keeps the text from its last line.
                    propertyCfgList[pStrID] = pStr;
                }
            }
            strReader.Close();
            strReader.Dispose();
            memStream.Close();
            memStream.Dispose();
        }
        if (propertyCfgList.ContainsKey(key))
        {
            return propertyCfgList[key];
        }
        // Unknown ids return null rather than throwing.
        return null;
    }

    public static string GetSystemDefaultLanguageStr()
    {
        // Any system language not handled below yields "English".
        string str = "English";
        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:
                str = "English";
                break;
            case SystemLanguage.French:
                str = "French";
                break;
            case SystemLanguage.German:
                str = "German";
                break;
            case SystemLanguage.Spanish:
                // Spanish maps to "Spain", so the LanguageSet list must use that spelling for
                // Spanish to be chosen.
                str = "Spain";
                break;

            case SystemLanguage.Turkish:
                str = "Turkish";
                break;

            case SystemLanguage.Chinese:
                str = "SimplifiedChinese";
                break;
            case SystemLanguage.Russian:
                str = "Russian";
                break;
        }
        return str;
    }
    //if not match systemLanguage, use default language
    public static string GetSystemLanguageDeterminedDefaultLanguageStr()
    {
        string defaultLanguage = GetDefaultLanguageStr();
        string systemLanguage = GetSystemDefaultLanguageStr();
        string[] strs = GetCurSupportLanguageStr();
        for (int i = 0; i < strs.Length; i++)
        {
            if (systemLanguage == strs[i])
            {
                return systemLanguage;
            }
        }
        return defaultLanguage;
    }
    public static string GetDefaultLanguageStr()
    {
        // LanguageSet has the form "supported list|default". For example, "English,French|French"
        // gives "French". Parts are not trimmed, so spaces become part of the names. The asset is
        // loaded again on every call.
        string str = (Resources.Load("LanguageSet") as TextAsset).text;
        string[] strs = str.Split('|');
        return strs[1];
    }
    public static string[] GetCurSupportLanguageStr()
    {
        string str = (Resources.Load("LanguageSet") as TextAsset).text;
        string[] strs = str.Split('|');
        // For the same example this returns ["English", "French"].
        return strs[0].Split(',');
    }

    public static bool IsLanguageExist(string language)
    {
        bool isExist = false;
        string[] supportedLanguage = GetCurSupportLanguageStr();
        for (int i = 0; i < supportedLanguage.Length; i++)
        {
            // The match is exact and case-sensitive, and a null language never matches.
            if (language == supportedLanguage[i])
            {
                isExist = true;
                break;
            }
        }
        return isExist;
    }
}
