/*
 * Moves the object by translationValue units per second, in local or world space.
 */
using UnityEngine;

public class EffectMove : EffectTool
{
	public bool worldSpace = false;

	public Vector3 translationValue;

	void Update ()
	{
		float delta = Time.deltaTime;
		trans.Translate (translationValue * delta, worldSpace ? Space.World : Space.Self);
	}
}
