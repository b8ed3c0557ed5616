/*
 * Links another GameObject to this effect so that runtime speed changes and recursive activation
 * are passed on to it through NsEffectManager; Create adds the component and sets the link.
 */
using UnityEngine;

public class NcDetachObject : NcEffectBehaviour
{
	public GameObject m_LinkGameObject = null;

	public static NcDetachObject Create (GameObject parentObj, GameObject linkObject)
	{
		NcDetachObject detachObject = parentObj.AddComponent<NcDetachObject> ();
		detachObject.m_LinkGameObject = linkObject;
		return detachObject;
	}

	public override void OnUpdateEffectSpeed (float fSpeedRate, bool bRuntime)
	{
		if (bRuntime) {
			NsEffectManager.AdjustSpeedRuntime (m_LinkGameObject, fSpeedRate);
		}
	}

	public override void OnSetActiveRecursively (bool bActive)
	{
		if (m_LinkGameObject != null) {
			NsEffectManager.SetActiveRecursively (m_LinkGameObject, bActive);
		}
	}
}
