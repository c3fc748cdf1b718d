/*
 * Loads the sprite atlas from an asset bundle one frame after Start and serves sprites from it.
 * The atlasRequested handler gives Unity whatever atlas is loaded when a request arrives, which
 * may be null. GetSprite returns null and IsReady returns false until loading finishes. OnDestroy
 * unloads the bundle together with its loaded assets.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.U2D;

public class ResourcesController : Singleton<ResourcesController>
{
	private SpriteAtlas atlas;
    
	[Header("Materials")] 
	public Material greyScaleMaterial;

	private AssetBundle atlasBundle;

	public void Start()
	{
		Timing.RunCoroutine(_LoadResources());
	}

	private IEnumerator<float> _LoadResources()
	{
		yield return 0;
		ResourceQuality quality = ResourceQuality.HD;
		// With HD quality the path ends in spriteatlas.hd.
		string path = string.Format("{0}!assets/AssetBundles/spriteatlas.{1}", Application.dataPath, quality.ToString().ToLower());
		SpriteAtlasManager.atlasRequested += (tag, action) =>
		{
			Debug.Log("atlas requested " + tag + " has atlas loaded = " + (atlas != null));
			action(atlas);
		};
		atlasBundle = AssetBundle.LoadFromFile(path);
		if (atlasBundle == null)
		{
			yield break;
		}
		foreach (string assetName in atlasBundle.GetAllAssetNames())
		{
			if (assetName.EndsWith(".spriteatlas"))
			{
				atlas = atlasBundle.LoadAsset(assetName) as SpriteAtlas;
			}
		}
	}

	public Sprite GetSprite(string spriteName)
	{
		return atlas == null ? null : atlas.GetSprite(spriteName);
	}

	public bool IsReady()
	{
		return atlas != null;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		if (atlasBundle != null)
		{
			atlasBundle.Unload(true);
		}
		atlasBundle = null;
		atlas = null;
	}
}
