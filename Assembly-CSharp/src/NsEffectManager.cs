/*
 * Forwards a speed change or an activation state to every NcEffectBehaviour under a GameObject,
 * inactive ones included; SetActiveRecursively notifies the components first, then sets the
 * target's own state.
 */
using UnityEngine;

public class NsEffectManager
{
	public static void AdjustSpeedRuntime (GameObject target, float fSpeedRate)
	{
		NcEffectBehaviour[] coms = target.GetComponentsInChildren<NcEffectBehaviour> (true);
		foreach (NcEffectBehaviour com in coms)
			com.OnUpdateEffectSpeed (fSpeedRate, true);
	}

	public static void SetActiveRecursively (GameObject target, bool bActive)
	{
		NcEffectBehaviour[] coms = target.GetComponentsInChildren<NcEffectBehaviour> (true);
		foreach (NcEffectBehaviour com in coms)
			com.OnSetActiveRecursively (bActive);
		target.SetActive (bActive);
	}
}
