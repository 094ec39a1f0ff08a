/*
 * Drives a scrolling item picker built on a Unity ScrollRect, filling it with prefab instances
 * bound to catalog items of a type chosen by the subclass. Start builds the item list, measures
 * the viewport and item sizes along the scroll axis, and picks one of two modes from the
 * ScrollRect's movement type: a bounded mode with one instance per item, or a wrapping mode that
 * recycles a small ring of instances as the offset moves. Scrolled turns each normalized scroll
 * position into the current item index, plays a page sound, rebinds the current item and rescales
 * instances by their distance from the centre. ScrollToClick and ScrollToItem ease the normalized
 * position toward a target page using the same index-to-position mapping.
 */
using Rebar.Common;
using Rebar.Config;
using Rebar.Saving;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class GameMenuScrollController : MonoBehaviour
{
	public ScreenRoot ScreenRoot;
	public ScrollRect ScrollController;
	public GameObject ScrollablePrefab;
	public float OuterScale;
	/// <summary>
	/// Stays false until SetupCurrentItem first runs, so the vibration fires on later item changes
	/// but not on the initial selection.
	/// </summary>
	private bool DisplayedFirstItem;

	protected float scrollableSize;
	protected float scrollItemSize;
	/// <summary>
	/// Number of instances: every database item in bounded mode, or 2 * displayItemSideCount + 1
	/// ring slots in wrapping mode.
	/// </summary>
	protected int displayItemCount;
	protected int displayItemSideCount;
	/// <summary>
	/// Logical index of the centred item; in wrapping mode it can go negative or past the database
	/// length and is wrapped with ModulusArrayIndex wherever it is used.
	/// </summary>
	protected int displayItemOffset;
	protected GameObject[] displayItems;
	/// <summary>
	/// Wrapping mode only: the logical index each ring slot currently shows, so
	/// RepositionScrollables can tell which slots are stale.
	/// </summary>
	protected int[] scrollIndices;
	protected bool continuous;
	/// <summary>
	/// Scales the normalized position into an index: database.Length pages in bounded mode, but 2
	/// in wrapping mode, where pageCount - 1 is 1 and the unrestricted position is read directly as
	/// an item index.
	/// </summary>
	protected int pageCount;
	private Vector3 originalScale;
	protected Item[] database;
	protected abstract Type DatabaseType { get; }

	protected virtual ScrollOrientation Direction
	{
		get { return ScrollOrientation.horizontal; }
	}

	protected virtual string InitialItemID
	{
		get { return string.Empty; }
	}

	protected virtual int InitialItemIndex
	{
		get
		{
			var lookForID = InitialItemID;
			// Falls back to the first item when no item's ID matches.
			var index = Array.FindIndex(database, item => item.ID == lookForID);
			return index != -1 ? index : 0;
		}
	}

	protected virtual SoundEffect ChangePageSoundEffect
	{
		get { return SoundEffect.UISwipe; }
	}

	#region Scrollable Controller

	public void Scrolled(Vector2 value)
	{
		// Bounded mode with 5 items: a position of 0.5 gives round(0.5 * 4) = 2; in wrapping mode
		// a position of 3.4 gives 3.
		var i = Mathf.RoundToInt(((Direction == ScrollOrientation.horizontal ? value.x : value.y)) * (pageCount - 1));

		if (displayItemOffset != i)
		{
			// Overscrolling past either end in bounded mode gives an out-of-range index, and the
			// sound plays only when both the old and new index lie inside the list.
			if (continuous || (i >= 0 && i < database.Length && displayItemOffset >= 0 && displayItemOffset < database.Length))
			{
				SoundManager.PlaySound(ChangePageSoundEffect);
			}

			displayItemOffset = i;

			if (!continuous) {
				// The raw index is clamped so overscroll keeps the first or last item current.
				SetupCurrentItem(database[BoundArrayIndex(displayItemOffset, database.Length)]);
			} else {
				RepositionScrollables();
			}
		}

		ResizeItems(value);
	}

	private void ResizeItems(Vector2 scrollPositionVector)
	{
		if (OuterScale == 1f)
			return;

		var scrollPosition = Direction == ScrollOrientation.horizontal ? scrollPositionVector.x : scrollPositionVector.y;

		// Distance at which an item reaches OuterScale; bounded mode adds one and first converts
		// the normalized position into an item index, while wrapping mode compares the raw
		// position with each slot's logical index.
		var maxDist = displayItemSideCount;
		if (!continuous) {
			maxDist ++;
			scrollPosition = scrollPosition * (displayItemCount - 1);
		}

		for (int i = 0; i < displayItemCount; i++)
		{
			var item = displayItems[i];
			var idx = !continuous ? i : scrollIndices[i];
			var distance = Mathf.Abs(scrollPosition - idx);
			// With OuterScale 0.5 and maxDist 3, the centred item gets ratio 1 and scale sin(PI/2)
			// = 1, while one 3 away gets ratio 0.5 and scale sin(PI/4), about 0.71; z keeps its
			// original value.
			var ratio = 1f - (distance / maxDist) * (1f - OuterScale);

			var sinv = Mathf.Sin(ratio * Mathf.PI / 2);
			item.transform.localScale = new Vector3(originalScale.x * sinv, originalScale.y * sinv, originalScale.z);
		}
	}

	#endregion

	#region Protected methods

	protected virtual Item[] CreateDatabase()
	{
		InventoryItem[] items = Catalog.Instance.Inventory.GetItems(DatabaseType);

		if (typeof(HidableInventoryItem).IsAssignableFrom(DatabaseType)) {
			// Items hidden and unowned in the current save are filtered out only for hidable item
			// types.
			return items.Cast<HidableInventoryItem>().Where(i => !i.GetHiddenAndUnowned(ScreenRoot.SaveGame)).ToArray();
		} else {
			return items;
		}
	}

	protected virtual void Start()
	{
		database = CreateDatabase();

		originalScale = ScrollablePrefab.transform.localScale;

		if (Direction == ScrollOrientation.horizontal)
		{
			scrollableSize = GetComponent<RectTransform>().rect.width;
			scrollItemSize = ScrollController.GetComponent<RectTransform>().rect.width;
		}
		else
		{
			scrollableSize = GetComponent<RectTransform>().rect.height;
			scrollItemSize = ScrollController.GetComponent<RectTransform>().rect.height;
		}

		// Items needed on each side of the centre: a 1000-wide viewport with 200-wide items gives
		// ceil(800 / 2 / 200) + 1 = 3.
		displayItemSideCount = Mathf.CeilToInt((scrollableSize - scrollItemSize) / 2 / scrollItemSize) + 1;

		displayItemOffset = InitialItemIndex;
		continuous = ScrollController.movementType == ScrollRect.MovementType.Unrestricted;

		if (!continuous)
		{
			displayItemCount = database.Length;
			pageCount = database.Length;

			SetDefaultScrollLocation();

			//The content of the scroll area needs to be as wide as the number of items in the scroll area
			ScrollController.content.GetComponent<RectTransform> ().anchorMax = new Vector2(database.Length, 1.0f);

			//Instatiate every item in display items
			displayItems = new GameObject[displayItemCount];
			for (int i = 0; i < displayItemCount; ++i)
			{
				displayItems[i] = MakeScrollableAtIndex(i);
			}

			SetupCurrentItem(database[BoundArrayIndex(displayItemOffset, database.Length)]);
		}
		else
		{
			displayItemCount = displayItemSideCount * 2 + 1;
			// With pageCount 2, Scrolled reads the position itself as the index, matching
			// SetDefaultScrollLocation, which sets the raw initial index in this mode.
			pageCount = 2;

			SetDefaultScrollLocation();
			RepositionScrollables();
		}

		// Scales the instances for a rest position of zero; a nonzero initial index gets no
		// scaling here.
		if (InitialItemIndex == 0)
			ResizeItems(Vector2.zero);
	}

	void SetDefaultScrollLocation()
	{
		// Bounded mode maps the index onto 0..1, so index 2 of 5 items gives 0.5; a list of one
		// item or fewer uses the index itself and avoids dividing by zero.
		var position = (continuous || database.Length <= 1) ? (float)InitialItemIndex : (float)InitialItemIndex / (database.Length - 1);
		if (Direction == ScrollOrientation.horizontal) {
			ScrollController.horizontalNormalizedPosition = position;
		} else {
			ScrollController.verticalNormalizedPosition = position;
		}
	}

	protected void RepositionScrollables()
	{
		var needToCreate = displayItems == null;
		if (needToCreate)
		{
			displayItems = new GameObject[displayItemCount];
			scrollIndices = new int[displayItemCount];
		}

		if (database.Length == 0)
		{
			return;
		}

		SetupCurrentItem(database[ModulusArrayIndex(displayItemOffset, database.Length)]);

		for (var i = displayItemOffset - displayItemSideCount; i <= displayItemOffset + displayItemSideCount; ++i)
		{
			// Ring slot for logical index i: with 7 slots, -1 lands in slot 6 and 7 in slot 0, so
			// moving by one replaces only the slot that fell off the far side.
			var dislayItemIndex = ModulusArrayIndex(i, displayItems.Length);
			// needToCreate forces every slot to be built on the first pass, since the zero-filled
			// scrollIndices would otherwise match index 0.
			if (scrollIndices[dislayItemIndex] != i || needToCreate)
			{
				var newInstance = MakeScrollableAtIndex(i);

				var trash = displayItems[dislayItemIndex];
				if (trash != null)
				{
					Destroy(trash);
				}

				displayItems[dislayItemIndex] = newInstance;
				scrollIndices[dislayItemIndex] = i;
			}
		}
	}

	public GameObject CurrentDisplayItem
	{
		get
		{
			var idx = ModulusArrayIndex(displayItemOffset, displayItems.Length);
			return displayItems[idx];
		}
	}

	private GameObject MakeScrollableAtIndex(int i)
	{
		// The data index wraps, while the position below uses the unwrapped index, so
		// wrapping-mode items keep extending along the content.
		Item scrollable = database[ModulusArrayIndex(i, database.Length)];

		var newScrollable = Instantiate(ScrollablePrefab);
		newScrollable.SetActive(true);
		SetupNewItem(newScrollable, scrollable);
		RectTransform newRectTransform = newScrollable.GetComponent<RectTransform> ();
		newRectTransform.SetParent(ScrollController.content, false);

		Vector3 screenPoint = newRectTransform.localPosition;
		if (Direction == ScrollOrientation.horizontal) {
			// Each item is centred in its own slot: index 2 with 200-wide items sits at 500.
			newRectTransform.localPosition = new Vector3 ((i + 0.5f) * scrollItemSize, screenPoint.y, screenPoint.z);
		} else {
			newRectTransform.localPosition = new Vector3 (screenPoint.x, (i + 0.5f) * scrollItemSize, screenPoint.z);
		}

		return newScrollable;
	}

	protected virtual void SetupCurrentItem(Item scrollable)
	{
		if (DisplayedFirstItem)
		{
			VibrationManager.PlayBuiltinEffect(14);
		}

		DisplayedFirstItem = true;
	}

	protected virtual void SetupNewItem(GameObject newInstance, Item scrollable)
	{
		newInstance.GetComponent<ScrollableItem>().Display(ScreenRoot.SaveGame, scrollable);
	}

	protected virtual void CleanUp(GameObject trash)
	{
	}

	protected int BoundArrayIndex(int index, int arrayLength)
	{
		// Clamps into 0..arrayLength-1: with length 5, -1 becomes 0 and 7 becomes 4.
		return Mathf.Max(0, Mathf.Min(arrayLength - 1, index));
	}

	protected int ModulusArrayIndex(int index, int arrayLength)
	{
		// Adds whole lengths until non-negative, then takes the remainder: -7 with length 5
		// becomes -2, then 3.
		while (index < 0) {
			index += arrayLength;
		}

		index = index % arrayLength;

		return index;
	}

	#endregion

	public void ResetupItems()
	{
		for (var i = 0; i < displayItems.Length; ++i)
		{
			// Rebinds existing instances without recreating them; wrapping mode uses each slot's
			// logical index, bounded mode the slot position.
			SetupNewItem(displayItems[i], database[ModulusArrayIndex(continuous ? scrollIndices[i] : i, database.Length)]);
		}

		var scrollable = database[ModulusArrayIndex(displayItemOffset, database.Length)];
		SetupCurrentItem(scrollable);
	}

	#region Menu Interaction

	public void ScrollToClick(BaseEventData eventData)
	{
		if (!ScrollController.enabled)
			return;

		RectTransform scrollingArea = ScrollController.GetComponent<RectTransform>();
		PointerEventData pData = (PointerEventData) eventData;
		// A pointer event that ended a drag does not snap.
		if (pData.dragging)
		{
			return;
		}

		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(scrollingArea, pData.position,
		                                                        GetCamera(),
		                                                        out localPos);

		float fraction, pagePos;
		if (Direction == ScrollOrientation.horizontal) {
			fraction = localPos.x / scrollingArea.rect.width;
			pagePos = ScrollController.horizontalNormalizedPosition;
		} else {
			fraction = localPos.y / scrollingArea.rect.height;
			pagePos = ScrollController.verticalNormalizedPosition;
		}

		if (!continuous) {	// for discrete case, pagePos is fractional number, so convert into an 'index' here
			pagePos = pagePos * (database.Length - 1);
		}

		// Adds the click offset, as a fraction of the viewport size, to the current index: at
		// index 2, a click 0.6 widths from the rect's local origin rounds 2.6 to page 3.
		int targetPage = Mathf.RoundToInt(fraction + pagePos);
		StartCoroutine(SnapToPage(targetPage));
	}

	public void ScrollToItem(int index)
	{
		StartCoroutine(SnapToPage(index));
	}

	private IEnumerator SnapToPage(int targetPage)
	{
		float time = 0f;
		var totalTime = 0.7f;
		float startPage = (Direction == ScrollOrientation.horizontal) ? ScrollController.horizontalNormalizedPosition : ScrollController.verticalNormalizedPosition;

		// Bounded mode with one item or none has nowhere to move, and the target conversion would
		// divide by zero.
		if (continuous || database.Length > 1) {
			var target = !continuous ? (float)targetPage / (float)(database.Length - 1) : targetPage;
			while (time < totalTime) {
				yield return null;
				// Clamping time makes the last frame land exactly on the target.
				time = Mathf.Min(time + Time.deltaTime, totalTime);
				float progress = time / totalTime;
				// Ease-out: halfway through the 0.7 seconds, progress is already 0.75.
				progress = 1f - (1f - progress) * (1f - progress);
				if (Direction == ScrollOrientation.horizontal) {
					ScrollController.horizontalNormalizedPosition = Mathf.Lerp(startPage, target, progress);
				} else {
					ScrollController.verticalNormalizedPosition = Mathf.Lerp(startPage, target, progress);
				}
			}
		}
	}
	#endregion

	#region Dependency helpers
	protected Canvas GetCanvas()
	{
		return GetComponentInParent<Canvas>();
	}

	protected Camera GetCamera()
	{
		Canvas canvas = GetCanvas();
		return canvas != null ? canvas.worldCamera : null;
	}
	#endregion
}
