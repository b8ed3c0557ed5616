/*
 * Keeps the child objects hidden until delayTime seconds pass, then shows them all at once. Awake
 * hides them, Start shows them right away when the delay is zero or less, and each later OnEnable
 * hides them again and restarts the countdown.
 */
using UnityEngine;

public class EffectDelay : EffectTool
{
	public float delayTime;

	float _timer;
	bool _done;
	protected bool isExecuteStart = false;

	public override void OnEnable ()
	{
		base.OnEnable ();
		if (isExecuteStart)
			restart ();
	}

	public override void restart ()
	{
		_timer = delayTime;
		activeTool = true;
		_done = false;
		setChildActive (false);
	}

	public override void stop ()
	{
		// Only pauses the countdown; the children keep their current visibility.
		activeTool = false;
	}

	void setChildActive (bool value)
	{
		int count = trans.childCount;
		for (int i = 0; i < count; ++i) {
			Transform child = trans.GetChild (i);
			if (child != null)
				child.gameObject.SetActive (value);
		}
	}

	public override void Awake ()
	{
		base.Awake ();
		setChildActive (false);
	}

	void Start ()
	{
		isExecuteStart = true;
		_timer = delayTime;
		if (delayTime <= 0.0f) {
			setChildActive (true);
			_done = true;
		}
	}

	void Update ()
	{
		if (activeTool && _done == false) {
			_timer -= Time.deltaTime;
			if (_timer <= 0) {
				setChildActive (true);
				_done = true;
			}
		}
	}
}
