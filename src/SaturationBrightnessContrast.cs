/*
 * Applies saturation, brightness and contrast to a UI Graphic by handing it a private copy of its
 * material with those three shader floats set. The copy is rebuilt whenever the base material
 * changes and destroyed on replacement or destroy. Refresh marks the material dirty so the UI
 * requests the modified material again.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Graphic))]
public class SaturationBrightnessContrast : MonoBehaviour, IMaterialModifier
{
	private Material LocalInstance;
	private Material LastBaseMaterial;

	[Range(0f,1f)]
	public float Saturation = 0.5f;

	[Range(0f,1f)]
	public float Brightness = 0.5f;
	
	[Range(0f,1f)]
	public float Contrast = 0.5f;
		
	private void Start()
	{
	}

	public Material GetModifiedMaterial(Material baseMaterial)
	{
		// While disabled the base material passes through unchanged, which is why OnDisable
		// refreshes.
		if (!enabled)
		{
			return baseMaterial;
		}
		
		if (LocalInstance == null || baseMaterial != LastBaseMaterial)
		{
			DestroyLocalInstance();		
			LocalInstance = new Material(baseMaterial);
			LastBaseMaterial = baseMaterial;
		}

		LocalInstance.SetFloat("_Saturation", Saturation);
		LocalInstance.SetFloat("_Brightness", Brightness);
		LocalInstance.SetFloat("_Contrast", Contrast);

		return LocalInstance;
	}

	public void Refresh()
	{
		GetComponent<Graphic>().SetMaterialDirty();
	}

	private void OnEnable()
	{
		Refresh();
	}
	
	private void OnDisable()
	{
		Refresh();
	}

	private void OnDestroy()
	{
		DestroyLocalInstance();
	}
	
	private void DestroyLocalInstance()
	{
		if (LocalInstance)
		{
			Destroy(LocalInstance);
		}
	}
}
