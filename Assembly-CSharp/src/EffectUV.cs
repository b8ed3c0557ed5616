/*
 * Scrolls the renderer's main texture offset at scrollSpeedX/Y units per second from the start
 * offsets, after applying the start tiling. Awake disables the component when the renderer, its
 * material or its texture is missing; OnDisable resets the offset and drops the material reference
 * so Update fetches it again; OnDestroy destroys the material instance.
 */
using UnityEngine;

public class EffectUV : EffectTool
{
	Material _mainMaterial;
	Vector2 _offset;

	public float TilingStartX = 1.0f;
	public float TilingStartY = 1.0f;
	public float scrollStartX;
	public float scrollStartY;
	public float scrollSpeedX;
	public float scrollSpeedY;

	float _scrollX;
	float _scrollY;

	public override void restart ()
	{
		// Unlike the base, this leaves activeTool untouched, and Update does not check it.
		_scrollX = scrollStartX;
		_scrollY = scrollStartY;
	}

	public override void Awake ()
	{
		base.Awake ();
		Renderer render = GetComponent<Renderer>();
		if (render == null || render.material == null || render.material.mainTexture == null) {
			this.enabled = false;
		} else {
			_mainMaterial = render.material;
		}

		_scrollX = scrollStartX;
		_scrollY = scrollStartY;
		if (_mainMaterial != null) {
			_mainMaterial.mainTextureScale = new Vector2 (TilingStartX, TilingStartY);
		}
	}

	public override void OnDestroy ()
	{
		base.OnDestroy ();
		Renderer render = GetComponent<Renderer>();
		if (render != null)
			Destroy (render.material);
		_mainMaterial = null;
	}

	public override void OnDisable ()
	{
		_scrollX = scrollStartX;
		_scrollY = scrollStartY;
		if (_mainMaterial != null) {
			_mainMaterial.mainTextureOffset = new Vector2 (_scrollX, _scrollY);
			_mainMaterial = null;
		}
	}

	void Update ()
	{
		// 加载资源，材质会被释放
		if (_mainMaterial == null) {
			_mainMaterial = GetComponent<Renderer>().material;
		}

		if (_mainMaterial != null) {
			float delta = Time.deltaTime;
			_scrollX += delta * scrollSpeedX;
			_scrollY += delta * scrollSpeedY;
			// Keeps values bounded: past magnitude 10 they shift by a whole 10, e.g. 10.3 becomes
			// 0.3, which a repeating texture shows the same way.
			_scrollX = Mathf.Abs (_scrollX) > 10f ? _scrollX - 10f * Mathf.Sign (_scrollX) : _scrollX;
			_scrollY = Mathf.Abs (_scrollY) > 10f ? _scrollY - 10f * Mathf.Sign (_scrollY) : _scrollY;
			_offset.x = _scrollX;
			_offset.y = _scrollY;
			_mainMaterial.mainTextureOffset = _offset;
		}
    
    }
}
