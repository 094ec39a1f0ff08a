/*
 * Shows one sled from the catalog as a static menu model. Display must run first, because Load and
 * UpdateSkin read the sled and the save game that it stores. Load instantiates the sled's prefab
 * only once, while Snowmobile is unset. It strips physics, sound and suspension from the copy and
 * parents it under this object. It then applies the skin selected in the save prefs before calling
 * back.
 */
using System;
using Rebar.Util;
using UnityEngine;

public class SledItemDisplayer : LockableItemDisplayer
{
    public SnowmobileData Snowmobile;
    public GameObject LoadingPlaceholder;

    private SaveGame saveGame;
    private Sled sled;
    /// <summary>
    /// The tint is kept so that Load can reapply it to sprites that were created after SetColor
    /// last ran.
    /// </summary>
    private Color tintColor = new Color(1, 1, 1);
    /// <summary>
    /// This counts skin requests. Each load remembers its number, so a slow, older load cannot
    /// overwrite a newer skin.
    /// </summary>
    private int skinsLoaded = 0;

    public override void Display(SaveGame saveGame, Rebar.Config.Item item)
    {
        this.saveGame = saveGame;
        sled = (Sled)item;
        base.Display(saveGame, item);
    }

    public void UpdateSkin(Action callback = null)
    {  
        // Before Load has created Snowmobile, no skin is loaded and the callback is not invoked.
        if (Snowmobile)
        {
            SledSkin skin = (SledSkin)Catalog.Instance.Inventory.Get(saveGame.Prefs.SelectedSkinForSled(sled.ID));

            // For example, two calls take numbers 1 and 2. If load 1 finishes last, skinsLoaded is
            // 2, so its skin is skipped, but its callback still runs.
            var mySkin = ++skinsLoaded;
            PrefabLoader.Load<GameObject>(skin.GameResources, delegate(GameObject skinPrefab)
            {
                if (skinsLoaded == mySkin)
                {
                    // Unity's bool check is false for a destroyed object, so a model removed
                    // during the load is left alone.
                    if (Snowmobile)
                    {
                        Snowmobile.ApplySkin(skinPrefab.GetComponent<SledSkinPrefab>());
                    }
                }

                if (callback != null)
                {
                    callback();
                }
            });
        }
    }

    protected override void SetColor(Color color)
    {
        this.tintColor = color;
        foreach (SpriteRenderer spriteRenderer in base.GetComponentsInChildren<SpriteRenderer>())
        {
            spriteRenderer.color = color;
        }
    }

    private void DestroyComponents(Type componentType)
    {
        // This collects every component of that type on the model and its children.
        var components = Snowmobile.GetComponentsInChildren(componentType);

        for (var i = components.Length - 1; i >= 0; i--)
        {
            GameObject.Destroy(components[i]);
        }
    }

    public void Load(Action loadedCallback)
    {
        if (!Snowmobile)
        {
            PrefabLoader.Load<GameObject>(sled.GameResources, delegate(GameObject sledPrefab)
            {
                var sledObject = Instantiate<GameObject>(sledPrefab);
                Snowmobile = sledObject.GetComponent<SnowmobileData>();
                // The tread renderer gets a fixed sorting order before the loop below shifts the
                // other orders.
                Snowmobile.TrackTread.gameObject.GetComponent<Renderer>().sortingOrder = 102;
                Destroy(Snowmobile.Rider);

                // These removals leave the copy as a display with no physics, collisions, texture
                // sounds or suspension.
                DestroyComponents(typeof(Joint2D));
                DestroyComponents(typeof(Rigidbody2D));
                DestroyComponents(typeof(Collider2D));
                DestroyComponents(typeof(SledTextureSoundPlayer));
                DestroyComponents(typeof(SnowmobileSuspension));

                Snowmobile.transform.parent = transform;
                Snowmobile.transform.localPosition = Vector3.zero;
                Snowmobile.transform.localScale = Vector3.one;
                foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
                {
                    // Adding 100 keeps the sled's own layering intact while lifting it above
                    // sprites with lower orders.
                    spriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 100;
                }
                // This reapplies any tint set by SetColor before the model existed.
                SetColor(tintColor);

                Destroy(LoadingPlaceholder);

                // loadedCallback runs only once the skin prefab has loaded.
                UpdateSkin(delegate()
                {
                    loadedCallback();
                });
            });
        }
        else
        {
            loadedCallback();
        }
    }
}
