/*
 * Switches all child Renderers on or off together through IsRender and keeps a position snapshot
 * in CachePos, taken in Start and refreshed only by UpdatePos.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistanceVisible : MonoBehaviour {  
	 
	public int Group = 0;
	 	
	[HideInInspector]
	public Transform CacheTran;
	
	[HideInInspector]
	public Vector3 CachePos;
	 
	
	Renderer[] mRenderer;
	
	bool mIsRender = true;
	public bool IsRender
	{
		set
		{
			if(value!=mIsRender)
			{
				mIsRender = value;
				// Before Start fills mRenderer the value is only stored; Start applies it to the
				// renderers later.
				if(mRenderer==null)return;
				for (int i = 0; i < mRenderer.Length; i++) 
				{
					if(mRenderer[i]!=null)
						mRenderer[i].enabled = value;
				}
			}
		}
		get
		{
			return mIsRender;
		}
	}
	 
	 
  
	void Start () {  
		CacheTran = transform;
		CachePos = CacheTran.position;
		mRenderer = this.gameObject.GetComponentsInChildren<Renderer> ();
		for (int i = 0; i < mRenderer.Length; i++) 
		{
			if(mRenderer[i].enabled!=mIsRender)
				mRenderer[i].enabled = mIsRender;
		}
	}
	
	public void UpdatePos()
	{
		CachePos = CacheTran.position;
	}	
}
