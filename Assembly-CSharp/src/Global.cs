/*
 * Static state shared across the process: version strings, a server-list URL and its debug flag,
 * and Dic, a mutable shared object store.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Global
{
	public static readonly Dictionary<string, object> Dic = new Dictionary<string,object> ();

	public static string currentVersion = string.Empty;
	public static string appVersion = string.Empty;
	public static string gameDefineServerlistUrl = string.Empty;
	public static bool useDebugServerlistUrl = false;
}
