using UnityEngine;

/// <summary>
/// One spring of a chunk's snow surface. When its slider moves, the chunk redraws the snow mesh
/// there (ChunkGameObject.SnowMoved).
/// </summary>
public class SnowColumn : MonoBehaviour
{
	public ChunkGameObject Chunk;
	public SnowInfo SnowInfo;
	public int Index;
	public SliderJoint2D Slider;

	private float lastTranslation;

	void FixedUpdate()
	{
		if(Slider == null || Chunk == null)
			return;
		float translation = Slider.jointTranslation;
		if(translation != lastTranslation)
		{
			lastTranslation = translation;
			Chunk.SnowMoved(this);
		}
	}
}
