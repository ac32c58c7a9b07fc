using UnityEngine;
using System;
using System.Collections.Generic;
using TorroVex.Shop;

[AddComponentMenu ("TorroVex/Shop/StrawberryShopItem")]
public class StrawberryShopItem : IntrusiveListNode <StrawberryShopItem>
{
    public ItemType type;

    [NonSerialized]
    public string id = string.Empty;
    /// <summary>
    /// Filled in Awake from the per-type data, or from ShopItemDataOverride when the object has
    /// one.
    /// </summary>
    protected StrawberryShopItemsManager.ShopDataPerItemType shopData;
    
    protected bool inShop = false;
    protected Vector3 prevLocalPos;
    protected Quaternion prevLocalRot;
    protected Vector3 prevLocalScale;

    protected UIScroller scroller = null;
    protected int indexInScroller = -1;

    protected Renderer[] renderers = null;

    // What the shop changes, as it was before any shop item changed it, with the number of shop
    // items that hold it changed: each material's rim colour and each texture's mipmap bias. Items
    // share materials, and materials share textures, so the first item to change one keeps its
    // game value and the last to let go of it puts that value back.
    protected class GameValue<T>
    {
        public T value;
        public int holders;
    }
    protected static Dictionary<Material, GameValue<Color>> gameRimColors = new Dictionary<Material, GameValue<Color>>();
    protected static Dictionary<Texture, GameValue<float>> gameMipmapBiases = new Dictionary<Texture, GameValue<float>>();

    // The materials and textures this item holds changed for the shop.
    protected HashSet<Material> heldMaterials = new HashSet<Material>();
    protected HashSet<Texture> heldTextures = new HashSet<Texture>();

    // One more holder of key; the first keeps current as the game value.
    protected static void Hold<TKey, TValue>(Dictionary<TKey, GameValue<TValue>> gameValues, TKey key, TValue current)
    {
        GameValue<TValue> entry;
        if (!gameValues.TryGetValue(key, out entry))
        {
            entry = new GameValue<TValue>();
            entry.value = current;
            gameValues.Add(key, entry);
        }
        entry.holders++;
    }

    // One holder fewer of key; true, with the game value, when it was the last.
    protected static bool LetGo<TKey, TValue>(Dictionary<TKey, GameValue<TValue>> gameValues, TKey key, out TValue gameValue)
    {
        GameValue<TValue> entry;
        gameValue = default(TValue);
        if (!gameValues.TryGetValue(key, out entry))
            return false;
        if (--entry.holders > 0)
            return false;
        gameValues.Remove(key);
        gameValue = entry.value;
        return true;
    }

    // Lets go of what this item holds changed; what no other item holds gets its game value back
    // when resetMaterials is true, and is left as it is otherwise.
    protected void ReleaseMaterials(bool resetMaterials)
    {
        foreach (Material mtl in this.heldMaterials)
        {
            Color rimColor;
            if (LetGo(gameRimColors, mtl, out rimColor) && resetMaterials && null != mtl)
                mtl.SetColor("_RimColor", rimColor);
        }
        foreach (Texture texture in this.heldTextures)
        {
            float mipmapBias;
            if (LetGo(gameMipmapBiases, texture, out mipmapBias) && resetMaterials && null != texture)
                texture.mipMapBias = mipmapBias;
        }
        this.heldMaterials.Clear();
        this.heldTextures.Clear();
    }

    protected void SetupMaterialsForShop(bool changeLayer)
    {
        // This layer is given to the renderers only when changeLayer is true.
        int shopLayer = LayerMask.NameToLayer("UI_DALTETEC");

        // A second setup without SetupMaterialsForGame in between lets go of the first one's hold
        // before taking it again.
        ReleaseMaterials(true);

        // fetch renderers
        this.renderers = this.gameObject.GetComponentsInChildren<Renderer>(true);

        foreach (Renderer renderer in renderers)
        {
            // assuming fruit boxes are not meant to be transformed into the shop
            if (this.type != ItemType.FruitBox)
            {
                Material[] materials = renderer.sharedMaterials;
                foreach (Material mtl in materials)
                {
                    // A material used by several renderers of the item is held once.
                    if (!this.heldMaterials.Add(mtl))
                        continue;

                    // hold the game data and set the material data for shop
                    Texture texture = mtl.mainTexture;
                    if (null != texture && this.heldTextures.Add(texture))
                    {
                        Hold(gameMipmapBiases, texture, texture.mipMapBias);
                        texture.mipMapBias = -1;
                    }
                    if (mtl.HasProperty("_RimColor"))
                    {
                        Hold(gameRimColors, mtl, mtl.GetColor("_RimColor"));
                        mtl.SetColor("_RimColor", Color.black);
                    }
                }
            }

            if (changeLayer)
                renderer.gameObject.layer = shopLayer;
        }
    }

