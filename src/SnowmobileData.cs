using UnityEngine;

/// <summary>
/// The root of a sled prefab: its parts, the rider with its gear, and the renderers a skin
/// replaces.
/// </summary>
public class SnowmobileData : MonoBehaviour
{
	public GameObject Chasis;
	public GameObject Rider;
	public SnowmobileSuspension Ski;
	public SnowmobileSuspension Track;
	public SpriteRenderer TrackTread;
	public GearController GearController;

	public SpriteRenderer ChasisRenderer;
	public SpriteRenderer SkiRenderer;
	public SpriteRenderer[] ShortArmRenderers = new SpriteRenderer[0];
	public SpriteRenderer[] LongArmRenderers = new SpriteRenderer[0];
	public SpriteRenderer[] PistonRenderers = new SpriteRenderer[0];
	public SpriteRenderer[] SpringRenderers = new SpriteRenderer[0];

	/// <summary>
	/// Puts the skin's sprites on the parts; a part the skin leaves without a sprite keeps its own.
	/// </summary>
	public void ApplySkin(SledSkinPrefab skin)
	{
		SetSprite(ChasisRenderer, skin.ChasisSprite);
		SetSprite(SkiRenderer, skin.SkiSprite);
		SetSprite(TrackTread, skin.TrackSprite);
		foreach(SpriteRenderer renderer in ShortArmRenderers)
			SetSprite(renderer, skin.ShortArmSprite);
		foreach(SpriteRenderer renderer in LongArmRenderers)
			SetSprite(renderer, skin.LongArmSprite);
		foreach(SpriteRenderer renderer in PistonRenderers)
			SetSprite(renderer, skin.PistonSprite);
		foreach(SpriteRenderer renderer in SpringRenderers)
			SetSprite(renderer, skin.SpringSprite);
	}

	private static void SetSprite(SpriteRenderer renderer, Sprite sprite)
	{
		if(renderer && sprite)
			renderer.sprite = sprite;
	}
}
