/*
 * Moves a 3D item between its game pose and two display modes, and back again: a fixed spot in the
 * UI camera's viewport (PlaceInShop and RemoveFromShop) and a slot in a UIScroller
 * (AttachToScroller and DetachFromScroller). Entering either mode backs up the transform, moves
 * renderers to the UI_DALTETEC layer and rewrites the shared materials (texture mip bias -1, black
 * rim colour), recording the game values per material. Leaving puts the layer back to 0 and,
 * optionally, restores the materials. Placement values come from shopData, which Awake takes from
 * the manager or from a ShopItemDataOverride. Items register with StrawberryShopItemsManager in
 * Start, and OnDestroy unregisters them and undoes any shop or scroller state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TorroVex.Shop;

[AddComponentMenu ("TorroVex/Shop/StrawberryShopItem")]
public class StrawberryShopItem : IntrusiveListNode <StrawberryShopItem>
{
    /// <summary>
    /// Chooses the default shopData in Awake. It also decides whether the materials are converted
    /// (fruit boxes are not) and whether PlaceInShop applies the in-game UI scaling.
    /// </summary>
    public ItemType type;

    /// <summary>
    /// Not serialized, so every instance starts empty. Clone copies it by hand, and RemoveFromShop
    /// calls back into StrawberryDataLoader only when it is set.
    /// </summary>
    [NonSerialized]
    public string id = string.Empty;
    /// <summary>
    /// Assigned in Awake; every shop and scroller position, rotation and scale below reads from it.
    /// </summary>
    protected StrawberryShopItemsManager.ShopDataPerItemType shopData;
    
    /// <summary>
    /// True between PlaceInShop and RemoveFromShop; Clone and OnDestroy test it to undo the shop
    /// pose.
    /// </summary>
    protected bool inShop = false;
    /// <summary>
    /// These are saved by PlaceInShop and restored by RemoveFromShop, while AttachToScroller saves
    /// only the scale.
    /// </summary>
    protected Vector3 prevLocalPos;
    protected Quaternion prevLocalRot;
    protected Vector3 prevLocalScale;

    /// <summary>
    /// Non-null while attached; Clone and OnDestroy test it.
    /// </summary>
    protected UIScroller scroller = null;
    /// <summary>
    /// -1 means not attached, and Update does nothing for a negative index.
    /// </summary>
    protected int indexInScroller = -1;

    /// <summary>
    /// Filled by SetupMaterialsForShop and set back to null by SetupMaterialsForGame, which returns
    /// early while it is null.
    /// </summary>
    protected Renderer[] renderers = null;
    /// <summary>
    /// Game-side values of one shared material, written back by SetupMaterialsForGame.
    /// </summary>
    protected struct MaterialData
    {
        public bool hasTexture;
        public bool hasRimColor;
        public float mipmapBias;
        public Color rimColor;
    }
    /// <summary>
    /// Keyed by shared material, so a material used by several renderers is backed up and changed
    /// only once.
    /// </summary>
    protected Dictionary<Material, MaterialData> materialsData = new Dictionary<Material, MaterialData>();
    // The game values, kept the first time a material or texture is set up for the shop, so an item
    // or material that shares one set up later does not take the shop values as the originals.
    protected static Dictionary<Material, Color> gameRimColors = new Dictionary<Material, Color>();
    protected static Dictionary<Texture, float> gameMipmapBiases = new Dictionary<Texture, float>();

    /// <summary>
    /// Because sharedMaterials are edited, every object that uses the same material or texture also
    /// shows the shop values until SetupMaterialsForGame restores them.
    /// </summary>
    protected void SetupMaterialsForShop(bool changeLayer)
    {
        int shopLayer = LayerMask.NameToLayer("UI_DALTETEC");

        // fetch renderers
        this.renderers = this.gameObject.GetComponentsInChildren<Renderer>(true);
        // Cleared so that a repeated call rebuilds the table. The originals are then taken from
        // the static tables, not from the materials, which may already hold shop values.
        this.materialsData.Clear();

        foreach (Renderer renderer in renderers)
        {
            // assuming fruit boxes are not meant to be transformed into the shop
            if (this.type != ItemType.FruitBox)
            {
                // backup the original data in each materials
                Material[] materials = renderer.sharedMaterials;
                foreach (Material mtl in materials)
                {
                    // A material listed twice, on one renderer or on several, is handled once.
                    if (materialsData.ContainsKey(mtl))
                        continue;

                    bool mtlHasTexture = null != mtl.mainTexture;
                    bool mtlHasRimColor = mtl.HasProperty("_RimColor");
                    if (mtlHasTexture && !gameMipmapBiases.ContainsKey(mtl.mainTexture))
                        gameMipmapBiases.Add(mtl.mainTexture, mtl.mainTexture.mipMapBias);
                    if (mtlHasRimColor && !gameRimColors.ContainsKey(mtl))
                        gameRimColors.Add(mtl, mtl.GetColor("_RimColor"));
                    // Read back from the static table rather than the texture. For example, a bias
                    // of 0.5 saved by an earlier item stays 0.5 even though the texture now holds
                    // -1.
                    float mtlMipmapBias = mtlHasTexture ? gameMipmapBiases[mtl.mainTexture] : 0;
                    Color mtlRimColor = mtlHasRimColor ? gameRimColors[mtl] : Color.white;

                    materialsData.Add(mtl, new MaterialData()
                    {
                        hasTexture = mtlHasTexture,
                        hasRimColor = mtlHasRimColor,
                        mipmapBias = mtlMipmapBias,
                        rimColor = mtlRimColor
                    });

                    // set material data for shop
                    if (mtlHasTexture)
                        mtl.mainTexture.mipMapBias = -1;
                    if (mtlHasRimColor)
                        mtl.SetColor("_RimColor", Color.black);
                }
            }

            // The layer change applies to fruit boxes as well, although their materials are left
            // alone.
            if (changeLayer)
                renderer.gameObject.layer = shopLayer;
        }
    }

    /// <summary>
    /// Sets every stored renderer back to layer 0 and, when resetMaterials is true, writes the
    /// recorded mip bias and rim colour back into each material. It then drops the records, so a
    /// second call returns at once. Passing false leaves the shared materials as they are.
    /// </summary>
    protected void SetupMaterialsForGame(bool resetMaterials)
    {
        // can't do it if we don't have the renderer data
        if (null == this.renderers)
            return;

        // reset renderers layer
        foreach (Renderer renderer in this.renderers)
        {
            // Renderers destroyed since setup compare equal to null in Unity and are skipped.
            if (null == renderer)
                continue;

            renderer.gameObject.layer = 0;
        }

        // reset materials
        if (resetMaterials)
        {
            foreach (var entry in this.materialsData)
            {
                // Materials destroyed since setup are skipped in the same way.
                if (null == entry.Key)
                    continue;

                // A texture removed from the material since setup has nothing to restore.
                if (entry.Value.hasTexture && entry.Key.mainTexture != null)
                    entry.Key.mainTexture.mipMapBias = entry.Value.mipmapBias;

                if (entry.Value.hasRimColor)
                    entry.Key.SetColor("_RimColor", entry.Value.rimColor);
            }
        }

        // release materials
        this.materialsData.Clear();
        this.renderers = null;
    }

    /// <summary>
    /// Overload that always restores the materials.
    /// </summary>
    protected void SetupMaterialsForGame()
    {
        SetupMaterialsForGame(true);
    }

    public float GetShopScaleFactor()
    {
        return this.shopData.shopScaleFactor;
    }

    /// <summary>
    /// Applies the shop material look without moving the item or changing its layers; EndStartScene
    /// reverses it.
    /// </summary>
    public void SetupForStartScene()
    {
        SetupMaterialsForShop(false);
    }

    public bool IsSetuppedForStartScene()
    {
        // Both checks are needed because renderers is set even when no material is recorded, as
        // happens for a fruit box.
        return this.renderers != null && this.materialsData.Count > 0;
    }

    public void EndStartScene()
    {
        SetupMaterialsForGame();
    }

    /// <summary>
    /// Saves the local transform, then converts the materials and layer, then sets the world pose.
    /// The position is the UI camera's world point for shopViewportPosition (viewport x and y in
    /// 0..1, z as distance from the camera), and the rotation is absolute. The scale is the saved
    /// local scale times shopScaleFactor, also scaled per axis by the in-game UI scaling for every
    /// type except Dress. For example, (1,1,1) with a factor of 2 and UI scaling of 0.5 gives
    /// (1,1,1).
    /// </summary>
    public void PlaceInShop()
    {
        this.inShop = true;

        // backup current data
        this.prevLocalPos = this.transform.localPosition;
        this.prevLocalRot = this.transform.localRotation;
        this.prevLocalScale = this.transform.localScale;

        SetupMaterialsForShop(true);

        // move item to the shop
        this.transform.position = UIManager.Instance.UICamera.ViewportToWorldPoint(this.shopData.shopViewportPosition);
        this.transform.rotation = Quaternion.Euler(this.shopData.shopEulerRotation);
        Vector3 scaling = this.prevLocalScale * this.shopData.shopScaleFactor;
        if (ItemType.Dress != this.type)
            scaling.Scale(UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.INGAME));
        this.transform.localScale = scaling;

        // Sets the Animator speed to 1 whatever value it had in the game.
        Animator anim = this.gameObject.GetComponent <Animator> ();
        if (null != anim)
            anim.speed = 1;
    }

    public bool IsInShop()
    {
        return this.inShop;
    }

    /// <summary>
    /// Reverses PlaceInShop: first the materials and layer, then the saved local pose, then the
    /// data item's OnRemovedFromShop callback. The base implementation of that callback clears
    /// isNew.
    /// </summary>
    public void RemoveFromShop(bool resetMaterials)
    {
        this.inShop = false;

        SetupMaterialsForGame(resetMaterials);

        // restore transform data
        this.transform.localPosition = this.prevLocalPos;
        this.transform.localRotation = this.prevLocalRot;
        this.transform.localScale = this.prevLocalScale;

        // call callback on shop item
        if (!string.IsNullOrEmpty(this.id) && null != StrawberryDataLoader.Instance)
            StrawberryDataLoader.Instance.GetItemFromId(this.id).OnRemovedFromShop();
    }

    public void RemoveFromShop()
    {
        RemoveFromShop(true);
    }

    /// <summary>
    /// Places the item in slot index of the scroller, in the scroller's local space. X is index
    /// times snapSpace.x (index 3 with a spacing of 2 gives 6), y is the scroll area's centre and z
    /// is 0. The world-space scrollerPositionOffset is turned into a local direction, added, and
    /// the sum is converted back to world space.
    /// </summary>
    public void AttachToScroller(UIScroller _scroller, int index)
    {
        this.scroller = _scroller;
        this.indexInScroller = index;

        // put the started transform data
        this.prevLocalScale = this.transform.localScale;

        SetupMaterialsForShop(true);

        // move item to the scroller
        float x = this.indexInScroller * this.scroller.snapSpace.x;
        float y = this.scroller.ScrollArea.center.y;
        Vector3 targetPos = new Vector3(x, y, 0);
        Vector3 positionOffset = this.scroller.transform.InverseTransformDirection(this.shopData.scrollerPositionOffset);
        this.transform.position = this.scroller.transform.TransformPoint(targetPos + positionOffset);
        this.transform.rotation = Quaternion.Euler(this.shopData.scrollerEulerRotation);
        this.transform.localScale = this.prevLocalScale * this.shopData.scrollerScaleFactor;

        // play the idle animation from the beginning
        Animator anim = this.gameObject.GetComponent<Animator>();
        if (null != anim)
        {
            // Dress animators restart at the Idle Enter state. Other animators first get layer 1's
            // weight set to 0, then restart at Idle.
            if (ItemType.Dress == this.type)
            {
                anim.Play(Animator.StringToHash("Base Layer.Idle Enter"), 0, 0);
            }
            else
            {
                anim.SetLayerWeight(1, 0);
                anim.Play(Animator.StringToHash("Base Layer.Idle"), 0, 0);
            }

            // workaround for a weirdness in the scroller and the culling mode of Mecanim
            AnimatorCullingMode savedCullingMode = anim.cullingMode;
            anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            anim.StartRecording(1);
            anim.Update(0f);
            anim.StopRecording();
            anim.StartPlayback();
            anim.cullingMode = savedCullingMode;
        }

        // register it in the scroller
        this.scroller.AddElement(this.transform);
    }

    public bool IsInScroller()
    {
        return this.indexInScroller >= 0;
    }

    public int GetScrollerIndex()
    {
        return this.indexInScroller;
    }

    /// <summary>
    /// Restores the scale saved in AttachToScroller, restores the game materials and layer, marks
    /// the item detached and ends the animator playback started there.
    /// </summary>
    public void DetachFromScroller(bool resetMaterials)
    {
        // restore transform data
        this.transform.localScale = this.prevLocalScale;

        SetupMaterialsForGame(resetMaterials);

        this.indexInScroller = -1;

        Animator anim = this.gameObject.GetComponent<Animator>();
        if (null != anim)
            anim.StopPlayback();

        this.scroller = null;
    }

    public void DetachFromScroller()
    {
        DetachFromScroller(true);
    }

    /// <summary>
    /// Makes a copy that ends up in the game state. If this item is in the shop or a scroller, the
    /// copy receives the saved pose or scale and its own renderer list, then leaves that state with
    /// resetMaterials false. This way the shared materials keep the shop values the original still
    /// shows.
    /// </summary>
    public StrawberryShopItem Clone()
    {
        // Instantiate copies the current transform, which is the shop or scroller pose, but not
        // non-serialized fields such as id or the shop state; these are set by hand below.
        StrawberryShopItem obj = (StrawberryShopItem) GameObject.Instantiate(this);
        obj.id = this.id;

        if (this.inShop)
        {
            obj.inShop = true;
            obj.prevLocalPos = this.prevLocalPos;
            obj.prevLocalRot = this.prevLocalRot;
            obj.prevLocalScale = this.prevLocalScale;

            // Without a renderer list, SetupMaterialsForGame would return early and the copy's
            // layers would stay on the shop layer.
            obj.renderers = obj.gameObject.GetComponentsInChildren<Renderer>(true);

            obj.RemoveFromShop(false);
        }

        if (null != this.scroller)
        {
            obj.scroller = this.scroller;
            obj.indexInScroller = this.indexInScroller;
            obj.prevLocalScale = this.prevLocalScale;

            obj.renderers = obj.gameObject.GetComponentsInChildren<Renderer>(true);

            obj.DetachFromScroller(false);
        }

        return obj;
    }
    
    #region MONOBEHAVIOUR_FUNCS

    /// <summary>
    /// Takes the type's default data from the manager, then lets a ShopItemDataOverride on the same
    /// object replace it.
    /// </summary>
    void Awake ()
	{
        this.shopData = StrawberryShopItemsManager.Instance.GetShopDataByItemType(this.type);
        ShopItemDataOverride shopDataOverride = this.gameObject.GetComponent<ShopItemDataOverride>();
        if (null != shopDataOverride)
            this.shopData = shopDataOverride.dataOverride;
	}
	
	void Start ()
    {
        StrawberryShopItemsManager.Instance.AddShopItem(this);
	}

	/// <summary>
	/// Enlarges the item as it nears the scroller's local x of 0, on top of scrollerScaleFactor, by
	/// the factor 1 + clamp01(1 - |x|) * extraScalingInScroller. With an extra scaling of 0.5, x =
	/// 0 gives 1.5, x = 0.4 gives 1.3, and |x| of 1 or more gives 1.
	/// </summary>
	void Update ()
	{
        if (this.indexInScroller < 0)
            return;

        Vector3 itemPos = this.scroller.transform.InverseTransformPoint(this.transform.position);
        this.transform.localScale = this.prevLocalScale * this.shopData.scrollerScaleFactor * (1 + Mathf.Clamp01(1 - Mathf.Abs(itemPos.x)) * this.shopData.extraScalingInScroller);
    }
	
	/// <summary>
	/// The first SetupMaterialsForGame call restores the materials and clears renderers. The same
	/// calls made inside RemoveFromShop and DetachFromScroller then return early, so those only
	/// restore pose, flags and callbacks.
	/// </summary>
	void OnDestroy ()
    {
        if (null != StrawberryShopItemsManager.Instance)
            StrawberryShopItemsManager.Instance.RemoveShopItem(this);

        // make sure the object will get out of the shop/detached from the scroller correctly
        SetupMaterialsForGame();
        if (this.inShop)
            RemoveFromShop();
        if (null != this.scroller)
            DetachFromScroller();
	}
    #endregion
}
