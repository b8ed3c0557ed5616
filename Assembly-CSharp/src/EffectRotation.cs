/*
 * Spins the object rotationValue degrees per second per axis; the default makes one turn around Y
 * per second.
 */
using UnityEngine;

public class EffectRotation : EffectTool
{
	public bool worldSpace = false;

	public Vector3 rotationValue = new Vector3(0, 360, 0);

	void Update ()
	{
		float delta = Time.deltaTime;
		trans.Rotate (delta * rotationValue.x, delta * rotationValue.y, delta * rotationValue.z, worldSpace ? Space.World : Space.Self);
	}
}
