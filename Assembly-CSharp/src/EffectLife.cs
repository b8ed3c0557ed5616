/*
 * Deactivates its own GameObject once life seconds have passed since it was last enabled.
 */
using UnityEngine;

public class EffectLife : EffectTool
{
	public float life = 5.0f;

	float _time;

	public override void OnEnable ()
	{
		base.OnEnable ();
		_time = 0.0f;
		gameObject.SetActive (true);
	}

	void Update ()
	{
		_time += Time.deltaTime;
		if (_time >= life) {
			gameObject.SetActive (false);
		}
	}
}
