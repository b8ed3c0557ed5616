/*
 * Plays a sprite-sheet animation by stepping the material's main texture offset and scale over a
 * uvAnimationTileX by uvAnimationTileY grid, from frame from to frame to in time seconds, once or
 * looping; isFixed holds the first frame instead. Start turns the 1-based frame numbers into
 * 0-based ones, and each later OnEnable restarts the clip.
 */
using UnityEngine;

public class EffectTS : EffectTool
{
	public enum PLAY_MODE
	{
		ONCE,
		LOOP
	}

	protected Material mMaterial;

	public int uvAnimationTileX = 4;
	public int uvAnimationTileY = 4;
	public int from = 1;
	public int to = 16;
	public int row = 0;

	public PLAY_MODE _PlayMode;
	public float time = 1.0f;
	public bool isFixed = false;

	public bool reset = false;


	protected bool isExecuteStart = false;

	float _timer;
	int _totalFrame;
	Vector2 _offset;
	Vector2 _size;

	public override void OnEnable ()
	{
		base.OnEnable ();
		if (isExecuteStart)
			restart ();
	}

	public override void OnDestroy ()
	{
		base.OnDestroy ();
		Destroy (mMaterial);
		mMaterial = null;
	}

	public override void restart ()
	{
		_timer = 0;
		activeTool = true;
		_totalFrame = to - from;

		if (isFixed) {
			setTex (from, row);
		}
	}

	public override void Awake ()
	{
		base.Awake ();
		mMaterial = GetComponent<Renderer>().material;
	}

	// Use this for initialization
	void Start ()
	{
		isExecuteStart = true;
		_timer = 0;

		from --;
		to --;
		_totalFrame = to - from;

		if (isFixed) {
			setTex (from, row);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (activeTool && !isFixed) {
			// 如果不是循环的循环动画，播放完毕后直接退出。
			if (_PlayMode == PLAY_MODE.ONCE && _timer >= time) {
				return;
			}

			//设置当前帧
			_timer += Time.deltaTime;
			// With from 0, to 15 and time 1: at 0.5 s frame 7 shows; in LOOP at 1.1 s the count 16
			// wraps modulo 16 back to frame 0.
			int currentFrame = from + ((int)(_timer * _totalFrame / time) % (_totalFrame + 1));
			setTex (currentFrame, row);
		}
	}

	void setTex (int uIndex, int vIndex)
	{
		_size.x = 1.0f / uvAnimationTileX;
		_size.y = 1.0f / uvAnimationTileY;
		int u = uIndex % uvAnimationTileX;
		int v = vIndex + uIndex / uvAnimationTileX;
		_offset.x = u * _size.x;
		// Frames run left to right, then down the rows, with row 0 at the top because UV y grows
		// upward; frame 7 on a 4 by 4 grid gives offset (0.75, 0.5).
		_offset.y = 1.0f - _size.y - v * _size.y;

		mMaterial.SetTextureOffset ("_MainTex", _offset);
		mMaterial.SetTextureScale ("_MainTex", _size);
	}
}
