using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Reflection;

using System;
using System.Text;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.Threading;
using System.Net;
using Random=UnityEngine.Random;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Events;


internal class UpdateWorker : MonoBehaviour
{
#if UNITY_ANDROID
    private const string PLATFORM = "android";
#elif UNITY_IPHONE
    private const string PLATFORM = "ios";
#else
    private const string PLATFORM = "pc";
#endif
    //APM url，用于收集故障日志。url为空的话不进行收集！
    private static string APM_URL = "http://apm.example/api/apm/YOUR_APM_APP_ID";
    //HTTP-DNS地址，APM域名解析失败时使用
    private static string HTTP_DNS_URL = "http://119.29.29.29/d";
    //下载辅助包时头信息的长度
    private const int DOWNLOAD_HEADER_SIZE = 4;

    private string patch_dir = "patch";
    private Dictionary<string, bool> m_failUrlDic = new Dictionary<string, bool>();//下载超过3次失败加入此记录防止重复报错

    private static readonly uint[] CRC32_TABLE = MakeCRC32Table();

    //APM日志相关
    private static Dictionary<int, bool> m_apmCodeDic = new Dictionary<int, bool>();

    //GUI模式相关
    private string m_password = "";
    private string m_passwordCRC = "";

    private GameObject m_eventSystemGo;
    private Camera m_uiCamera;
    private GameObject m_rootCanvasGo;
    private Image m_imgProgress;
    private Image m_imgCircle;
    private Text m_txtTotalDetailProgress;
    private Text m_txtTotalProgress;
    private Text m_txtProgress;
    private Text m_txtMsg;
    private Text m_txtVersion;
    private GameObject m_panelTip;
    private Button m_btnStopDownload;

    private bool m_isUsingHttps = false;//用于热更新从HTTP模式切HTTPS

    private DownloadState m_downloadState = DownloadState.WaitChoosen;//声明下载状态默认等待选择

    private WWW m_www;//资源加载器
    private string m_wwwError;//资源下载器错误
    private string m_msg;//进度信息
    private int m_totalProgress;//总进度
    private bool m_isDownloading;//是否正在下载
    private int m_downloadFilesMax;//下载的文件总数
    private int m_downloadFiles;//下载的文件索引
    private int m_downloadKBSizeMax;//下载字节总数
    private int m_downloadKBSize;//下载字节索引
    private int m_downloadingKBSize;//正在下载文件的字节数

    private bool m_debugging = false;//调试模式开启
    private bool m_debugSkipUpdate = false;//调试模式跳过跟新
    private bool m_useDebugUpdateVersion = false;//用测试跟新地址
    private int m_updateMode = 0;//强制更新模式
    private int m_needPatch = 0;

    private List<WWW> m_uiResList = new List<WWW>();//若想从此处内存清理WWW下载器加载的AB包，须调用www.assetBundle.Unload(false)

    private GameObject m_iosTipGo;
    private Button m_btnIosHelp;
    private Button m_btnCloseIosHelp;

    //提示公告栏目
    private GameObject m_tipGo;
    private Text m_txtTipDownloadSize;
    private Text m_txtTipVersion;
    private GameObject m_nextPageGo;
    private Button m_nextPage;
    private Button m_prevPage;
    private GameObject m_prevPageGo;
    private int m_logImgCnt = 0;
    private string[] m_logImgUrls = new string[50];
    private int m_currentLogImgIndex = -1;
    private Image m_logImage;
    private Text m_txtLogTitle;

    void Awake()
    {//先创建好UI摄像机和UIRoot
        m_downloadState = DownloadState.WaitChoosen;//声明下载状态默认等待选择
        Screen.sleepTimeout = -1;//屏蔽自动休眠

        m_eventSystemGo = new GameObject("EventSystem");
        m_eventSystemGo.AddComponent<StandaloneInputModule>();

        // 创建UI根节点
        m_uiCamera = new GameObject("UICamera").AddComponent<Camera>();
        //创建UI正交摄像机
        m_uiCamera.orthographic = true;
        m_uiCamera.clearFlags = CameraClearFlags.Color;
        m_uiCamera.backgroundColor = Color.black;
        m_uiCamera.nearClipPlane = -100f;
        m_uiCamera.farClipPlane = 100;
        m_uiCamera.depth = 10;

        //设置根据屏幕大小不同，改变UI根摄像机的缩放视野大小
        float ratio = 1f * Screen.width / Screen.height;
        if (ratio < 1.5f)
            m_uiCamera.orthographicSize = 15f / ratio;//UI相机缩放640/视口比例
        else
            m_uiCamera.orthographicSize = 10f;

        // 父节点 parentGo
        m_rootCanvasGo = new GameObject("UGUIRootCanvas");
        m_rootCanvasGo.layer = LayerMask.NameToLayer("UI");
        // 创建Canvas挂在父节点上，并且给定好参数
        var canvas = m_rootCanvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = m_uiCamera;
        canvas.pixelPerfect = true;
        canvas.planeDistance = 0;
        var canvasScaler = m_rootCanvasGo.AddComponent<CanvasScaler>();
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasScaler.referenceResolution = new Vector2(960, 640);
        canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
        m_rootCanvasGo.AddComponent<GraphicRaycaster>();//检测射线
    }

