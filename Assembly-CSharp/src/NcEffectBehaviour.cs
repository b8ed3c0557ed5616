/*
 * Base component whose two virtual hooks do nothing until a subclass overrides them.
 */
using UnityEngine;

public class NcEffectBehaviour : MonoBehaviour
{
	public virtual void OnUpdateEffectSpeed (float fSpeedRate, bool bRuntime)
	{
	}

	public virtual void OnSetActiveRecursively (bool bActive)
	{
	}
}
