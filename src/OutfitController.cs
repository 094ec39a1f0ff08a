/*
 * Gives a body a random mix of two outfits. SwitchBody flips separate coins for the head, the
 * torso with both arms, and the butt with both legs. SwapArray puts one sprite on every renderer
 * in an array, so left and right limbs always match.
 */
using UnityEngine;

public class OutfitController : MonoBehaviour
{
	//head
	public Sprite	Head1;

	//torso
	public Sprite	Torso1;
	public Sprite	UpperArm1;
	public Sprite	LowerArm1;

	//butt
	public Sprite	Butt1;

	//legs
	public Sprite	UpperLeg1;
	public Sprite	LowerLeg1;


	//outfit2
	public Sprite	Head2;

	//torso2
	public Sprite	Torso2;
	public Sprite	UpperArm2;
	public Sprite	LowerArm2;

	//butt2
	public Sprite	Butt2;

	//legs2
	public Sprite	UpperLeg2;
	public Sprite	LowerLeg2;

	//sprites
	public SpriteRenderer	Head;
	public SpriteRenderer	Torso;
	public SpriteRenderer[]	UpperArm;
	public SpriteRenderer[]	LowerArm;
	public SpriteRenderer	Butt;
	public SpriteRenderer[]	UpperLeg;
	public SpriteRenderer[]	LowerLeg;
	

	public void	SwitchBody()
	{
		// A fresh generator on each call, seeded from the engine's generator, so calls in quick
		// succession do not repeat the same picks.
		System.Random rand = new System.Random(Random.Range(int.MinValue, int.MaxValue));

		// Each coin has a one-in-two chance of choosing outfit 2.
		if (rand.Next(2) == 0)
		{
			Head.sprite = Head2;
		}
		else
		{
			Head.sprite = Head1;
		}
		
		// The arms follow the torso's outfit so that an upper body never mixes the two.
		if (rand.Next(2) == 0)
		{
			Torso.sprite = Torso2;

			SwapArray(UpperArm2, UpperArm);
			SwapArray(LowerArm2, LowerArm);
		}
		else
		{
			Torso.sprite = Torso1;

			SwapArray(UpperArm1, UpperArm);
			SwapArray(LowerArm1, LowerArm);	
		}
		
		// The legs follow the butt's outfit for the same reason.
		if (rand.Next(2) == 0)
		{
			Butt.sprite = Butt2;

			SwapArray(UpperLeg2, UpperLeg);
			SwapArray(LowerLeg2, LowerLeg);
		}
		else
		{	
			Butt.sprite = Butt1;
			
			SwapArray(UpperLeg1, UpperLeg);
			SwapArray(LowerLeg1, LowerLeg);
		}


	}

	void	SwapArray(Sprite sprite, SpriteRenderer[] renderers)
	{
		foreach (SpriteRenderer	renderer in renderers)
		{
			renderer.sprite = sprite;
		}
	}
}