    void Start()
    {
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        WWW www = null;
        AssetBundle ab = null;
        UnityEngine.Object go;
        //***********开始准备UI资源进行加载UI资源**********
        www = BeginLoadResource("Atlas/UpdateWorkerBg.assetbundle");
        m_uiResList.Add(www);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
            SendLogServer(ApmCode.LoadUiAssetError, www.error);
        ab = www.assetBundle;
        www = BeginLoadResource("UI/Update/PanelUpdateBg.assetbundle");
        m_uiResList.Add(www);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
            SendLogServer(ApmCode.LoadUiAssetError, www.error);
        go = www.assetBundle.LoadAsset("PanelUpdateBg");//PanelUpdateBg是背景图，在此加载了背景的预设 之后要实例化
        if (go)
        {
            var insGo = Instantiate(go) as GameObject;
            if (insGo)
                insGo.transform.SetParent(m_rootCanvasGo.transform, false);//使此预设作为父节点放入UI图层下
            else
                SendLogServer(ApmCode.LoadUiAssetError, "PanelUpdateBg 实例化失败");
        }
        yield return 0;

        /********load  GameDefine.txt  ***/
        yield return m_www = BeginLoadFromApp(UpdateWorker.InfoDir + "GameDefine.txt");
        while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
            yield return null;
        //文件读取完毕后开始读取其中内容，存进Global.Dic中
        var gameDefineDic = ReadSimpleConfig();
        if (gameDefineDic == null)
            SendLogServer(ApmCode.LoadGameDefineError, m_wwwError);

        Global.Dic["UpdateUrl"] = TryGetValue(gameDefineDic, "UpdateUrl");
        Global.appVersion = TryGetValue(gameDefineDic, "Version");
        Global.Dic["LocalBigVersion"] = TryGetValue(gameDefineDic, "BigVersion");
        Global.gameDefineServerlistUrl = TryGetValue(gameDefineDic, "ServerlistUrl");
        Global.Dic["GameDefineIdentifer"] = TryGetValue(gameDefineDic, "Identifer");
        Global.Dic["GameDefineSDKName"] = TryGetValue(gameDefineDic, "SDKName");
        Global.Dic["GameDefineLang"] = TryGetValue(gameDefineDic, "Lang");
        Global.Dic["GameDefineIsSmallPkg"] = TryGetValue(gameDefineDic, "IsSmallPkg");
        Global.Dic["LocalSmallVersion"] = TryGetValue(gameDefineDic, "SmallVersion");
        Global.Dic["IsGpPkg"] = TryGetValue(gameDefineDic, "IsGpPkg");
        if (!string.IsNullOrEmpty(TryGetValue(gameDefineDic, "ApmUrl")))
            APM_URL = TryGetValue(gameDefineDic, "ApmUrl");
        if (!string.IsNullOrEmpty(TryGetValue(gameDefineDic, "HttpDnsUrl")))
            HTTP_DNS_URL = TryGetValue(gameDefineDic, "HttpDnsUrl");

        LogDebug("更新地址:" + Global.Dic["UpdateUrl"]);
        LogDebug("包内版本号:" + Global.appVersion);
        LogDebug("包内大包版本号:" + Global.Dic["LocalBigVersion"]);
        LogDebug("服务器列表地址:" + Global.gameDefineServerlistUrl);
        LogDebug("版本内小版本表地址:" + Global.Dic["LocalSmallVersion"]);
        /********load  AppVersion.txt  ***/
        if (SdExists(InfoDir + "AppVersion.txt"))
        {
            yield return m_www = BeginLoadFromSd(InfoDir + "AppVersion.txt");//SD卡中的版本信息
            while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
                yield return null;
            var resVersionDic = ReadSimpleConfig();
            if (resVersionDic == null || resVersionDic.Count == 0)
            {
                SendLogServer(ApmCode.LoadAppVersionError, m_wwwError);
                yield break;//正常关闭协程
            }

            var ver = TryGetValue(resVersionDic, "Version");
            Global.Dic["SdAppVersion"] = ver;
            LogDebug("资源版本版本号:" + ver);

            if ((string.IsNullOrEmpty(ver) || ver != Global.appVersion) && Global.Dic["GameDefineIsSmallPkg"].ToString() == "0")
            {
                SdClear();
            }
        }
        else
        {
            LogDebug("资源版本版本号:首次打开");
            SdClear();
        }
        /********load SD卡CurrentVersion.txt  ***/
        if (SdExists(InfoDir + "CurrentVersion.txt"))
        {
            yield return m_www = BeginLoadFromSd(InfoDir + "CurrentVersion.txt");//记录当前版本数据文件 更新成功后新的版本号就保存在这里
            while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
                yield return null;
            var curVersionDic = ReadSimpleConfig();
            if (curVersionDic == null || curVersionDic.Count == 0)
            {
                SendLogServer(ApmCode.LoadCurrentVersionError, m_wwwError);
                yield break;
            }
            Global.currentVersion = TryGetValue(curVersionDic, "Version");
            LogDebug("当前版本号:" + Global.currentVersion);
        }
        else
        {
            Global.currentVersion = Global.appVersion;
            LogDebug("当前版本号:首次打开," + Global.currentVersion);
        }
        /********load  CurrentSmallVersion.txt  ***/
        if (SdExists(InfoDir + "CurrentSmallVersion.txt"))
        {
            yield return m_www = BeginLoadFromSd(InfoDir + "CurrentSmallVersion.txt");
            while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
                yield return null;
            var curSmallVersionDic = ReadSimpleConfig();
            if (curSmallVersionDic == null || curSmallVersionDic.Count == 0)
            {
                SendLogServer(ApmCode.LoadCurrentVersionError, m_wwwError);
                yield break;
            }
            Global.Dic["currentSmallVersion"] = TryGetValue(curSmallVersionDic, "SmallVersion");
            LogDebug("当前小版本号:" + Global.Dic["currentSmallVersion"]);
        }
        else
        {
            Global.Dic["currentSmallVersion"] = "0";
            LogDebug("当前小版本号:首次打开," + Global.Dic["currentSmallVersion"]);
        }
        /********load  SD卡 防止删除资源后无法增量更新 FileList.txt  ***/
        var outsideDic = new Dictionary<string, string>();
        if (SdExists(InfoDir + "FileList.txt"))
        {
            yield return m_www = BeginLoadFromSd(InfoDir + "FileList.txt");
        }
        else
        {
            yield return m_www = BeginLoadFromApp(InfoDir + "FileList.txt");
        }
        while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
            yield return null;
        Global.Dic["LocalVersionDic"] = ReadSimpleConfig(outsideDic);//记录当前的FileList
        Global.Dic["OutsideDic"] = outsideDic;
        if (Global.Dic["LocalVersionDic"] == null)
            SendLogServer(ApmCode.LoadWwwFileListError, m_wwwError);
        /********load  FileSize.txt  ***/
        if (SdExists(InfoDir + "FileSize.txt"))
        {
            yield return m_www = BeginLoadFromSd(InfoDir + "FileSize.txt");
        }
        else
        {
            yield return m_www = BeginLoadFromApp(InfoDir + "FileSize.txt");
        }
        while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
            yield return null;
        Global.Dic["LocalFileSizeDic"] = ReadSimpleConfig();//记录了每个文件的大小的表
        if (Global.Dic["LocalFileSizeDic"] == null)
            SendLogServer(ApmCode.LoadLocalFileSizeError, m_wwwError);

        //***********装载更新界面**********
        www = BeginLoadResource("Atlas/UpdateWorker.assetbundle");
        m_uiResList.Add(www);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
            SendLogServer(ApmCode.LogicException, www.error);
        ab = www.assetBundle;
        www = BeginLoadResource("AtlasAlpha/UpdateWorker_a.assetbundle");
        m_uiResList.Add(www);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
            SendLogServer(ApmCode.LogicException, www.error);
        var alphaTex = www.assetBundle.mainAsset as Texture2D;
        www = BeginLoadResource("Shader/SpriteETC.assetbundle");
        m_uiResList.Add(www);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
            SendLogServer(ApmCode.LogicException, www.error);
        var etcShader = www.assetBundle.mainAsset as Shader;
        www = BeginLoadResource("Font/Normal.assetbundle", true);
        m_uiResList.Add(www);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
            SendLogServer(ApmCode.LogicException, www.error);
        ab = www.assetBundle;
        if (!ab)
            LogDebug("消除警告用");
        www = BeginLoadResource("UI/Update/PanelUpdate.assetbundle");
        m_uiResList.Add(www);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
            SendLogServer(ApmCode.LogicException, www.error);
        go = www.assetBundle.LoadAsset("PanelUpdate");//PanelUpdate是更新界面的图层
        if (go)
        {
            var insGo = Instantiate(go) as GameObject;//实例化
            if (insGo)
            {
                var tran = insGo.transform;
                try
                {
                    //***********寻找以下界面物体**********
                    DealImageEtc(insGo, etcShader, alphaTex);
                    tran.SetParent(m_rootCanvasGo.transform, false);//使insGo作为m_rootCanvasGo的child
                    m_imgProgress = tran.Find("imgPgBar/imgProgress").GetComponent<Image>();//加载面板的进度条
                    m_imgCircle = tran.Find("imgCircle").GetComponent<Image>();//转圈圈
                    m_txtProgress = tran.Find("imgPgBar/txtProgress").GetComponent<Text>();
                    m_txtMsg = tran.Find("txtMsg").GetComponent<Text>();
                    m_txtTotalProgress = tran.Find("txtTotalProgress").GetComponent<Text>();
                    m_txtTotalDetailProgress = tran.Find("txtTotalDetailProgress").GetComponent<Text>();
                    m_txtVersion = tran.Find("txtVersion").GetComponent<Text>();
                    m_panelTip = tran.Find("PanelTip").gameObject;
                    m_logImage = tran.Find("PanelTip/background/ActivityImg").GetComponent<Image>();
                    m_txtLogTitle = tran.Find("PanelTip/background/Title/Text").GetComponent<Text>();
                }
                catch (Exception e)
                {
                    SendLogServer(ApmCode.LogicException, e.StackTrace);
                }

                try
                {
                    m_iosTipGo = tran.Find("PanelTip/background/ios/iosTip").gameObject;
                    m_btnIosHelp = tran.Find("PanelTip/background/ios/btnIosUpdateTips").GetComponent<Button>();
                    m_btnCloseIosHelp = tran.Find("PanelTip/background/ios/iosTip/Button").GetComponent<Button>();
                    m_btnCloseIosHelp.onClick.AddListener(() => { m_iosTipGo.SetActive(false); });
                    m_btnIosHelp.onClick.AddListener(() => { m_iosTipGo.SetActive(true); });

                    m_tipGo = tran.Find("PanelTip/background/info").gameObject;
                    m_txtTipVersion = tran.Find("PanelTip/background/info/Version/Val").GetComponent<Text>();
                    m_txtTipDownloadSize = tran.Find("PanelTip/background/info/Length/Val").GetComponent<Text>();
                    m_nextPageGo = tran.Find("PanelTip/PageChanger/Next").gameObject;
                    m_prevPageGo = tran.Find("PanelTip/PageChanger/Prev").gameObject;
                    m_nextPage = m_nextPageGo.GetComponent<Button>();
                    m_prevPage = m_prevPageGo.GetComponent<Button>();
                    m_nextPage.onClick.AddListener(()=> {
                        if (m_currentLogImgIndex < (m_logImgCnt - 1))
                        {
                            m_currentLogImgIndex++;
                            ShowUpdateLogImg(m_currentLogImgIndex);
                        }
                    });
                    m_prevPage.onClick.AddListener(() => {
                        if (m_currentLogImgIndex >= 0)
                        {
                            m_currentLogImgIndex--;
                            ShowUpdateLogImg(m_currentLogImgIndex);
                        }
                    });
                }
                catch (Exception e)
                {
                    SendLogServer(ApmCode.LogicException, e.StackTrace);
                }

                m_btnStopDownload = tran.Find("btnStopDownload").GetComponent<Button>();
                if (m_btnStopDownload)
                {
                    m_btnStopDownload.gameObject.SetActive(false);
                    m_btnStopDownload.onClick.AddListener(() =>
                    {
                        m_btnStopDownload.gameObject.SetActive(false);
                        LogUser("用户终止下载");
                        if (m_www != null)
                        {
                            m_www.Dispose();
                            m_www = null;
                        }
                    });
                }
            }
            else
                SendLogServer(ApmCode.LogicException, "PanelUpdate 实例化失败");
        }
        else
            SendLogServer(ApmCode.LogicException, "PanelUpdate 为空");

        if (m_txtVersion)
            m_txtVersion.text = "当前版本：" + Global.currentVersion;

        for (int i = 0; i < m_uiResList.Count; i++)
        {
            m_uiResList[i].assetBundle.Unload(false);
            m_uiResList[i].Dispose();
        }
        //***********开始检查服务器版本**********
        m_uiResList.Clear();
        //五指或同时按下A、D、G激活调试模式，一般用不到
        if (Input.touchCount >= 5 || (Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.D) && Input.GetKey(KeyCode.G)))
            m_debugging = true;
        else
            StartCoroutine(BeginCheckServerVersion());
    }

    /// <summary>
    /// 开始联机检查服务器版本
    /// </summary>
    /// <returns></returns>
    IEnumerator BeginCheckServerVersion()
    {
        var updateUrl = Global.Dic["UpdateUrl"].ToString();//从内存中取到查询服务器的URl

        if (m_debugSkipUpdate || string.IsNullOrEmpty(updateUrl))
        {
            Global.Dic["ServerVersion"] = Global.currentVersion;
            Global.Dic["ServerBigVersion"] = Global.Dic["LocalBigVersion"];
            Global.Dic["ServerSmallVersion"] = "0";
            Global.Dic["ServerVersionPatch"] = string.Empty;
            Global.Dic["UpdateMode"] = string.Empty;
        }
        else
        {
            Dictionary<string, string> versionDic = null;
            LogUser("检查版本更新...");

            var enumerator = BeginSafeDownload(updateUrl + (m_useDebugUpdateVersion ? "VersionTest.txt?id=" : "Version.txt?id=") + GetTimeStamp(), ReadSimpleConfig, ApmCode.LoadVersionError);
            while (versionDic == null)
            {
                enumerator.MoveNext();
                versionDic = enumerator.Current as Dictionary<string, string>;
                yield return null;
            }

            Global.Dic["ServerVersion"] = TryGetValue(versionDic, "Version");
            Global.Dic["ServerBigVersion"] = TryGetValue(versionDic, "BigVersion");
            Global.Dic["iOSUpdateAddress"] = TryGetValue(versionDic, "iOSUpdateAddress");
            Global.Dic["googleEnAddress"] = TryGetValue(versionDic, "googleEnAddress");
            Global.Dic["ServerSmallVersion"] = TryGetValue(versionDic, "SmallVersion");
            Global.Dic["ServerVersionPatch"] = TryGetValue(versionDic, "PatchVersion");
            Global.Dic["UpdateMode"] = TryGetValue(versionDic, "UpdateMode");

            m_isUsingHttps = !string.IsNullOrEmpty(TryGetValue(versionDic, "UsingHttpsRes")) && TryGetValue(versionDic, "UsingHttpsRes") == "1";

        }
        LogDebug("最新版本号：" + Global.Dic["ServerVersion"]);
        LogDebug("最新大包版本号：" + Global.Dic["ServerBigVersion"]);
        LogDebug("大包资源号：" + Global.Dic["ServerVersionPatch"]);

        var serverlistDic = new Dictionary<string, string>();
        Dictionary<string, string> versionCheckDic = null;
        if (string.IsNullOrEmpty(updateUrl))
            versionCheckDic = new Dictionary<string, string>();
        else
        {
            var enumerator = BeginSafeDownload(updateUrl + "VersionCheckDic.txt?id=" + GetTimeStamp(), ReadSimpleConfig, ApmCode.LoadVersionCheckError, null, serverlistDic);
            while (versionCheckDic == null)
            {
                enumerator.MoveNext();
                versionCheckDic = enumerator.Current as Dictionary<string, string>;
                yield return null;
            }
        }

        Global.Dic["VersionCheckDic"] = versionCheckDic;
        Global.Dic["VersionCheckServerlistDic"] = serverlistDic;
        Global.Dic["UsingHttpsRes"] = m_isUsingHttps ? "1" : "0";

        //如果版本在验证列表中，使用匹配对应大版本的小版本号
        if (!m_useDebugUpdateVersion && !m_debugSkipUpdate)
        {
            if (versionCheckDic.ContainsKey(Global.appVersion) && !string.IsNullOrEmpty(versionCheckDic[Global.appVersion]))
            {
                Global.Dic["ServerVersion"] = versionCheckDic[Global.appVersion];
                Global.Dic["ServerBigVersion"] = Global.Dic["LocalBigVersion"];
                Global.Dic["ServerSmallVersion"] = "0";
                Global.Dic["ServerVersionPatch"] = versionCheckDic[Global.appVersion];
                LogDebug("VersionCheckDic匹配：包内" + Global.appVersion + "-->" + versionCheckDic[Global.appVersion]);
            }
            else if ((Version.TryParse(Global.appVersion, out Version appVer) && Version.TryParse(Global.Dic["ServerVersion"].ToString(), out Version serverVer)
                ? appVer.CompareTo(serverVer) : Global.appVersion.CompareTo(Global.Dic["ServerVersion"])) > 0)//非验证版本却大版本更新回滚
            {
                Global.Dic["ServerVersion"] = Global.currentVersion;
                Global.Dic["ServerBigVersion"] = Global.Dic["LocalBigVersion"];
                Global.Dic["ServerSmallVersion"] = "0";
                LogDebug("包内版本号大于最新版本号：ServerVersion改为" + Global.currentVersion);
            }
        }

        if (NeedUpdate())
        {
            var serverVersion = Global.Dic["ServerVersion"].ToString();//获取内存中存的当前最新服务器版本号
            var outsideDic = new Dictionary<string, string>();
            Dictionary<string, string> svrFileListDic = null;
            string serverSmallVersion = "";
            string currentSmallVersion = "";

            var updateFileListURL = updateUrl + serverVersion + "/" + UpdateWorker.InfoDir + "FileList.txt";
            var updateFileSizeURL = updateUrl + serverVersion + "/" + UpdateWorker.InfoDir + "FileSize.txt";

            if (Global.Dic.ContainsKey("ServerSmallVersion") && !string.IsNullOrEmpty(Global.Dic["ServerSmallVersion"].ToString())
                && Global.Dic.ContainsKey("currentSmallVersion"))
            {
                serverSmallVersion = Global.Dic["ServerSmallVersion"].ToString();
                currentSmallVersion = Global.Dic["currentSmallVersion"].ToString();
                if (serverSmallVersion != currentSmallVersion)
                {
                    updateFileListURL = updateFileListURL + "?id=" + GetTimeStamp();
                    updateFileSizeURL = updateFileSizeURL + "?id=" + GetTimeStamp();
                }
            }
            //获取具体服务器版本中的FileList和FileSize的地址，用于比较之后的热更项目
            var enumerator = BeginSafeDownload(updateFileListURL, ReadSimpleConfig, ApmCode.LoadForceUpdateVersionError, null, outsideDic);
            while (svrFileListDic == null)
            {
                enumerator.MoveNext();
                svrFileListDic = enumerator.Current as Dictionary<string, string>;
                yield return null;
            }

            Global.Dic["ServerVersionDic"] = svrFileListDic;
            Global.Dic["OutsideDic"] = outsideDic;

            Dictionary<string, string> fileSizeDic = null;
            enumerator = BeginSafeDownload(updateFileSizeURL, ReadSimpleConfig, ApmCode.LoadForceUpdateFileSizeError);
            while (fileSizeDic == null)
            {
                enumerator.MoveNext();
                fileSizeDic = enumerator.Current as Dictionary<string, string>;
                yield return null;
            }
            Global.Dic["ServerFileSizeDic"] = fileSizeDic;
        }
        else
        {
            Global.Dic["ServerVersionDic"] = Global.Dic["LocalVersionDic"];
            Global.Dic["ServerFileSizeDic"] = Global.Dic["LocalFileSizeDic"];
        }
        FnSdkCheckUpdate();
    }

    /// <summary>
    /// 开始客户端
    /// </summary>
    void BeginClient()
    {
        StartCoroutine(DllClientStart());
    }

    /// <summary>
    /// 需要更新
    /// </summary>
    /// <returns></returns>
    bool NeedUpdate()
    {
        var serverVersion = Global.Dic["ServerVersion"].ToString();
        var serverSmallVersion = Global.Dic["ServerSmallVersion"].ToString();
        var currentSmallVersion = Global.Dic["currentSmallVersion"].ToString();

        if (serverVersion.EndsWith("999"))
            return true;
        else if (NeedPackageUpdate())//大包更新优先于小包
            return false;
        //大版本不相等，需要下载；服务器版本存在，且自己的大版本相等，且服务器的小版本存在，需要下载
        else
            return ((Global.currentVersion != serverVersion) || ((!string.IsNullOrEmpty(serverSmallVersion)) && (Global.currentVersion == serverVersion) && (currentSmallVersion != serverSmallVersion))) && (!string.IsNullOrEmpty(serverVersion)) || IsSmallPkgNotUpdated();
    }

    /// <summary>
    /// 是否需要更新大包
    /// </summary>
    /// <returns></returns>
    bool NeedPackageUpdate()
    {
        var localVersion = Global.Dic["LocalBigVersion"].ToString();
        var serverVersion = Global.Dic["ServerBigVersion"].ToString();
        return !string.IsNullOrEmpty(localVersion) && !string.IsNullOrEmpty(serverVersion) && (localVersion != serverVersion);
    }

    /// <summary>
    /// serverVersionDic 内容为空时使用内存中的服务器文件列表
    /// </summary>
    /// <returns></returns>
    IEnumerator ResourceCheckUpdate(Dictionary<string, string> serverVersionDic = null)
    {
        m_totalProgress = 0;
        //服务器游戏版本
        var updateUrl = Global.Dic["UpdateUrl"].ToString();//获取内存中的查询网址
        var localVersionDic = Global.Dic["LocalVersionDic"] as Dictionary<string, string>;//本地文件列表
        //外联文件列表
        var localOutsideDic = Global.Dic.ContainsKey("OutsideDic") ? (Global.Dic["OutsideDic"] as Dictionary<string, string>) : null;
        var serverVersion = Global.Dic["ServerVersion"].ToString();
        var serverSmallVersion = Global.Dic["ServerSmallVersion"].ToString();
        var serverVersionPatch = Global.Dic["ServerVersionPatch"].ToString();

        Dictionary<string, string> fileListDic = null;
        if (serverVersionDic == null)
            serverVersionDic = Global.Dic["ServerVersionDic"] as Dictionary<string, string>;//服务器的文件列表
        
        try//创建Info文件夹并将内容用WriteAllText写成txt文件存在该文件夹内
        {
            SdCreateDirectory(InfoDir);//创建SD卡InfoDir文件夹
            File.WriteAllText(SdRootPath + InfoDir + "AppVersion.txt", "Version=" + Global.appVersion);
        }
        catch (Exception e)
        {
            SendLogServerUnique(ApmCode.WriteResVersionError, e.Message);
        }

        // 项目热更总流程： 确定开始更新-->获取需更新文件-->下载至Download文件夹-->更新信息写入Info文件夹后复制至Resources文件夹中
        if (NeedUpdate())
        {
            m_totalProgress = 8;
            Dictionary<string, string> serverFileSizeDic = null;//服务器文件尺寸
            if (!Global.Dic.ContainsKey("ServerFileSizeDic"))//判断内存中是否包含服务器的文件尺寸字典项
            {//没有的话，下载并读取服务器FileSize文件的内容存到serverFileSizeDic字典内
                var sizeEnumerator = BeginSafeDownload(updateUrl + serverVersion + "/" + InfoDir + "FileSize.txt", ReadSimpleConfig, ApmCode.LoadForceUpdateFileSizeError);
                while (serverFileSizeDic == null)
                {
                    sizeEnumerator.MoveNext();
                    serverFileSizeDic = sizeEnumerator.Current as Dictionary<string, string>;
                    yield return null;
                }
                Global.Dic["ServerFileSizeDic"] = serverFileSizeDic;
            }
            else
            {//包含的话直接拿出来存进字典即可
                serverFileSizeDic = Global.Dic["ServerFileSizeDic"] as Dictionary<string, string>;
            }

            m_totalProgress = 9;
            int fileSize = 0;
            if (Global.Dic.ContainsKey("UpdateMode") && !string.IsNullOrEmpty(Global.Dic["UpdateMode"].ToString()))
                m_updateMode = int.Parse(Global.Dic["UpdateMode"].ToString());
            if (m_updateMode == 1 && IsSmallPkgNotUpdated())
            {
                m_needPatch = 1;
                var listEnumerator = BeginSafeDownload(updateUrl + serverVersionPatch + "/" + patch_dir + "/" + InfoDir + "FileList.txt?id=" + GetTimeStamp(), ReadSimpleConfig, ApmCode.LoadForceUpdateFileSizeError);//补丁文件清单
                while (fileListDic == null)
                {
                    listEnumerator.MoveNext();
                    fileListDic = listEnumerator.Current as Dictionary<string, string>;
                    yield return null;
                }
                Dictionary<string, string> patchMetaDic = null;
                var metaEnumerator = BeginSafeDownload(updateUrl + serverVersionPatch + "/" + patch_dir + "/meta.txt?id=" + GetTimeStamp(), ReadSimpleConfig, ApmCode.LoadForceUpdateFileSizeError);
                while (patchMetaDic == null)
                {
                    metaEnumerator.MoveNext();
                    patchMetaDic = metaEnumerator.Current as Dictionary<string, string>;
                    yield return null;
                }
                fileSize = int.Parse(patchMetaDic["Length"]);

                foreach (var item in fileListDic)
                    localVersionDic[item.Key] = item.Value;
            }
            
            var downFiles = new List<string>();
            var notInLocalFiles = new List<string>();

            //迭代比较服务器的FileList和内存中的FileList，若条目不同，则加入待整合列表，Download中没有正确文件的加入downFiles列表
            foreach (var item in serverVersionDic)//ServerVersionDic
            {
                if (localOutsideDic != null && localOutsideDic.ContainsKey(item.Key))//跳过外联文件
                    continue;

                var localCrc = localVersionDic.ContainsKey(item.Key) ? localVersionDic[item.Key] : null;
                if (localCrc != item.Value)//对比服务器与本地
                {
                    notInLocalFiles.Add(item.Key);//加入Resources待复制列表
                    if (!SdExists(DownloadDir + item.Key) || CRC32String(File.ReadAllBytes(SdRootPath + DownloadDir + item.Key)) != item.Value)//比对Download下的文件资源
                        downFiles.Add(item.Key);//下载文件夹中没有正确的文件，需要下载
                }
            }
            m_totalProgress = 10;
            int downloadSize = 0;//需下载资源的总大小

            for (int i = 0; i < downFiles.Count; i++)
            {
                int size = 0;
                if (serverFileSizeDic.ContainsKey(downFiles[i]))
                    int.TryParse(serverFileSizeDic[downFiles[i]], out size);
                downloadSize += size;
            }
            downloadSize += fileSize;

            float sizeToPrint = Mathf.Max(1, downloadSize / 1024);
            string unit = "KB";
            if (sizeToPrint >= 1024)
            {
                sizeToPrint = sizeToPrint / 1024;
                unit = "MB";
            }

            if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork && IsSmallPkgNotUpdated())//小包且使用wifi更新，直接更新
            {
                LogDebug("小包且第一次通过wifi下载资源，开始更新");
                m_downloadState = DownloadState.AgreeDownload;
                m_panelTip.SetActive(false);
            }
            else if (downloadSize > 2 * 1024 * 1024)//资源大于2M时显示提示框
            {
                LogUser("获取更新日志");
                m_www = BeginDownload(updateUrl + serverVersion + "/UpdateLog.txt?id=" + GetTimeStamp());
                yield return m_www;
                while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
                    yield return null;
                string updateLog = "";
                if(m_www.assetBundle != null && m_www.assetBundle.mainAsset is TextAsset)
                    updateLog = (m_www.assetBundle.mainAsset as TextAsset).text;
                else if (!string.IsNullOrEmpty(m_www.text))
                    updateLog = m_www.text;
                if (m_www.assetBundle != null)
                {
                    m_www.assetBundle.Unload(false);
                }
                m_www.Dispose();
                m_www = null;

                updateLog = ParseUpdateLog(updateLog);
                if (m_logImgCnt > 0)
                {
                    m_tipGo.SetActive(true);
                    ShowUpdateLogImg();
                }

                LogUser("确认下载");
                //公告中有xml格式的“smallpkgtip”标签则表示此补丁为小包才需显示的信息，大包直接忽略
                var smallpkgtipRegs = new Regex("<smallpkgtip>(.*)</smallpkgtip>", RegexOptions.Singleline);
                var smallpkgtipMatch = smallpkgtipRegs.Match(updateLog);
                if(smallpkgtipMatch.Success == true && IsSmallPkgNotUpdated() == true)
                    updateLog = smallpkgtipMatch.Groups[1].Value;
                updateLog = smallpkgtipRegs.Replace(updateLog, "");

                m_txtTipDownloadSize.text = sizeToPrint.ToString("0.##") + unit;
                m_txtTipVersion.text = serverVersion;

                ShowTipPanel(updateLog, () =>
                {
                    m_downloadState = DownloadState.AgreeDownload;
                    m_panelTip.SetActive(false);
                }, () =>
                {
                    m_downloadState = DownloadState.DenyDownload;
                    m_panelTip.SetActive(false);
                });
                while (m_downloadState == DownloadState.WaitChoosen)
                    yield return null;

                //不确认下载游戏关闭
                if (m_downloadState == DownloadState.DenyDownload)
                {
                    LogUser("用户取消下载");
                    Application.Quit();
                    yield break;
                }
            }
            else
            {
                LogDebug("更新包小于1024K，开始静默更新");
                m_downloadState = DownloadState.AgreeDownload;
            }
            //开始下载资源
            LogUser("开始下载...");
            if (m_btnStopDownload != null)
            {
                m_btnStopDownload.gameObject.SetActive(true);
            }
            m_isDownloading = true;//下载游戏资源
            m_downloadKBSizeMax = downloadSize / 1024;//需下载kb数即更新包的大小
            m_totalProgress = 10;
            m_downloadKBSize = 0;
            m_downloadFiles = 0;
            m_downloadFilesMax = downFiles.Count;
            LogDebug("待下载数量:" + m_downloadFilesMax);

            if (m_needPatch == 1)
            {
                byte[] dat = null;
                var patchEnumerator = BeginSafeDownload(updateUrl + serverVersionPatch + "/" + patch_dir + "/" + serverVersionPatch + ".dat", this.ReadBytes, ApmCode.LoadForceResourceUpdateError);
                m_downloadFilesMax += 1;
                m_downloadingKBSize = fileSize / 1024;
                while (dat == null)
                {
                    patchEnumerator.MoveNext();
                    dat = patchEnumerator.Current as byte[];
                    yield return null;
                }
                ReceiveData(dat, dat.Length);
                foreach (var item in Directory.GetFiles(SdRootPath + DownloadDir, "*", SearchOption.AllDirectories))
                {
                    var path = item.Replace(SdRootPath + DownloadDir, "");
                    if (!notInLocalFiles.Contains(path))
                        notInLocalFiles.Add(path);
                }
                m_downloadFiles += 1;
                m_downloadKBSize += fileSize / 1024;
            }

            for (int i = 0; i < downFiles.Count; i++)
            {
                if (serverFileSizeDic.ContainsKey(downFiles[i]))
                    int.TryParse(serverFileSizeDic[downFiles[i]], out m_downloadingKBSize);
                m_downloadingKBSize = m_downloadingKBSize / 1024;

                //如果本地download文件夹中的文件和服务器不同的话
                byte[] bytes = null;
                var fileEnumerator = BeginSafeDownload(updateUrl + serverVersion + "/" + downFiles[i], ReadBytes, ApmCode.LoadForceResourceUpdateError, serverVersionDic[downFiles[i]]);
                while (bytes == null)
                {
                    fileEnumerator.MoveNext();
                    bytes = fileEnumerator.Current as byte[];
                    yield return null;
                }

                //从服务器下载的目标文件先保存到下载文件夹
                SdSaveFile(DownloadDir + downFiles[i], bytes);
                m_downloadFiles++;
                int size = 0;
                if (serverFileSizeDic.ContainsKey(downFiles[i]))
                    int.TryParse(serverFileSizeDic[downFiles[i]], out size);
                m_downloadKBSize += size / 1024;
            }
            m_totalProgress = 98;
            if (m_btnStopDownload != null)
            {
                m_btnStopDownload.gameObject.SetActive(false);
            }
            m_downloadingKBSize = 0;
            m_isDownloading = false;
            LogUser("下载完毕");

            //***********暂存到下载文件夹后移动资源至Resources，生成新信息**********
            LogUser("整合资源");
            try
            {
                for (int i = 0; i < notInLocalFiles.Count; i++)
                {
                    var sourceFile = SdRootPath + DownloadDir + notInLocalFiles[i];//要移动的资源地址
                    var destFile = SdRootPath + ResDir + notInLocalFiles[i];//SD卡中Resource的地址
                    SdCreateDirectory(ResDir + notInLocalFiles[i]);

                    if (File.Exists(sourceFile))//Download资源文件夹是否存在此文件
                    {
                        File.Copy(sourceFile, destFile, true);//文件覆盖复制
                        LogDebug("资源整合", "拷贝" + sourceFile + "到" + destFile);
                    }
                    else
                    {
                        LogDebug("资源不存在", sourceFile);
                    }
                }
            }
            catch (Exception e)
            {
                SendLogServerUnique(ApmCode.ResourceIntegrationError, e.Message);
                LogError("整合资源失败", e.Message);
                yield break;
            }
            //写入和记录本次更新的所有的文件的地址到FileList.txt
            LogUser("保存文件列表", SdRootPath + InfoDir + "FileList.txt");
            var fileList = new StringBuilder();
            foreach (var item in serverVersionDic)
            {//标记外链文件
                if (localOutsideDic.ContainsKey(item.Key))
                    fileList.AppendLine(item.Key + "=" + item.Value + "=outside");
                else
                    fileList.AppendLine(item.Key + "=" + item.Value);
            }
            var fileSizeList = new StringBuilder();
            foreach (var item in serverFileSizeDic)
            {
                fileSizeList.AppendLine(item.Key + "=" + item.Value);
            }
            try
            {
                File.WriteAllText(SdRootPath + InfoDir + "FileList.txt", fileList.ToString());
                File.WriteAllText(SdRootPath + InfoDir + "FileSize.txt", fileSizeList.ToString());
                
                //写入CurrentVersion.txt并且用服务器列表的版本系统版本号
                LogUser("保存版本号", serverVersion);
                Global.currentVersion = serverVersion;
                Global.Dic["currentSmallVersion"] = serverSmallVersion;
                File.WriteAllText(SdRootPath + InfoDir + "CurrentVersion.txt", "Version=" + serverVersion);
                File.WriteAllText(SdRootPath + InfoDir + "CurrentSmallVersion.txt", "SmallVersion=" + serverSmallVersion);
            }
            catch (Exception e)
            {
                SendLogServerUnique(ApmCode.WriteFileListError, e.Message);
            }
            try
            {
                LogUser("删除临时下载目录");
                SdDeleteDirectory(DownloadDir);
                foreach (var item in localVersionDic.Keys)
                {
                    //本地的资源存在而服务器资源不存在则删除
                    if (!serverVersionDic.ContainsKey(item) && SdExists(ResDir + item))
                    {
                        File.Delete(SdRootPath + ResDir + item);
                        LogDebug("删除过期资源", SdRootPath + ResDir + item);
                    }
                }
            }
            catch (Exception e)
            {
                SendLogServerUnique(ApmCode.DeleteDirectoryError, e.Message);
            }

            //更新内存中记录的版本列表
            Global.Dic["LocalVersionDic"] = new Dictionary<string, string>(serverVersionDic);
            Global.Dic["LocalFileSizeDic"] = new Dictionary<string, string>(serverFileSizeDic);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer && NeedPackageUpdate())//包更新
        {
            LogUser("等待整包更新确认");
            m_www = BeginDownload(updateUrl + serverVersion + "/UpdateLog.txt?id=" + GetTimeStamp());
            yield return m_www;
            while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
                yield return null;
            string updateLog = "";
            if(m_www.assetBundle != null && m_www.assetBundle.mainAsset is TextAsset)
                updateLog = (m_www.assetBundle.mainAsset as TextAsset).text;
            else if (!string.IsNullOrEmpty(m_www.text))
                updateLog = m_www.text;
            if (m_www.assetBundle != null)
            {
                m_www.assetBundle.Unload(false);
            }
            m_www.Dispose();
            m_www = null;

            m_downloadState = DownloadState.WaitChoosen;
            var iOSUpdateAddress = "";
            if (Global.Dic.ContainsKey("iOSUpdateAddress") && Global.Dic["iOSUpdateAddress"] != null)
            {
                iOSUpdateAddress = Global.Dic["iOSUpdateAddress"].ToString();
            }
            else
            {
                LogUser("新包更新地址为空");
                yield break;
            }
            ShowTipPanel(string.Format("最新版本为{0}，点击更新前往AppStore下载\n点击更新跳转苹果商店后，若发现还是<color='#FFEC8B'>打开</color>按钮，请点击页面右下方<color='#FFEC8B'>更新</color>按钮刷新下哦！\n\n{1}", serverVersion, updateLog), () =>
            {
                Application.OpenURL(iOSUpdateAddress);
            }, null);
            while (m_downloadState == DownloadState.WaitChoosen)
                yield return null;
        }
        else if (Application.platform == RuntimePlatform.Android && NeedPackageUpdate())//包更新
        {
            LogUser("等待整包更新确认");
            m_www = BeginDownload(updateUrl + serverVersion + "/UpdateLog.txt?id=" + GetTimeStamp());
            yield return m_www;
            while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
                yield return null;
            string updateLog = "";
            if(m_www.assetBundle != null && m_www.assetBundle.mainAsset is TextAsset)
                updateLog = (m_www.assetBundle.mainAsset as TextAsset).text;
            else if (!string.IsNullOrEmpty(m_www.text))
                updateLog = m_www.text;
            if (m_www.assetBundle != null)
            {
                m_www.assetBundle.Unload(false);
            }
            m_www.Dispose();
            m_www = null;

            m_downloadState = DownloadState.WaitChoosen;
            var googleEnAddress = "";
            if (Global.Dic.ContainsKey("googleEnAddress") && Global.Dic["googleEnAddress"] != null)
            {
                googleEnAddress = Global.Dic["googleEnAddress"].ToString();
            }
            else
            {
                LogUser("google新包更新地址为空");
                yield break;
            }
            ShowTipPanel(string.Format("最新版本为{0}，点击更新前往Google商店下载\n\n{1}", serverVersion, updateLog), () =>
            {
                Application.OpenURL(googleEnAddress);
            }, null);
            while (m_downloadState == DownloadState.WaitChoosen)
                yield return null;
        }
        else if (string.IsNullOrEmpty(serverVersion))
        {
            LogUser("获取最新版本号出错");
            yield break;
        }
        else
        {
            LogUser("已经是最新版本");
        }
        m_totalProgress = 99;
        BeginClient();
    }

    /// <summary>
    /// 加载主程序集并启动游戏
    /// </summary>
    /// <returns></returns>
    IEnumerator DllClientStart()
    {// 加载主程序集，用它创建Driver脚本
        var www = BeginLoadResource("Managed/Client.dll.bytes");
        yield return www;
        while (!www.isDone && string.IsNullOrEmpty(www.error))
            yield return null;
        byte[] asmBytes;

        if (www.assetBundle != null && www.assetBundle.mainAsset is TextAsset)
            asmBytes = (www.assetBundle.mainAsset as TextAsset).bytes;
        else
            asmBytes = www.bytes;

        LogDebug("主程序集加载完毕：" + CRC32String(asmBytes));
        var clientAsm = Assembly.Load(asmBytes);
        if (clientAsm != null)
        {
            // 生成Driver，获取脚本，会自动执行Driver脚本里的Awake()
            var type = clientAsm.GetType("Driver", true);
            var clientGo = new GameObject("Driver");//新建物体gameobject
            clientGo.AddComponent(type);//向此物体添加Driver脚本
            DestroySelf();//销毁本脚本挂在的东西
            m_totalProgress = 100;
            LogUser("游戏加载启动中,请稍后...");
            if (www.assetBundle != null)
            {
                www.assetBundle.Unload(false);
            }
        }
        else
        {
            LogError("主程序集解析失败", "");
            SendLogServer(ApmCode.LoadClientAsmError, "主程序集解析失败 " + CRC32String(asmBytes));
        }
    }

    /// <summary>
    /// 销毁更新界面和本物体
    /// </summary>
    void DestroySelf()
    {
        if (m_eventSystemGo != null)
        {
            Destroy(m_eventSystemGo);
        }

        if (m_uiCamera.gameObject != null)
        {
            Destroy(m_uiCamera.gameObject, 1);
        }

        if (m_rootCanvasGo != null)
        {
            Destroy(m_rootCanvasGo, 1);
        }
        Destroy(gameObject, 1);
    }

    bool IsSmallPkgNotUpdated()
    {
        return Global.Dic.ContainsKey("GameDefineIsSmallPkg") && Global.Dic["GameDefineIsSmallPkg"].ToString() == "1" && !SdExists(InfoDir + "CurrentVersion.txt");
    }

    void SceneClientStart()
    {
        LogUser("游戏启动中,请稍后...");
        SceneManager.LoadScene("Driver", LoadSceneMode.Additive);
        // 隐藏所有
        DestroySelf();
    }

    /// <summary>
    /// 预处理更新日志 将图片地址存储到类中
    /// </summary>
    /// <param name="updateLog"></param>
    /// <returns></returns>
    string ParseUpdateLog(string updateLog)
    {
        var logContent = updateLog;
        var pattern = new Regex("<img>(.*?)</img>", RegexOptions.Singleline);
        var match = pattern.Match(updateLog);
        m_logImgCnt = 0;
        while (match.Success)
        {
            var imgUrl = match.Groups[1].Value;
            m_logImgUrls[m_logImgCnt++] = imgUrl;
            logContent = logContent.Replace(match.Value, "");
            match = match.NextMatch();
        }

        var titlePattern = new Regex("<title>(.*?)</title>", RegexOptions.Singleline);
        var titleMatch = titlePattern.Match(updateLog);
        if (titleMatch.Success)
        {
            m_txtLogTitle.text = titleMatch.Groups[1].Value;
            logContent = logContent.Replace(titleMatch.Value, "");
        }
        return logContent;
    }

    void ShowUpdateLogImg(int index = -1)
    {
        //-1指只有文字没有图片 非负值指显示图片
        if (m_logImgCnt > 0)
        {
            m_prevPageGo.SetActive(index > -1);
            m_nextPageGo.SetActive(!(index == m_logImgCnt - 1));
            if (index == -1)
            {
                m_logImage.gameObject.SetActive(false);
                return;
            }
            if (index >= 0 && index < m_logImgCnt)
            {
                var imgUrl = m_logImgUrls[index];
                LoadCacheSprite(imgUrl, sprite => {
                    m_logImage.sprite = sprite;
                    m_logImage.gameObject.SetActive(true);
                });
            }
        }
        else
        {
            m_prevPageGo.SetActive(false);
            m_nextPageGo.SetActive(false);
            m_logImage.gameObject.SetActive(false);
        }
    }

    // SDK自动更新(FN)
    void FnSdkCheckUpdate()
    {
        var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");//可以认为是获得一个关于java类的句柄
        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        //与java端交互
        currentActivity.Call("setAndroidCallbackUnityObjectName", gameObject.name);//第一个参数是java函数名，第二个是给其传参的参数
        currentActivity.Call("checkUpdate");

        var fnc = new AndroidJavaClass("com.ssjj.fnsdk.platform.FNConfig");
        Global.Dic["fn_pid"] = fnc.GetStatic<string>("fn_platformId");
        Global.Dic["fn_gameId"] = fnc.GetStatic<string>("fn_gameId");

        var fnit = new AndroidJavaClass("com.ssjj.fnsdk.core.FNInfo");
        Global.Dic["fn_rawpid"] = fnit.CallStatic<string>("getRawFNPid");
        Global.Dic["fn_channelId"] = fnit.CallStatic<string>("getSYChannel");
        Global.Dic["fn_channelName"] = fnit.CallStatic<string>("getFNChannel");
    }

    void AndroidCheckUpdate(string msg)
    {
        LogDebug("【SDK回调】AndroidCheckUpdate", msg);
        switch (msg)
        {
            case "onNotSDCard":
                break;
            case "onNotNewVersion":
                break;
            case "onNormalUpdateLoading":
                break;
            case "onNetWorkError":
                break;
            case "onForceUpdateLoading":
                break;
            case "onException":
                break;
            case "onCheckVersionFailure":
                break;
            case "onCancelNormalUpdate":
                break;
        }
        StartCoroutine(ResourceCheckUpdate());
    }

    void SetParamsInSdk()
    {//SDK设置

        try
        {
            var sdk_cp = new AndroidJavaClass("com.ensdk.unity.ClientParams");
            sdk_cp.SetStatic("did", SystemInfo.deviceUniqueIdentifier);
            sdk_cp.SetStatic("device_name", SystemInfo.deviceModel);
            sdk_cp.SetStatic("game_version", Global.currentVersion);
            sdk_cp.SetStatic("os", SystemInfo.operatingSystem);
        }
        catch (System.Exception)
        {
        }
    }

    void PcCheckUpdate()
    {// pc客户端只有在大版本资源不变的情况下才会记录md5
        var appVersion = Global.Dic.ContainsKey("SdAppVersion") ? Global.Dic["SdAppVersion"].ToString() : null;
        var localVersionDic = Global.Dic["LocalVersionDic"] as Dictionary<string, string>;
        var serverVersionDic = Global.Dic["ServerVersionDic"] as Dictionary<string, string>;
        var checkDic = new Dictionary<string, string>(localVersionDic);

        checkDic["Managed/Client.dll.bytes"] = serverVersionDic["Managed/Client.dll.bytes"];
        checkDic["Managed/UpdateWorker.dll.bytes"] = serverVersionDic["Managed/UpdateWorker.dll.bytes"];

        if (string.IsNullOrEmpty(appVersion) || appVersion != Global.appVersion)
        {
            LogUser("校验本地资源");
            try
            {
                var resFiles = new string[0];
                if (Directory.Exists(UpdateWorker.SdRootPath + UpdateWorker.ResDir))
                {
                    resFiles = Directory.GetFiles(UpdateWorker.SdRootPath + UpdateWorker.ResDir, "*", SearchOption.AllDirectories);
                }

                for (int i = 0; i < resFiles.Length; i++)
                {
                    m_msg = "校验本地资源(" + i + "/" + resFiles.Length + ")";
                    resFiles[i] = resFiles[i].Replace('\\', '/');
                    var path = resFiles[i].Replace(UpdateWorker.SdRootPath + UpdateWorker.ResDir, "");
                    if (!serverVersionDic.ContainsKey(path) || serverVersionDic[path] != CRC32String(File.ReadAllBytes(resFiles[i])))
                    {
                        File.Delete(resFiles[i]);
                        LogDebug("校验删除：" + resFiles[i]);
                    }
                }
            }
            catch (Exception e)
            {
                // 校验出错时清空资源目录
                SdClearDirectory(UpdateWorker.ResDir);
                LogError("本地校验出错，资源全部清除", "", e.ToString());
            }
        }
        StartCoroutine(ResourceCheckUpdate(checkDic));//比对服务器中内嵌资源列表中的资源和之前下的资源
    }

    void OnGUI()
    {
        if (!m_debugging)
            return;

        var uiMatrix = Matrix4x4.Scale(new Vector3(Screen.width / 960f, Screen.height / 640f, 1));
        GUI.matrix = uiMatrix;
        GUILayout.Space(30);
        if (m_passwordCRC != "DEBUG_PASSWORD_CRC")
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(120);
            if (GUILayout.Button("7", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "7";
            if (GUILayout.Button("8", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "8";
            if (GUILayout.Button("9", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "9";
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Space(120);
            if (GUILayout.Button("4", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "4";
            if (GUILayout.Button("5", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "5";
            if (GUILayout.Button("6", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "6";
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Space(120);
            if (GUILayout.Button("1", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "1";
            if (GUILayout.Button("2", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "2";
            if (GUILayout.Button("3", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "3";
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Space(120);
            if (GUILayout.Button("0", GUILayout.Height(80), GUILayout.Width(80)))
                m_password += "0";
            if (GUILayout.Button("Clear", GUILayout.Height(80), GUILayout.Width(80)))
                m_password = "";
            if (GUILayout.Button("Enter", GUILayout.Height(80), GUILayout.Width(80)))
            {
                m_passwordCRC = CRC32String(Encoding.UTF8.GetBytes(m_password));
                m_password = "";
            }
            GUILayout.EndHorizontal();
            return;
        }
        GUILayout.BeginHorizontal();
        GUILayout.Space(120);
        GUILayout.BeginVertical();
        if (GUILayout.Button("退出调试模式", GUILayout.Height(80)))
        {
            m_debugging = false;
            StartCoroutine(BeginCheckServerVersion());
        }
        if (GUILayout.Button("跳过更新", GUILayout.Height(80)))
        {
            m_debugSkipUpdate = true;
        }
        if (GUILayout.Button("清空SD卡", GUILayout.Height(80)))
        {
            SdClearDirectory();
        }
        if (GUILayout.Button("开启所有日志", GUILayout.Height(80)))
        {
            Global.Dic["OpenAllLog"] = true;
        }
        if (GUILayout.Button("使用测试更新地址", GUILayout.Height(80)))
        {
            m_useDebugUpdateVersion = true;
        }
        if (GUILayout.Button("使用测试服务器列表", GUILayout.Height(80)))
        {
            Global.useDebugServerlistUrl = true;
        }
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }

    void Update()
    {
        var progress = m_www != null ? m_www.progress : 1f;
        var myDownloadingSize = m_downloadKBSize + (int)(m_downloadingKBSize * progress);
        var myTotalProgress = m_totalProgress + (m_isDownloading && m_downloadKBSizeMax > 0 ? (88 * myDownloadingSize / m_downloadKBSizeMax) : 0);
        if (m_txtTotalDetailProgress != null)
        {
            if (m_useDebugUpdateVersion)
                m_txtTotalDetailProgress.text = string.Format("下载进度：{0}KB/{1}KB  ({2}/{3})", myDownloadingSize, m_downloadKBSizeMax, m_downloadFiles, m_downloadFilesMax);//下载资源进度
            else
                m_txtTotalDetailProgress.text = string.Format("下载进度：{0}KB/{1}KB  ({2}/{3})", myDownloadingSize, m_downloadKBSizeMax, 1, 1);
        }
        if (m_txtTotalProgress != null)
        {
            m_txtTotalProgress.text = myTotalProgress + "%";//总进度百分比
        }
        if (m_imgProgress != null)
        {
            m_imgProgress.fillAmount = progress;//下载进度
        }
        if (m_txtProgress != null)
        {
            m_txtProgress.text = (int)(progress * 100) + "%";
        }
        if (m_txtMsg != null)
        {
            m_txtMsg.text = m_msg;//后台数据输出的msg
        }
        if (m_imgCircle != null && m_downloadKBSize + m_downloadingKBSize > 0)
        {
            m_imgCircle.rectTransform.Rotate(0, 0, -360 * Time.deltaTime, Space.Self);//转圈圈
        }
    }

    /// <summary>
    /// 带用户选择的提示框
    /// </summary>
    /// <param name="content">内容</param>
    /// <param name="okCallback">按下左按键</param>
    /// <param name="cancelCallback">按下右按键</param>
    /// <param name="showCancel">显示右按键</param>
    /// <returns></returns>
    bool ShowTipPanel(string content, UnityEngine.Events.UnityAction okCallback, UnityEngine.Events.UnityAction cancelCallback, bool showCancel = false, string ok = "", string cancel = "")
    {
        if (m_panelTip == null)
            return false;

        m_panelTip.SetActive(true);
        var panelTipTran = m_panelTip.transform;

        var tipTran = panelTipTran.Find("background/Scroll/Text");
        if (tipTran != null)
        {
            var tipText = tipTran.GetComponent<Text>();
            if (tipText != null)
                tipText.text = content;
        }

        var btnOkTran = panelTipTran.Find("background/btnOk");
        if (btnOkTran != null)
        {
            var btnOK = btnOkTran.GetComponent<Button>();
            if (btnOK != null)
            {
                btnOK.onClick.RemoveAllListeners();
                if (okCallback != null)
                    btnOK.onClick.AddListener(okCallback);
                if (!string.IsNullOrEmpty(ok))
                    btnOkTran.Find("Text").GetComponent<Text>().text = ok;

            }
        }
        var btnCancelTran = panelTipTran.Find("background/btnCancel");
        if (btnCancelTran != null)
        {
            var btnCancel = btnCancelTran.GetComponent<Button>();
            if (btnCancel != null)
            {
                btnCancel.onClick.RemoveAllListeners();
                if (cancelCallback != null)
                    btnCancel.onClick.AddListener(cancelCallback);
                if (!string.IsNullOrEmpty(cancel))
                    btnCancelTran.Find("Text").GetComponent<Text>().text = cancel;
                btnCancel.gameObject.SetActive(showCancel);
            }
        }
        return true;
    }

    /// <summary>
    /// 开始下载
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    WWW BeginDownload(string url)
    {
        if (m_isUsingHttps)
            url = url.Replace("http://", "https://");
        else
            m_isUsingHttps = false;
        LogDebug("开始下载：" + url);
        return new WWW(url);
    }

    /// <summary>
    /// 安全的下载方法
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    IEnumerator BeginSafeDownload(string url, Func<Dictionary<string, string>, object> readFunc, int errorCode = 0, string crc = null, Dictionary<string, string> thirdColumnDic = null)
    {
        var nowUrl = url;

        LogDebug("开始安全下载：" + nowUrl);
        object result = null;
        var cacheError = "";
        for (int i = 0; i < 3; i++)
        {
            if (m_isUsingHttps && i == 0)
            {
                // 优先https
                nowUrl = url.Replace("http://", "https://");
            }
            else
            {
                // 尝试一次http 避免服务器https证书过期
                nowUrl = url;
                var httpsWasUsed = m_isUsingHttps;
                m_isUsingHttps = false;
                if (httpsWasUsed)
                {
                    // 用于异常收集
                    SendLogServer(errorCode, "文件多次下载失败 " + url.Replace("http://", "https://") + " " + cacheError);
                }
            }
            // 文件校验失败时加上参数重新拉取，避开CDN缓存
            if (!string.IsNullOrEmpty(cacheError) && cacheError.Contains("fileCRC") && !nowUrl.Contains("?id="))
            {
                nowUrl += "?id=" + Global.Dic["ServerSmallVersion"].ToString();
            }
            m_www = new WWW(nowUrl);
            yield return m_www;
            while (!m_www.isDone && string.IsNullOrEmpty(m_www.error))
                yield return null;
            result = readFunc(thirdColumnDic);
            if (result != null)
            {
                if (crc != null && result is byte[])
                {
                    var fileCRC = CRC32String(result as byte[]);
                    if (crc != fileCRC)
                    {
                        LogDebug(string.Format("校验失败{0} SerCRC:{1} fileCRC:{2} {3}", i + 1, crc, fileCRC, url));
						if (errorCode != 0)
                        {// 整个文件校验失败也需要做统计
							var tmpStr = string.Format("校验失败{0} SerCRC:{1} fileCRC:{2} {3}", i + 1, crc, fileCRC, url);
							cacheError = cacheError.Replace(tmpStr, "");
							cacheError += tmpStr;
                        }
                    }
                    else
                        break;
                }
                else
                    break;
            }
            else
            {
                LogDebug("下载失败" + (i + 1) + " " + url);
                try
                {
                    var host = new Uri(url).Host;
                    System.Net.IPAddress[] addrs = System.Net.Dns.GetHostAddresses(host);//解析域名地址
                    var addrStr = new string[addrs.Length];
                    for (int j = 0; j < addrStr.Length; j++)
                    {
                        addrStr[j] = addrs[j].ToString();
                    }
                    var tmpStr = string.Format("下载失败，url:{0}，域名{1}解析为{2}", url, host, string.Join(";", addrStr));
					cacheError = cacheError.Replace(tmpStr, "");
					cacheError += tmpStr;
                }
                catch
                {
                    var tmpStr = string.Format("解析地址{0}出错:\n", url);
					cacheError = cacheError.Replace(tmpStr, "");
					cacheError += tmpStr;
                }
            }
            // 连续下载3次失败请求客户端弹窗处理
            if (i >= 2)
            {
                m_downloadState = DownloadState.WaitChoosen;
                if (errorCode != 0 && !m_failUrlDic.ContainsKey(url))
                {
					cacheError += m_wwwError;
					SendLogServer(errorCode, "文件多次下载失败 " + url + " " + cacheError);
                    m_failUrlDic.Add(url, true);
                }
                ShowTipPanel("文件多次下载失败，请检查网络连接是否稳定，是否继续重试？", () =>
                {
                    m_downloadState = DownloadState.AgreeDownload;
                    m_panelTip.SetActive(false);
                }, () =>
                {
                    m_downloadState = DownloadState.DenyDownload;
                    m_panelTip.SetActive(false);
                }, false, "重试", "退出");
                while (m_downloadState == DownloadState.WaitChoosen)
                    yield return null;
                if (m_downloadState == DownloadState.AgreeDownload)
                {
                    i = -1;
                    cacheError = "";
                    nowUrl = url;
                }
                else if (m_downloadState == DownloadState.DenyDownload)
                {
                    Application.Quit();
                }
            }
        }
        yield return result;
    }

    /// <summary>
    /// 加载资源
    /// 自动判断，若资源在SD卡则从SD卡加载，否则从安装包加载
    /// </summary>
    /// <param name="path">相对路径</param>
    /// <returns>路径下的资源Bundle包www  </returns>
    WWW BeginLoadResource(string path, bool no_version = false)
    {
        if (path.IndexOf('\\') != -1)
        {
            path = path.Replace("\\", "/");
        }
        if (SdExists(ResDir + path))
            return BeginLoadFromSd(ResDir + path);
        else
            return BeginLoadFromApp(path, no_version);
    }

    /// <summary>
    /// 加载APP资源
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    WWW BeginLoadFromApp(string path, bool no_version = false)
    {
        if (path.IndexOf('\\') != -1)
        {
            path = path.Replace("\\", "/");
        }
        var spath = AppRootPathWww + path + ((Application.isWebPlayer && !no_version) ? ("?v=" + GetTimeStamp()) : "");
        LogDebug("开始包内加载", spath);
        return new WWW(spath);
    }

    /// <summary>
    /// 从SD卡加载资源
    /// </summary>
    /// <returns></returns>
    WWW BeginLoadFromSd(string path)
    {
        if (path.IndexOf('\\') != -1)
        {
            path = path.Replace("\\", "/");
        }
        var spath = SdRootPathWww + path;
        LogDebug("开始SD加载", spath);
        return new WWW(spath);
    }

    byte[] ReadBytes(Dictionary<string, string> thirdColumnDic)
    {
        if (m_www == null)
            return null;

        byte[] bytes;
        if (!string.IsNullOrEmpty(m_www.error) || !m_www.isDone)//如果有错误或者资源包损坏
        {
            LogError("加载失败", m_www.url, m_www.error);
            bytes = null;
        }
        else
        {
            bytes = m_www.bytes;//拿到压缩包本身
        }
        m_www.Dispose();//释放
        m_www = null;
        return bytes;
    }

    /// <summary>
    /// 读取简单配置
    /// </summary>
    /// <returns></returns>
    Dictionary<string, string> ReadSimpleConfig(Dictionary<string, string> thirdColumnDic = null)
    {
        bool DEBUG = false;
        if (m_www == null)
            return null;
        string content = "";
        m_wwwError = "";
        if (!string.IsNullOrEmpty(m_www.error) || !m_www.isDone)//没取到或取到的东西是空的都算错
        {
            LogError("加载失败", m_www.url, m_www.error);
            m_wwwError = m_www.error;
            if (m_www.assetBundle != null)
            {
                m_www.assetBundle.Unload(true);
            }
            m_www.Dispose();
            m_www = null;
            return null;
        }
        if (m_www.assetBundle != null && m_www.assetBundle.mainAsset is TextAsset)
        {//取得查询的文件本身
            content = (m_www.assetBundle.mainAsset as TextAsset).text;
        }
        else if (!string.IsNullOrEmpty(m_www.text))
        {
            content = m_www.text;
        }
        else
        {
            LogError("资源内容不是文本", m_www.url, "");

            m_wwwError = "资源内容不是文本" + m_www.url;
            if (m_www.assetBundle != null)
            {
                m_www.assetBundle.Unload(true);
            }
            m_www.Dispose();
            m_www = null;
            return null;
        }
        if (DEBUG)
            Debug.Log(content);
        var outDic = new Dictionary<string, string>();
        var configLines = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < configLines.Length; i++)
        {
            var pair = configLines[i].Split(new char[] { '=' });
            if (pair.Length != 0)
            {
                if (thirdColumnDic != null && pair.Length >= 3)
                {
                    if (pair[2] == "outside")
                        thirdColumnDic[pair[0]] = pair[1];
                    else
                        thirdColumnDic[pair[0]] = pair[2];
                }

                if(!outDic.ContainsKey(pair[0]))
                    outDic.Add(pair[0], pair.Length > 1 ? (thirdColumnDic == null ? configLines[i].Substring(pair[0].Length + 1) : pair[1]) : "");
                else
                {
                    Debug.LogWarning(string.Format("[Warning]有重复键值配置项 url:{0} key:{1}", m_www.url, pair[0]));
                    m_wwwError = string.Format("[Warning]有重复键值配置项 url:{0} key:{1}", m_www.url, pair[0]);
                }
            }
        }
        if (m_www.assetBundle != null)
        {
            m_www.assetBundle.Unload(false);
        }
        m_www.Dispose();
        m_www = null;
        if (outDic.Count == 0)
            return null;
        return outDic;
    }

    string TryGetValue(Dictionary<string, string> source, string key)
    {
        if (source.ContainsKey(key))
        {
            return source[key];
        }
        return "";
    }

    void LoadCacheSprite(string url, System.Action<Sprite> callback)
    {
        GetCacheFileViaWWW(url, bytes =>
        {
            var tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            tex.LoadImage(bytes);

            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), 0.5f * Vector2.one);
            callback(sprite);
        });
    }

    void GetCacheFileViaWWW(string url, System.Action<byte[]> callback)
    {
        try
        {
            var cacheRoot = SdRootPath + "cache/";
            if (!Directory.Exists(cacheRoot))
            {
                Directory.CreateDirectory(cacheRoot);
            }

            var filePath = cacheRoot + GetCacheFileName(url);
            if (File.Exists(filePath))
            {
                callback(File.ReadAllBytes(filePath));
            }
            else
            {
                StartCoroutine(DownLoadCacheFile(url, callback));
            }
        }
        catch(Exception e)
        {
            SendLogServer(ApmCode.LogicException, e.Message + "GetCacheFileViaWWW");
        }
    }

    public string GetCacheFileName(string url)
    {
        try
        {
            var regExp = new Regex(@"_(.*?\.[a-zA-Z]+)");
            var match = regExp.Match(url);
            if (match.Success)
                return match.Groups[1].Value;
            
            //自定义文件名
            var start = url.LastIndexOf('_');
            var end = url.LastIndexOf('~');

            if (start + 1 < end)
                return url.Substring(start + 1, end - (start + 1));
            
            var parts = url.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            return parts[parts.Length - 1];
        }
        catch (Exception e)
        {
            SendLogServer(ApmCode.LogicException, e.Message + "GetCacheFileName");
            return "error";
        }
    }

    IEnumerator DownLoadCacheFile(string url, System.Action<byte[]> callback, bool isSaveFile = true)
    {
        WWW w = new WWW(url);
        yield return w;
        while (!w.isDone)
            yield return null;
        try
        {
            if (string.IsNullOrEmpty(w.error))
            {
                if (isSaveFile)
                    SaveFile(url, w.bytes);
                callback(w.bytes);
            }

            w.Dispose();
        }
        catch (Exception e)
        {
            SendLogServer(ApmCode.LogicException, e.Message + "DownLoadCacheFile");
        }
    }

    void SaveFile(string url, byte[] bytes)
    {
        try
        {
            var cacheRoot = SdRootPath + "cache/";
            var filePath = cacheRoot + GetCacheFileName(url);
            if (!IsPathInsideFolder(cacheRoot, filePath))
                throw new IOException("Invalid cache file name: " + filePath);
            File.WriteAllBytes(filePath, bytes);
        }
        catch(Exception e)
        {
            SendLogServer(ApmCode.LogicException, e.Message + " SaveFile");
        }
    }

    void SdSaveFile(string path, byte[] buf)
    {
        try
        {
            SdCreateDirectory(path);
            File.WriteAllBytes(SdRootPath + path, buf);
        }
        catch (Exception e)
        {
            SendLogServerUnique(ApmCode.WriteFileError, e.Message);
        }
    }

    /// <summary>
    /// 判断SD卡中存不存在某个文件
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    static bool SdExists(string path)
    {
        return File.Exists(SdRootPath + path);
    }

    void SdCreateDirectory(string filePath)
    {// 注:此方法只用于创建文件所在的目录
        
        var folderPath = Path.GetDirectoryName(SdRootPath + filePath);
        if (folderPath != null && !Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
    }

    void SdDeleteDirectory(string path)
    {
        try
        {
            path = SdRootPath + path;
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        catch (Exception e)
        {
            LogError("删除路径失败", path, e.ToString());
        }
    }

    void SdClearDirectory(string path = "")
    {
        path = SdRootPath + path;
        if (!Directory.Exists(path))
        {
            return;
        }
        var dirs = Directory.GetDirectories(path);
        foreach (var item in dirs)
        {
            Directory.Delete(item, true);
        }

        var files = Directory.GetFiles(path);
        foreach (var item in files)
        {
            File.Delete(item);
        }
    }

    void SdClear()
    {
        LogUser("App包版本变更，清除版本信息和临时下载目录");
        SdClearDirectory(InfoDir);
        SdClearDirectory(DownloadDir);
        LogUser("清除资源目录");
        SdClearDirectory(ResDir);
    }

    void LogDebug(string main, string debug = "")
    {
        Debug.Log(System.DateTime.Now.ToString("HH:mm:ss ") + "【UpdateWorker】" + main + " " + debug + "\n");
    }

    void LogUser(string main, string debug = "")
    {
        Debug.Log(System.DateTime.Now.ToString("HH:mm:ss ") + "【UpdateWorker】" + main + " " + debug + "\n");
        if (string.IsNullOrEmpty(debug))
        {
            m_msg = main;
        }
        else
        {
            m_msg = main + "  " + debug;
        }
    }

    void LogError(string main, string debug, string errorRaw = "")
    {
        Debug.LogError(System.DateTime.Now.ToString("HH:mm:ss ") + "【UpdateWorker】" + main + " " + debug + "\n" + errorRaw);
        m_msg = main + "  " + debug;
    }

	private static uint[] MakeCRC32Table()
    {
        var crcTable = new uint[256];
        uint c;
        for (uint n = 0; n < 256; n++)
        {
            c = n;
            for (int k = 0; k < 8; k++)
            {
                if (c % 2 == 0)
                    c = c >> 1;
                else
                    c = 0xedb88320 ^ (c >> 1);
            }
            crcTable[n] = c;
        }
        return crcTable;
    }

    static uint CRC32(byte[] bytes)
    {
        uint crc32 = 0xffffffff;
        for (int i = 0; i < bytes.Length; ++i)
        {
            crc32 = CRC32_TABLE[(crc32 & 0xff) ^ bytes[i]] ^ (crc32 >> 8);
        }
        return ~crc32;
    }

    static string CRC32String(byte[] bytes)
    {
        return CRC32(bytes).ToString("X");
    }

    #region APM日志收集，不依赖SDK
    public static void SendLogServer(int code, string msg = "", params object[] args)
    {// 调用很费cpu
        if (args != null && args.Length > 0)
        {
            msg = string.Format(msg, args);
        }
        Debug.Log(string.Format("APM Log[{0}]: {1}", code, msg));

        if (string.IsNullOrEmpty(APM_URL))
        {
            return;
        }
        var thread = new Thread(PostApm);
        thread.Start(GetPostApmData(code, msg));
    }

    /// <summary>
    /// 唯一日志发送。
    /// </summary>
    /// <param name="code"></param>
    /// <param name="msg"></param>
    /// <param name="args"></param>
    public static void SendLogServerUnique(int code, string msg = "", params object[] args)
    {
        if (args != null && args.Length > 0)
        {
            msg = string.Format(msg, args);
        }
        Debug.Log(string.Format("APM Log[{0}]: {1}", code, msg));
        if (string.IsNullOrEmpty(APM_URL))
        {
            return;
        }
        if (m_apmCodeDic.ContainsKey(code))
        {
            return;
        }

        m_apmCodeDic.Add(code, true);
        var thread = new Thread(PostApm);
        thread.Start(GetPostApmData(code, msg));
    }

    static string GetPostApmData(int code, string msg)
    {
        var postInfo = new StringBuilder();
        postInfo.Append("&server_id=0");
        postInfo.Append("&uid=0");
        postInfo.Append("&log_time=");
        postInfo.Append((int)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds));
        postInfo.Append("&code=");
        postInfo.Append(code);
        postInfo.Append("&code_msg=");
        postInfo.Append(msg);
        postInfo.Append("&did=");
        postInfo.Append(SystemInfo.deviceUniqueIdentifier);
        postInfo.Append("&device=");
        postInfo.Append(PLATFORM);
        postInfo.Append("&device_name=");
        postInfo.Append(SystemInfo.deviceModel);
        postInfo.Append("&game_version=");
        postInfo.Append(Global.currentVersion);
        postInfo.Append("&os=");
        postInfo.Append(SystemInfo.operatingSystem);
        postInfo.Append("&os_version=");
        postInfo.Append("&Mno=");
        postInfo.Append("&Nm=");
        postInfo.Append(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork ? "Wifi" : "Data");

        return postInfo.ToString();
    }

    static void PostApm(object data)
    {
        try
        {
            HttpRequest(data.ToString());
        }
        catch (WebException we)
        {
            Debug.Log("尝试DNS重连! 状态值: " + we.Status);
            if (we.Status.ToString().Equals("NameResolutionFailure"))
            {
                //尝试对APM域名解析，解析成功后重发
                string dnsIP = DnsRetryGet(new Uri(APM_URL).Host);
                if (!dnsIP.Equals("0"))
                {
                    Debug.Log("获取到DNS重连IP: " + dnsIP);
                    HttpRequest(data.ToString(), new WebProxy(dnsIP, 80));
                }

                HttpRequest(GetPostApmData(ApmCode.LoadAdaptorVersionError, string.Format("ip:{0} status:{1} msg:{2}", dnsIP, we.Status, we.Message)));
            }
        }
    }

    static void HttpRequest(string content, WebProxy proxy = null)
    {
        var request = (HttpWebRequest)WebRequest.Create(UpdateWorker.APM_URL);
        request.Method = "POST";
        request.Timeout = 3000;
        if (proxy != null)
        {
            request.Proxy = proxy;
        }
        request.ContentType = "application/x-www-form-urlencoded";
        //解决（417,'Expectation failed error'）
        request.ServicePoint.Expect100Continue = false;
        var byteData = Encoding.UTF8.GetBytes(content);
        request.ContentLength = byteData.Length;
        var re_stream = request.GetRequestStream();
        re_stream.Write(byteData, 0, byteData.Length);
        re_stream.Close();

        var response = request.GetResponse();
        response.Close();
    }

    static string DnsRetryGet(string domain)
    {
        string rs;
        string url = HTTP_DNS_URL + "?dn=";
        var reg = new Regex(@"((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)");
        try
        {
            url = domain.Length > 1 ? url + domain : "";//异常时，取出来的是空，空请求的返回是0

            WebRequest request = WebRequest.Create(url);

            request.Method = "GET";
            request.Timeout = 5000;

            WebResponse response = request.GetResponse();
            StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
            string retString = reader.ReadToEnd();
            //返回格式为： 10.21.23.11;10,12,2013:11:22:24
            string[] dnsResArr = retString.Split(new char[] { ';' });

            reader.Close();
            response.Close();
            //判读是否为ip格式
            if (reg.IsMatch(dnsResArr[0]))
            {
                rs = dnsResArr[0];
            }
            else
            {
                rs = "0";
            }
        }
        catch
        {
            rs = "0";
        }
        return rs;
    }
    #endregion

#region ETC图片材质处理
    static void DealImageEtc(GameObject go, Shader etcShader, Texture2D alphaTex)
    {
        var goTran = go.transform;
        var pImg = goTran.GetComponentsInChildren<Image>(true);
        foreach (var child in pImg)
        {//图集中的图片挂上带Alpha贴图的ETC材质
            if (child.sprite && child.sprite.texture && child.sprite.texture.name.Split('_').Length >= 2)
            {
                if (child.materialForRendering.shader.name == "UI/Default" || child.materialForRendering.shader.name == "UI/SpriteETC")
                {
                    var mt = new Material(etcShader);
                    mt.SetTexture("_AlphaTex", alphaTex);
                    child.material = mt;
                }
            }
        }
    }
#endregion

#region 通用
    public static string AppRootPathWww
    {
        get
        {
            return GetStreamingAssetsPath();
        }
    }

    public static string AppRootPath
    {
        get
        {
            return Application.dataPath + "/StreamingAssets/";
        }
    }


    public static string SdRootPath
    {
        //获取SD卡中资源目录
        get
        {
            return Application.persistentDataPath + "/";
        }
    }

    public static string SdRootPathWww
    {
        get
        {
            return "file:///" + Application.persistentDataPath + "/";
        }
    }

    public static string DownloadDir
    {
        //获取SD卡中临时资源目录
        get
        {
            return "TempDownload/";
        }
    }

    public static string ResDir
    {
        //获取SD卡中资源目录
        get
        {
            return "Resources/";
        }
    }

    public static string InfoDir
    {
        //获取SD卡中版本文件目录
        get
        {
            return "VersionInfo/";
        }
    }

    public static string GetStreamingAssetsPath()//获取安装包中资源目录
    {
        return "jar:file://" + Application.dataPath + "!/assets/";
    }

    // 获取时间戳 秒
    static long GetTimeStamp()
    {
        return DateTime.Now.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond;
    }
#endregion

    #region 补丁包解析

    public int ToInt(byte[] buffer)
    {
        return buffer[0] + (buffer[1] << 8) + (buffer[2] << 16) + (buffer[3] << 24);
    }

    byte[] cache = new byte[DOWNLOAD_HEADER_SIZE];
    int m_length = 0;
    MemoryStream m_result;
    int downloaded = 0;
    int m_cacheCnt = 0;

    int m_cnt = 0;
    public bool ReceiveData(byte[] data, int dataLength)
    {
        int cnt = 0;
        while (cnt < dataLength)
        {
            LogDebug("process 1cnt:" + cnt + "dataLength:" + dataLength);
            if (m_length == 0 && dataLength - cnt >= DOWNLOAD_HEADER_SIZE)
            {
                int bytesToRead = DOWNLOAD_HEADER_SIZE - m_cacheCnt;
                Array.Copy(data, cnt, cache, m_cacheCnt, bytesToRead);
                m_length = ToInt(cache);
                m_cacheCnt = 0;

                cnt += bytesToRead;

                m_result = new System.IO.MemoryStream();
                LogDebug("process header size:" + m_length);
            }
            else if (m_length == 0 && dataLength - cnt < DOWNLOAD_HEADER_SIZE)
            {
                Array.Copy(data, cnt, cache, 0, dataLength - cnt);
                m_cacheCnt = dataLength - cnt;

                cnt = dataLength;
                LogDebug("not match process header size:" + cnt);
            }
            else
            {
                var nLength = dataLength - cnt < m_length ? dataLength - cnt : m_length;
                m_result.Write(data, cnt, nLength);
                cnt += nLength;

                m_length -= nLength;
                LogDebug("remain file size:" + m_length);
                if (m_length == 0)
                {
                    var proto = m_result.ToArray();
                    ParseProto(proto);
                }
            }
        }
        downloaded += dataLength;
        return true;
    }

    string m_fileName = "";

    void ParseProto(byte[] proto)
    {
        try
        {
            var nameLength = proto[0];
            m_fileName = System.Text.Encoding.UTF8.GetString(proto, 1, nameLength);
            var fs = File.Create(GetDownloadFilePath());
            var index = 1 + nameLength;
            fs.Write(proto, index, proto.Length - index);
            fs.Close();
        }
        catch (Exception e)
        {
            SendLogServerUnique(ApmCode.WriteFileError, e.Message);
        }
    }

    string GetDownloadFilePath()
    {
        var downloadRoot = SdRootPath + DownloadDir;
        if (!IsPathInsideFolder(downloadRoot, downloadRoot + m_fileName))
            throw new IOException("Invalid patch file name: " + m_fileName);
        var index = m_fileName.IndexOf("/");
        if (index != -1)
        {
            var tmp = Path.GetDirectoryName(m_fileName);
            //提前生成文件夹
            var folder = downloadRoot + tmp;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        return downloadRoot + m_fileName;
    }

    private static bool IsPathInsideFolder(string folder, string path)
    {
        var root = Path.GetFullPath(folder);
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }
    #endregion

    private enum DownloadState
    {
        WaitChoosen = 0,
        AgreeDownload = 1,
        DenyDownload = 2,
    }

    private static class ApmCode
    {
        public const int LoadUiAssetError = 1001;
        public const int LoadGameDefineError = 1002;
        public const int LoadAppVersionError = 1003;
        public const int LoadCurrentVersionError = 1004;
        public const int LoadWwwFileListError = 1005;
        public const int LoadLocalFileSizeError = 1006;
        public const int LogicException = 1007;
        public const int LoadVersionError = 1008;
        public const int LoadVersionCheckError = 1009;
        public const int LoadForceUpdateVersionError = 1010;
        public const int LoadForceUpdateFileSizeError = 1011;
        public const int WriteResVersionError = 1012;
        public const int LoadForceResourceUpdateError = 1013;
        public const int WriteFileError = 1014;
        public const int ResourceIntegrationError = 1015;
        public const int WriteFileListError = 1016;
        public const int DeleteDirectoryError = 1017;
        public const int LoadClientAsmError = 1018;
        public const int LoadAdaptorVersionError = 1204;
    }
}
