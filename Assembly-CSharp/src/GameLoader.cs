/*
 * Boots the game by loading a code assembly from bytes and attaching its main class as a
 * component. The coroutine started in Awake compares the packaged version with the version in
 * persistent storage, deletes the cached assembly file when they differ, then loads the assembly
 * from persistent storage if it is there or else from the package, and adds the named type to this
 * GameObject.
 */
using UnityEngine;
using System.IO;
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;


class GameLoader : MonoBehaviour
{
	private void Awake ()
	{
		StartCoroutine (LoadLocalAssembly ("UpdateWorker", "UpdateWorker"));
	}

	private IEnumerator LoadLocalAssembly (string assemblyName, string mainClassName)
	{
		WWW www = null;

		// 包内的版本号
		www = new WWW (AppRootPathWww + InfoDir + "GameDefine.txt");
		yield return www;
		while (!www.isDone && string.IsNullOrEmpty (www.error))
			yield return null;
		string appVersion = string.Empty;
		if (string.IsNullOrEmpty (www.error)) {
			string content = www.text;
			Dictionary<string, string> dic = ReadSimpleConfig (content);
			// A missing key leaves appVersion null, so the check below then clears the cached
			// assembly.
			dic.TryGetValue ("Version", out appVersion);
			LogDebug ("包内版本号:" + appVersion, string.Empty);
		}
		if (www.assetBundle != null) {
			www.assetBundle.Unload (true);
		}
		www.Dispose ();

		// sd卡资源版本号
		string sdAppVersion = string.Empty;
		if (File.Exists (SdRootPath + InfoDir + "AppVersion.txt")) {
			string content = File.ReadAllText (SdRootPath + InfoDir + "AppVersion.txt");
			Dictionary<string, string> dic = ReadSimpleConfig (content);
			dic.TryGetValue ("Version", out sdAppVersion);
			LogDebug ("资源版本版本号:" + sdAppVersion, string.Empty);
		}

		// Clearing has to happen before the load below, because GetResFullPathWww prefers any file
		// in persistent storage over the packaged one.
		if (string.IsNullOrEmpty (sdAppVersion) || sdAppVersion != appVersion) {
			// sd卡资源版本为空或和app版本不一致,清除sd里的dll
			ClearSdDll (assemblyName);
		}

		LogDebug ("加载本地Assembly：", GetResFullPathWww ("Managed/" + assemblyName + ".dll.bytes"));
		www = new WWW (GetResFullPathWww ("Managed/" + assemblyName + ".dll.bytes"));
		yield return www;
		if (string.IsNullOrEmpty (www.error)) {
			// Passing true makes GetType throw instead of returning null when the class is absent.
			Type driver = Assembly.Load (www.bytes).GetType (mainClassName, true);
			// 添加driver组件到driver,driver类（mainclass）的Awake 回调将被触发（mono的行为）
			this.gameObject.AddComponent (driver); // <= 开始updater的行为
			LogDebug ("本地Assembly启动完毕", string.Empty);
		} else {
			LogError ("本地Assembly加载失败", www.url, www.error);
		}
		if (www.assetBundle != null) {
			www.assetBundle.Unload (false);
		}
		www.Dispose ();
	}

	static Dictionary<string, string> ReadSimpleConfig (string text)
	{
		Dictionary<string, string> dic = new Dictionary<string, string> ();
		// Example: "Version=1.2\nName=a=b" maps Version to 1.2 and Name to a, since only the first
		// two parts are kept; a line without = maps to an empty value, and a repeated key keeps
		// its last value.
		string[] lines = text.Split(new char[]{'\r','\n'}, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < lines.Length; i++) {
			string[] kv = lines [i].Split (new char[]{ '=' });
			if (kv.Length > 0)
				dic [kv [0]] = kv.Length > 1 ? kv [1] : string.Empty;
		}
		return dic;
	}

	private void LogDebug (string main, string debug = "")
	{
		Debug.Log (DateTime.Now.ToString ("HH:mm:ss ") + "【GameLoader】" + main + " " + debug + "\n");
	}

	private void LogError (string main, string debug, string errorRaw = "")
	{
		Debug.LogError (DateTime.Now.ToString ("HH:mm:ss ") + "【GameLoader】" + main + " " + debug + "\n" + errorRaw);
	}

	private string AppRootPathWww {
		get {
			return GetStreamingAssetsPath ();
		}
	}

	private string SdRootPath {
		get {
			return Application.persistentDataPath + "/";
		}
	}

	private string SdRootPathWww {
		get {
			return "file:///" + Application.persistentDataPath + "/";
		}
	}

	private string ResDir {
		get {
			return "Resources/";
		}
	}

	private string InfoDir {
		get {
			return "VersionInfo/";
		}
	}

	private string GetResFullPathWww (string path)
	{
		// Persistent storage wins: a file under Resources/ there overrides the same path in the
		// package.
		if (File.Exists (SdRootPath + ResDir + path)) {
			return SdRootPathWww + ResDir + path;
		} else {
			return AppRootPathWww + path;
		}
	}

	private string GetStreamingAssetsPath ()
	{
		// Android-style URL into the assets folder inside the application package archive at
		// dataPath.
		return "jar:file://" + Application.dataPath + "!/assets/";
	}

	/// <summary>
	/// 清除sd卡上的dll
	/// </summary>
	private void ClearSdDll (string assemblyName)
	{
		string assemblyPath = "Managed/" + assemblyName + ".dll.bytes";
		if (File.Exists (SdRootPath + ResDir + assemblyPath)) {
			LogDebug ("清除sd卡上的" + assemblyName, string.Empty);
			File.Delete (SdRootPath + ResDir + assemblyPath);
		}
	}
}
