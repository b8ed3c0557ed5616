/*
 * Turns the object toward the main camera every frame; the camera is found once per OnEnable, and
 * without one nothing happens.
 */
using UnityEngine;

public class LookAtMainCamera : MonoBehaviour
{
	/// <summary>
	/// LookMode true = Like Sprite
	/// </summary>
	public bool LookMode = false;

	Transform tranCamera;

	Transform tran;
	void OnEnable ()
	{
		tran = transform;
		tranCamera = Camera.main != null ? Camera.main.transform : null;
	}

	void Update ()
	{
		if (tranCamera == null)
			return;
		Vector3 vec = tranCamera.position - tran.position;
		if (LookMode) {
			// With the object upright, these cross products give the camera direction flattened to
			// the horizontal, so LookMode only yaws toward the camera.
			Vector3 right = Vector3.Cross (Vector3.up, vec);
			Vector3 forward = Vector3.Cross (tran.up, right);
			tran.rotation = Quaternion.LookRotation (-forward, Vector3.up);
		} else {
			tran.LookAt (tranCamera.position, Vector3.up);
		}
	}
}
