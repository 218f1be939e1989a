using System.IO;
using UnityEngine;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void LanguageComesFromUserCfgThenSystemThenDefault()
    {
        string resources = Host.NewFolder();
        Host.Write(resources + "/LanguageSet.txt", "English,French|English");
        Host.Write(resources + "/French/FontText.txt", "4500001\tR\u00e9seau\\nlent\n4500001\tConnexion lente\n");

        Host.NewScene(resources);
        Application.systemLanguage = SystemLanguage.German;
        Assert.Equal("English", FontTextPropertyMgr.GetLauStr());

        Host.NewScene(resources);
        Application.systemLanguage = SystemLanguage.French;
        Assert.Equal("French", FontTextPropertyMgr.GetLauStr());
        Assert.Equal("Connexion lente", FontTextPropertyMgr.GetStr(4500001));
        Assert.Null(FontTextPropertyMgr.GetStr(4509999));

        Host.NewScene(resources);
        Host.Write(MobileGameDemo.PublicInfo.ClientUserPersistentDataPath + "/user.cfg", "1\n2\n3\n4\n5\n6\n7\n8\n9\n10\n11\nEnglish\n");
        Assert.Equal("English", FontTextPropertyMgr.GetLauStr());

        // A saved language outside LanguageSet falls back to the system's.
        Host.NewScene(resources);
        Host.Write(MobileGameDemo.PublicInfo.ClientUserPersistentDataPath + "/user.cfg", "1\n2\n3\n4\n5\n6\n7\n8\n9\n10\n11\nKlingon\n");
        Assert.Equal("French", FontTextPropertyMgr.GetLauStr());
        Application.systemLanguage = SystemLanguage.English;
    }

    [Fact]
    public void MultiKeyDictionaryAddsTheInnerDictionaryOnRead()
    {
        MultiKeyDictionary<string, int, string> dic = new MultiKeyDictionary<string, int, string>();
        Assert.False(dic.ContainsKey("a", 1));
        dic["a"][1] = "x";
        Assert.True(dic.ContainsKey("a", 1));
        Assert.False(dic.ContainsKey("a", 2));
        Assert.False(dic.ContainsKey("b", 1));
        Assert.Equal("x", dic["a"][1]);
    }
}
