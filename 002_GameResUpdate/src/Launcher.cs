/*
 * Boots the game client. Awake instantiates the "UI Root" prefab from a language-specific
 * Resources folder and shows its background and logo. Start goes straight to resource updating in
 * the editor, or otherwise calls the Android SDK's SdkInit. CBCheckUpdateFinish parses an SDK
 * result string and starts updating unless a forced update is needed. When the update manager
 * finishes, EnterClientOperationFun loads four assemblies from asset bundles and attaches the
 * client's GameManager type.
 */
using System;
using UnityEngine;
using MobileGameDemo;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using GameResUpdate;


public class Launcher : MonoBehaviour {

	private const string SDK_JAVA_CLASS = "com.obvatra.sdkconnector.Connector";  //sdk类名

    public  static  GameObject  GetPrefab( string name)
    {
        // The path is "<GetLauStr()>/<name>", so "UI Root" loads from the current language folder.
        // The as-cast yields null if the asset is missing or is not a GameObject.
        return Resources.Load(string.Format("{0}/{1}", FontTextPropertyMgr.GetLauStr(), name)) as GameObject;
    }
	
	void Awake()
	{
        MobileGameDemo.PublicInfo.GetLauncherStrHandle = FontTextPropertyMgr.GetStr;
        
        ///////加载 ui root /////////
        GameObject Res_UIRoot = GetPrefab("UI Root");
		GameObject UIOBJ=(GameObject)GameObject.Instantiate(Res_UIRoot);
		// The clone is renamed so later GameObject.Find("UI Root") calls can locate it.
		UIOBJ.name="UI Root";
        MatchBeiJingAndLogo();
	}

    /// <summary>
    /// 将背景图和logo放在进度条上布局，用来适配不同机型的布局工作
    /// </summary>
    private void MatchBeiJingAndLogo(){
        ///适配分辨率
        GameObject fake = GameObject.Find("UI Root").transform.FindChild("BeiJingFake").gameObject;
        // FindChild searches only direct children, so both objects must sit directly under UI Root
        // or .gameObject throws.
        GameObject logo = GameObject.Find("UI Root").transform.FindChild("Logo").gameObject;
        fake.SetActive(true);
        logo.SetActive(true);
        ///////////////////////
    }

	// Use this for initialization
	public void Start () {
        iphone4Dectect();
	}
    public void iphone4Dectect()
    {
        SdkOperationFun();
      
    }
    private void MsgBoxConfirmButtonOnClick(GameObject obj){
        Application.Quit();
    }

	public void SdkOperationFun()
    {
        InitAndroidSdk();
    }

	public void GameResUpdateOperationFun(){
		// A scene object named "Launcher" must exist. The callback is set after AddComponent, so
		// it is not yet assigned while the manager's Awake runs.
		GameResUpdateMng mng = GameObject.Find ("Launcher").AddComponent<GameResUpdateMng>();

		mng.mHandleFinish = EnterClientOperationFun;
	}

	public void EnterClientOperationFun(){
		//资源检査完成,进游戏
        DontDestroyOnLoad(GameObject.Find("UI Root"));

        // The assemblies are loaded in this order, and all of them come from the update manager's
        // asset bundles.
        TextAsset protobufNetBytes = GameResUpdateMng.OpenTextWithAssetBundle("Client/GameRes/Resources/protobuf-net.bytes");
        Assembly protobuf_net = Assembly.Load(protobufNetBytes.bytes);

        TextAsset serializerBytes = GameResUpdateMng.OpenTextWithAssetBundle("Client/GameRes/Resources/ProtobufSerializer.bytes");
        Assembly ProtobufSerializer = Assembly.Load(serializerBytes.bytes);

        TextAsset msgBytes = GameResUpdateMng.OpenTextWithAssetBundle("Client/GameRes/Resources/Msg.bytes");
        Assembly msg = Assembly.Load(msgBytes.bytes);


        TextAsset clientBytes = GameResUpdateMng.OpenTextWithAssetBundle("Client/GameRes/Resources/Client.bytes");
        Assembly asm = Assembly.Load(clientBytes.bytes);
        
        Type gameManagerType = asm.GetType("MobileGameDemo.GameManager");

        GameObject.Find("GameManager").AddComponent(gameManagerType);
	}

	/// <summary>
	/// Inits the android sdk.
	/// </summary>
	private void InitAndroidSdk()
    {
        // The editor has no Android Java side, so the SDK step is skipped.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            GameResUpdateOperationFun();
            return;
        }
        
        callSdkApi ("SdkInit");

	}
   
    
    private void CBCheckUpdateFinish(string result)
    {
        Dictionary<string, string> dic = SplitStringToDic(result);
        // The dictionary indexer throws KeyNotFoundException if the SDK result lacks any of these
        // three keys.
        bool isSuccess = dic["isSuccess"] == "1";
        bool needUpdate = dic["needUpdate"] == "1";
        bool isForce = dic["isForce"] == "1";
        // For example,
        // "isSuccess#=#equal#=#1#&#and#&#needUpdate#=#equal#=#1#&#and#&#isForce#=#equal#=#0" gives
        // no forced update, so updating starts.
        if (isForce && needUpdate)    //如果强制更新，什么都不做
        {

        }
        else
        {
            GameResUpdateOperationFun();
        }
        Debug.Log("SDK检测更新完成," + (needUpdate ? "需要更新!" : "不需要更新进游戏!"));
    }

    #region android sdk操作
    public static void callSdkApi(string apiName, params object[] args)
    {
        // A new AndroidJavaClass handle is made per call and disposed by the using block.
        using (AndroidJavaClass connector = new AndroidJavaClass(SDK_JAVA_CLASS))
        {
            Debug.Log("callSdkApi " + apiName);
            connector.CallStatic(apiName, args);
        }
    } 
    public static ReturnType callSdkApi<ReturnType>(string apiName, params object[] args)
    {
        ReturnType result;
        using (AndroidJavaClass connector = new AndroidJavaClass(SDK_JAVA_CLASS))
        {
            Debug.Log("callSdkApi<ReturnType> " + apiName);
            result = connector.CallStatic<ReturnType>(apiName, args);
        }
        return result;
    }
    public static Dictionary<string, string> SplitStringToDic(string result)
    {
        Dictionary<string, string> u = new Dictionary<string, string>();
        if (result != string.Empty)
        {
            // An empty result returns an empty dictionary. Otherwise each "#&#and#&#"-separated
            // piece is one key/value pair.
            string[] allParams = result.Split(new string[] { "#&#and#&#" }, System.StringSplitOptions.None);
            foreach (string param in allParams)
            {
                string[] tmpParam = param.Split(new string[] { "#=#equal#=#" }, System.StringSplitOptions.None);
                // Pieces without exactly one "#=#equal#=#" are dropped, and a repeated key makes
                // Add throw.
                if (tmpParam.Length == 2)
                {
                    u.Add(tmpParam[0], tmpParam[1]);
                }
            }
        }
        return u;
    }

    #endregion
}
