/*
 * Stretches a sprite vertically with a slider joint, scaling its starting y by (height +
 * translation) / height; a sprite 2 high with 1 of travel grows to 1.5 times.
 */
using UnityEngine;

public class SliderScale : MonoBehaviour
{	
	public SliderJoint2D Slider;
	
	private float height;
	
	private Vector3 scale;
	
	private void Start()
	{
		var background = gameObject.GetComponent<SpriteRenderer>();
		height = background.bounds.size.y;
		
		scale = transform.localScale;
	}
	
	private void LateUpdate()
	{
		transform.localScale = new Vector3(scale.x, scale.y * (height + Slider.jointTranslation) / height, scale.z);
	}
}
