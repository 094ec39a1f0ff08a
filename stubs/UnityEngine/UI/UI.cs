// The engine stand-in: UnityEngine.UI components as plain data. Nothing is laid out or drawn;
// the values the code sets are kept for the host to read.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public Material material;

		/// <summary>Lets IMaterialModifier components on the object (e.g. a colour filter) rebuild their material.</summary>
		public void SetMaterialDirty()
		{
			Material current = material;
			foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
			{
				IMaterialModifier modifier = behaviour as IMaterialModifier;
				if (modifier != null)
					current = modifier.GetModifiedMaterial(current);
			}
			materialForRendering = current;
		}

		public Material materialForRendering { get; private set; }
	}

	public interface IMaterialModifier
	{
		Material GetModifiedMaterial(Material baseMaterial);
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;

		public void SetNativeSize()
		{
			RectTransform rect = transform as RectTransform;
			if (rect != null && sprite != null)
				rect.sizeDelta = sprite.size;
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;

		public bool IsInteractable()
		{
			return interactable;
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		/// <summary>A click as the event system gives it: onClick runs if the button is active and interactable.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && IsInteractable())
				onClick.Invoke();
		}
	}

	public class Toggle : Selectable
	{
		public bool isOn;
	}

	public class Slider : Selectable
	{
		public float value;
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }

		public RectTransform content;
		public MovementType movementType = MovementType.Elastic;
		public Vector2 velocity;
		public float horizontalNormalizedPosition;
		public float verticalNormalizedPosition;
	}

	public class InputField : Selectable
	{
		public string text = "";
	}
}

namespace UnityEngine
{
	public enum TextAnchor { MiddleLeft = 3, MiddleRight = 5 }

	public class CanvasRenderer : Component
	{
	}

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public Camera worldCamera;
	}
}

namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>A screen point in the rectangle's local space: through the camera if one is given
		/// (an orthographic camera over the whole screen), else screen and world are the same (overlay canvas).</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world = screenPoint;
			if (cam != null && Screen.width > 0 && Screen.height > 0)
				world = cam.ViewportToWorldPoint(new Vector3(screenPoint.x / Screen.width, screenPoint.y / Screen.height, 0f));
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
	}
}
