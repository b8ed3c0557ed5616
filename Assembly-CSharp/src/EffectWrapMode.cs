/*
 * Forces the renderer's shared texture to Repeat or Clamp wrapping according to isReapeat, and on
 * destroy sets it back to Repeat or Clamp as Start found it. The change is made on the shared
 * texture asset, so every user of it sees it.
 */
using UnityEngine;

public class EffectWrapMode : MonoBehaviour
{
	public bool isReapeat = true;

	private bool oldWrapIsReapeat = false;

	void Start ()
	{
		if (GetComponent<Renderer>().sharedMaterial.mainTexture.wrapMode == TextureWrapMode.Repeat) {
			oldWrapIsReapeat = true;
			if (!isReapeat) {
				GetComponent<Renderer>().sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Clamp;
			}
		} else {
			if (isReapeat) {
				oldWrapIsReapeat = false;
				GetComponent<Renderer>().sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
			}
		}
	}

	void OnDestroy ()
	{
		if (oldWrapIsReapeat) {
			GetComponent<Renderer>().sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
		} else {
			GetComponent<Renderer>().sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Clamp;
		}

	}
}
