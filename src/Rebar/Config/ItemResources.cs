using UnityEngine;

namespace Rebar.Config
{
	/// <summary>
	/// Holds the icon resource for an item
	/// </summary>
	public class ItemResources : ResourceScript
	{
		const int IconIndex = 0;

		public Sprite Icon
		{
			// Returns null when no icon has been stored or the slot holds a non-Sprite.
			get { return FetchItem<Sprite>( IconIndex ); }
			set { StoreItem( IconIndex, value ); }
		}

	}
}
