/*
 * Base for effect components: Awake caches the transform in trans, and restart and stop set and
 * clear the activeTool flag.
 */
using UnityEngine;

public class EffectTool : MonoBehaviour
{
	protected Transform trans;
	public bool activeTool = true;

	public virtual void Awake ()
	{
		trans = transform;
	}

	public virtual void restart ()
	{
		activeTool = true;
	}

	public virtual void stop ()
	{
		activeTool = false;
	}

	public virtual void OnEnable ()
	{
	}

	public virtual void OnDisable ()
	{
	}

	public virtual void OnDestroy ()
	{
	}
}