    protected void SetupMaterialsForGame(bool resetMaterials)
    {
        // can't do it if we don't have the renderer data
        if (null == this.renderers)
            return;

        // reset renderers layer
        foreach (Renderer renderer in this.renderers)
        {
            if (null == renderer)
                continue;

            // The layer is set to 0 rather than to the value it had before the shop layer was
            // applied.
            renderer.gameObject.layer = 0;
        }

        // reset and release materials
        ReleaseMaterials(resetMaterials);
        // Clearing the renderers makes further calls return early until the next shop setup.
        this.renderers = null;
    }

    protected void SetupMaterialsForGame()
    {
        SetupMaterialsForGame(true);
    }

    public float GetShopScaleFactor()
    {
        return this.shopData.shopScaleFactor;
    }

    public void SetupForStartScene()
    {
        SetupMaterialsForShop(false);
    }

    public bool IsSetuppedForStartScene()
    {
        // True only after a shop setup that holds at least one material, so fruit boxes always
        // report false.
        return this.renderers != null && this.heldMaterials.Count > 0;
    }

    public void EndStartScene()
    {
        SetupMaterialsForGame();
    }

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
        // Dresses skip the gameplay UI scaling.
        if (ItemType.Dress != this.type)
            scaling.Scale(UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.INGAME));
        this.transform.localScale = scaling;

        Animator anim = this.gameObject.GetComponent <Animator> ();
        if (null != anim)
            anim.speed = 1;
    }

    public bool IsInShop()
    {
        return this.inShop;
    }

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
            if (ItemType.Dress == this.type)
            {
                anim.Play(Animator.StringToHash("Base Layer.Idle Enter"), 0, 0);
            }
            else
            {
                // Mutes layer 1 so that only the base idle animation shows.
                anim.SetLayerWeight(1, 0);
                anim.Play(Animator.StringToHash("Base Layer.Idle"), 0, 0);
            }

            // workaround for a weirdness in the scroller and the culling mode of Mecanim
            AnimatorCullingMode savedCullingMode = anim.cullingMode;
            // Records and plays back a single evaluated frame with culling switched off, so the
            // pose is set even when the scroller has the item off camera.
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

    public void DetachFromScroller(bool resetMaterials)
    {
        // restore transform data
        this.transform.localScale = this.prevLocalScale;

        // The scale is restored before the materials are reset.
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

    public StrawberryShopItem Clone()
    {
        // Instantiate copies the object but not the shop state. The clone is given that state and
        // then removed from the shop or scroller without touching materials, because the source
        // still holds the changed shared materials.
        StrawberryShopItem obj = (StrawberryShopItem) GameObject.Instantiate(this);
        obj.id = this.id;

        if (this.inShop)
        {
            obj.inShop = true;
            obj.prevLocalPos = this.prevLocalPos;
            obj.prevLocalRot = this.prevLocalRot;
            obj.prevLocalScale = this.prevLocalScale;

            // The clone's own renderers are needed so that the removal resets the layers on the
            // clone.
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

	void Update ()
	{
        if (this.indexInScroller < 0)
            return;

        Vector3 itemPos = this.scroller.transform.InverseTransformPoint(this.transform.position);
        // Grows items near the scroller centre: at local x 0 the factor is 1 +
        // extraScalingInScroller, and at |x| ≥ 1 it is 1.
        this.transform.localScale = this.prevLocalScale * this.shopData.scrollerScaleFactor * (1 + Mathf.Clamp01(1 - Mathf.Abs(itemPos.x)) * this.shopData.extraScalingInScroller);
    }
	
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
