// Stand-ins for the Android (Java) side that UpdateWorker calls through AndroidJavaClass: the Unity activity and the platform SDK.
using UnityEngine;

namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();

        // Delivered as SendMessage to that GameObject on the next frame.
        public static void UnitySendMessage(string obj, string method, string msg)
        {
            StandIn.Post(() => GameObject.Find(obj)?.SendMessage(method, msg));
        }
    }

    public class UnityPlayerActivity
    {
        string m_callbackObjectName;

        public void setAndroidCallbackUnityObjectName(string name)
        {
            m_callbackObjectName = name;
        }

        // The platform SDK finds no newer package.
        public void checkUpdate()
        {
            UnityPlayer.UnitySendMessage(m_callbackObjectName, "AndroidCheckUpdate", "onNotNewVersion");
        }
    }
}

namespace com.ssjj.fnsdk.platform
{
    public static class FNConfig
    {
        public static string fn_platformId = "0";
        public static string fn_gameId = "0";
    }
}

namespace com.ssjj.fnsdk.core
{
    public static class FNInfo
    {
        public static string getRawFNPid() => "0";
        public static string getSYChannel() => "standin";
        public static string getFNChannel() => "standin";
    }
}

namespace com.ensdk.unity
{
    public static class ClientParams
    {
        public static string did, device_name, game_version, os;
    }
}
