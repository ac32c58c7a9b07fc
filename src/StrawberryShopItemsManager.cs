/*
 * Runs the in-game shop for dresses, puppy skins and fruit boxes. Awake reads catalogue data from
 * StrawberryDataLoader and picks the starting dress. OnEnterShop starts coroutines that load one
 * scene per item additively, retag each spawned root object and keep it in a list sorted by fruit
 * type. OnExitShop saves the chosen fruit and starts UnloadAll, which destroys those objects
 * again. Per-category processing flags stop a load and an unload of the same category from running
 * at the same time. UI calls move the selected fruit, dress, puppy and box, and the Buy methods
 * charge coins and report each purchase.
 */
using System.Collections;
using System.Collections.Generic;
using TorroVex.Shop;
using UnityEngine;

/// <summary>
/// Registered under the Manager base, so Instance reaches the single registered component.
/// </summary>
[AddComponentMenu("TorroVex/Shop/StrawberryShopItemsManager")]
public class StrawberryShopItemsManager : Manager<StrawberryShopItemsManager>
{
    // General
    protected const string kSessionsWithoutShopKey = "swsh";
    /// <summary>
    /// Layout data per item type, set in the inspector. GetShopDataByItemType searches it linearly.
    /// </summary>
    public ShopDataPerItemType[]                    shopDatas;
    /// <summary>
    /// Sprite shown by the two helper GameObjects built in Awake.
    /// </summary>
    public Sprite                                   allChars;
    /// <summary>
    /// Set to true as soon as LoadCharacters gets past the unloading wait, not only when loading
    /// ends. It is cleared at the start of UnloadCharacters. So it means "loaded or being loaded".
    /// </summary>
    [System.NonSerialized]
    public bool                                     charactersLoaded;
    /// <summary>
    /// Same meaning as charactersLoaded, driven by LoadPuppies and UnloadPuppies.
    /// </summary>
    [System.NonSerialized]
    public bool                                     puppiesLoaded;

    /// <summary>
    /// Catalogue dresses for the selected character fruit only. It is refilled through
    /// FillDressesList whenever that fruit changes, and selectedDressIndex indexes into it.
    /// </summary>
    protected List<Dress>                           dresses = new List<Dress>();
    /// <summary>
    /// Catalogue puppy skins, indexed by selectedPuppyIndex.
    /// </summary>
    protected List<PuppySkin>                       puppySkins = new List<PuppySkin>();
    /// <summary>
    /// Catalogue fruit boxes, indexed by the fruit-type index of selectedBoxFruit.
    /// </summary>
    protected List<FruitBox>                        boxes = new List<FruitBox>();

    //selection properties
    protected Dress[]                               selectedDresses;
    /// <summary>
    /// Read from the "selectedDressFruit" preference in Awake and OnEnterShop, and written back in
    /// OnExitShop.
    /// </summary>
    protected FruitType                             selectedCharacterFruit;
    /// <summary>
    /// Last fruit whose visible dress was both owned and unlocked. ResetShopToLastSelectedFruit
    /// returns to it.
    /// </summary>
    protected FruitType                             prevSelectedCharacterFruit;
    /// <summary>
    /// Index into dresses. When a lookup gives -1, every path replaces it with a search result or
    /// 0.
    /// </summary>
    protected int                                   selectedDressIndex;
    /// <summary>
    /// Used both for puppySkins (catalogue data) and puppiesList (loaded objects).
    /// </summary>
    protected int                                   selectedPuppyIndex;
    /// <summary>
    /// Turned into an index with ShopUtils.GetIndexFromFruitType before boxes or fruitBoxes are
    /// read.
    /// </summary>
    protected FruitType                             selectedBoxFruit;


    //loaded game resources
    protected List<StrawberryDress>                 charactersList = new List<StrawberryDress>();
    /// <summary>
    /// Loaded puppy skin objects, sorted by fruit type in LoadPuppies.
    /// </summary>
    protected List<StrawberryPuppySkin>             puppiesList = new List<StrawberryPuppySkin>();
    /// <summary>
    /// Loaded fruit box objects, sorted by fruit type. GetSelectedFruitBox indexes it by fruit-type
    /// index, so that index only fits when each fruit type has one box in order.
    /// </summary>
    protected List<StrawberryFruitBox>              fruitBoxes = new List<StrawberryFruitBox>();
    /// <summary>
    /// Unlock data per fruit. The indexer reads below throw KeyNotFoundException for a fruit that
    /// has no entry.
    /// </summary>
    protected Dictionary<FruitType, UnlockFruit>    unlockedFruits = new Dictionary<FruitType, UnlockFruit>();
    /// <summary>
    /// Remembered dress index per fruit, so switching back to a character restores the dress shown
    /// before. Only owned dresses or purchases are stored.
    /// </summary>
    protected Dictionary<FruitType, int>            characterSelectedDressIndexes = new Dictionary<FruitType, int>();

    /// <summary>
    /// Shop items register here through AddShopItem. TryGetShopItem walks it through each item's
    /// next link.
    /// </summary>
    protected DALTETEC.Core.IntrusiveList<StrawberryShopItem> shopItemsLoaded = new DALTETEC.Core.IntrusiveList<StrawberryShopItem>();

    protected string                                shopDataText;
    /// <summary>
    /// A struct stored as a field, so calling Reset or OnShow on it changes the field in place.
    /// Working on a copy in a local would lose those changes.
    /// </summary>
    [System.NonSerialized]
    public ShopAfterReward                          itemToShowAfterReward;

    // Singleton
    public static StrawberryShopItemsManager Instance
    {
        // Delegates to the Manager base lookup.
        get { return Manager<StrawberryShopItemsManager>.Get(); }
    }

    // Loading / Unloading
    protected bool inShop;
    /// <summary>
    /// For each equipped-dress slot it picks the equipped dress id, or the fruit's firstDress if
    /// the slot is empty and the fruit has unlock data. It loads the scene with that id additively,
    /// then tags the new root object as a UI dress with that id. Slots with neither are skipped.
    /// </summary>
    private IEnumerator LoadCharacters()
    {
        while (isUnloadingAssets) yield return new WaitForEndOfFrame();
        // Raised early so readers see that a load is under way before the objects exist.
        charactersLoaded = true;

        while (processingCharacters) yield return new WaitForEndOfFrame();
        // Nothing yields between the wait loop ending and this assignment, so two coroutines on
        // the main thread cannot both claim the flag.
        processingCharacters = true;

        // The slot index i is treated as a fruit-type index.
        for (int i = 0; i < selectedDresses.Length; i++)
        {
            string dressId = null;
            if (selectedDresses[i] != null)
            {
                dressId = selectedDresses[i].id;
            }
            else if (ShopUtils.IsFruitTypeIndexValid(i))
            {
                var fruitType = ShopUtils.GetFruitTypeByIndex(i);
                if (!unlockedFruits.ContainsKey(fruitType))
                    continue;

                dressId = unlockedFruits[fruitType].firstDress;
            }
            else continue;

            // Scene names are the dress ids. Execution resumes only after the scene has loaded.
            yield return Application.LoadLevelAdditiveAsync(dressId);

            // Takes the root-level object still tagged PlayerDress. Earlier objects were already
            // retagged, so they are not found again.
            var newChar = System.Array.Find<GameObject>(GameObject.FindGameObjectsWithTag("PlayerDress"), (go) => null == go.transform.parent);
            newChar.GetComponent<StrawberryShopItem>().id = dressId;
            // The retag also makes CreateCharacterList pick this object up.
            newChar.tag = "PlayerDressUI";
        }
        // Builds the sorted list once, after every scene has loaded.
        CreateCharacterList();
        
        charactersLoaded = true;
        processingCharacters = false;
    }

    /// <summary>
    /// Clears charactersLoaded before waiting, so readers stop using the list at once. It then
    /// waits for a running load to finish before destroying anything.
    /// </summary>
    private IEnumerator UnloadCharacters()
    {
        charactersLoaded = false;
        while (processingCharacters) yield return new WaitForEndOfFrame();
        processingCharacters = true;

        // Destruction does not remove list entries, so the count stays valid for the loop.
        int charsCount = charactersList.Count;
        for (int i = 0; i < charsCount; ++i)
        {
            if (null != charactersList[i])
            {
                // The second argument allows asset destruction as well as scene instances.
                DestroyImmediate(charactersList[i].gameObject, true);
            }
        }
        charactersList.Clear();

        charactersLoaded = false;
        processingCharacters = false;
    }

    /// <summary>
    /// Loads one scene per non-null catalogue skin, named by its id. It retags the root object as a
    /// UI skin and adds it to puppiesList, in the same wait-and-claim pattern as LoadCharacters.
    /// </summary>
    private IEnumerator LoadPuppies()
    {
        while (isUnloadingAssets) yield return new WaitForEndOfFrame();
        puppiesLoaded = true;

        while (processingPuppies) yield return new WaitForEndOfFrame();
        processingPuppies = true;

        for (int i = 0; i < puppySkins.Count; i++)
        {
            if (puppySkins[i] != null)
            {
                yield return Application.LoadLevelAdditiveAsync(puppySkins[i].id);

                var newSkin = System.Array.Find<GameObject>(GameObject.FindGameObjectsWithTag("PuppySkin"), (go) => null == go.transform.parent);
                newSkin.GetComponent<StrawberryShopItem>().id = puppySkins[i].id;
                newSkin.tag = "PuppySkinUI";

                puppiesList.Add(newSkin.GetComponent<StrawberryPuppySkin>());
            }
        }
        // Sorted by fruit type so that selectedPuppyIndex, set from fruit-type indexes, points at
        // the matching skin.
        puppiesList.Sort((puppy1, puppy2)
            => ShopItemBase.CompareFruitTypes(puppy1.fruitType, puppy2.fruitType));
        puppiesLoaded = true;
        processingPuppies = false;
    }

    /// <summary>
    /// Same order as UnloadCharacters: clear the loaded flag, wait for the load, claim the flag,
    /// destroy, clear the list.
    /// </summary>
    private IEnumerator UnloadPuppies()
    {
        puppiesLoaded = false;
        while (processingPuppies) yield return new WaitForEndOfFrame();
        processingPuppies = true;

        int puppiesCount = puppiesList.Count;
        for (int i = 0; i < puppiesCount; ++i)
        {
            if (null != puppiesList[i])
            {
                // Reactivated before destruction.
                puppiesList[i].gameObject.SetActive(true);
                DestroyImmediate(puppiesList[i].gameObject, true);
            }
        }
        puppiesList.Clear();

        puppiesLoaded = false;
        processingPuppies = false;
    }

    /// <summary>
    /// All boxes live in one scene. Each catalogue box entry is matched to every loaded box with
    /// the same fruit type; that box is scaled, given the data and collected.
    /// </summary>
    private IEnumerator LoadFruitBoxes()
    {
        while (isUnloadingAssets) yield return new WaitForEndOfFrame();
        boxesLoaded = true;

        while (processingBoxes) yield return new WaitForEndOfFrame();
        processingBoxes = true;

        // Execution resumes only after the scene has loaded. The search below must not run before
        // then.
        yield return Application.LoadLevelAdditiveAsync("strawberry_fruit_boxes");
        //here we can sort them,we have all of them registered 
        GameObject[] newBoxes = GameObject.FindGameObjectsWithTag("FruitBox");
        // A fresh list, so the boxes catalogue field is left untouched.
        List<FruitBox> boxesData = new List<FruitBox>();
        StrawberryDataLoader.Instance.FillBoxesList(ref boxesData);

        for (int s = 0; s < boxesData.Count; s++)
        {
            for (int i = 0; i < newBoxes.Length; i++)
            {
                StrawberryFruitBox box = newBoxes[i].GetComponent<StrawberryFruitBox>();
                if (box.fruitType == boxesData[s].fruitType)
                {
                    // Example: a prefab at scale 1 becomes 0.4 on each axis.
                    box.transform.localScale = 0.4f*Vector3.one;
                    box.boxData = boxesData[s];
                    fruitBoxes.Add(box);
                }
            }
        }

        // Sorted so that fruit-type indexes line up with list positions.
        fruitBoxes.Sort((box1, box2)
            => ShopItemBase.CompareFruitTypes(box1.fruitType, box2.fruitType));

        boxesLoaded = true;
        processingBoxes = false;
    }

    /// <summary>
    /// Mirrors UnloadPuppies for the box objects.
    /// </summary>
    private IEnumerator UnloadBoxes()
    {
        boxesLoaded = false;
        while (processingBoxes) yield return new WaitForEndOfFrame();
        processingBoxes = true;

        int boxesCount = fruitBoxes.Count;
        for (int i = 0; i < boxesCount; ++i)
        {
            if (null != fruitBoxes[i])
            {
                DestroyImmediate(fruitBoxes[i].gameObject, true);
            }
        }
        fruitBoxes.Clear();

        boxesLoaded = false;
        processingBoxes = false;
    }

    /// <summary>
    /// Sets isUnloadingAssets for the whole sequence, so a LoadX coroutine started meanwhile waits
    /// until it ends. It first waits for the player to finish switching dresses or puppy skin. It
    /// then runs the three unloads one after another and frees unused assets.
    /// </summary>
    private IEnumerator UnloadAll()
    {
        isUnloadingAssets = true;
        StrawberryPlayer player = StrawberryGame.Instance.player;
        while (player.IsSwitchingDresses() || player.puppy.IsSwitchingSkin())
        {
            yield return new WaitForEndOfFrame();
        }
        yield return StartCoroutine(UnloadCharacters());
        yield return StartCoroutine(UnloadPuppies());
        yield return StartCoroutine(UnloadBoxes());

        // Waits for the AsyncOperation to complete before the flag is lowered.
        yield return Resources.UnloadUnusedAssets();
        isUnloadingAssets = false;
    }


    /// <summary>
    /// Raised early in LoadFruitBoxes, like charactersLoaded.
    /// </summary>
    protected bool boxesLoaded;
    /// <summary>
    /// The processing flags act as per-category locks for the coroutines.
    /// </summary>
    protected bool processingBoxes;
    protected bool processingCharacters;
    protected bool processingPuppies;
    /// <summary>
    /// Load coroutines wait on this flag before starting their work.
    /// </summary>
    protected bool isUnloadingAssets;
    // Coroutines start-helpers
    protected void StartLoadCharacters() { StartCoroutine(LoadCharacters()); }
    protected void StartLoadPuppies() { StartCoroutine(LoadPuppies()); }
    protected void StartLoadBoxes() { StartCoroutine(LoadFruitBoxes()); }
    protected void StartUnloadAll() { StartCoroutine(UnloadAll()); }

    /// <summary>
    /// Appends each active object tagged PlayerDressUI without clearing the list first; callers
    /// clear it. It sorts by fruit type so that GetSelectedCharacter can index by fruit-type index.
    /// </summary>
    protected void CreateCharacterList()
    {
        var characters = GameObject.FindGameObjectsWithTag("PlayerDressUI");
        for (int i = 0; i < characters.Length; i++)
        {
            charactersList.Add(characters[i].GetComponent<StrawberryDress>());
        }
        charactersList.Sort((char1, char2)
            => ShopItemBase.CompareFruitTypes(char1.fruitType, char2.fruitType));

    }

    //others
    protected GameObject allCharsSmall, allCharsBig;
    /// <summary>
    /// Created in Awake. Unlike GetAllCharsBig, it has no null check.
    /// </summary>
    public Transform GetAllCharsSmall()
    {
        return allCharsSmall.transform;
    }

    /// <summary>
    /// Returns null once the object has been destroyed, since Unity's null comparison covers
    /// destroyed objects.
    /// </summary>
    public Transform GetAllCharsBig()
    {
        if (null == allCharsBig)
        {
            return null;
        }
        return allCharsBig.transform;
    }

    /// <summary>
    /// Returns the first entry with a matching type, or a default struct (zero vectors and factors)
    /// when none matches.
    /// </summary>
    public ShopDataPerItemType GetShopDataByItemType(ItemType itemType)
    {
        foreach (ShopDataPerItemType shopData in shopDatas)
        {
            if (shopData.itemType == itemType) { return shopData; }
        }

        return new ShopDataPerItemType();
    }

    /// <summary>
    /// Fills the dictionary on demand if it is empty, then counts entries with unlocked set.
    /// Example: true, false, true gives 2.
    /// </summary>
    public int GetUnlockedFruitsNumber()
    {
        if (null == unlockedFruits || 0 == unlockedFruits.Count)
            StrawberryDataLoader.Instance.FillUnlockedFruitsDict(ref unlockedFruits);
        int unlockedCount = 0;
        foreach (UnlockFruit fruit in unlockedFruits.Values)
            unlockedCount += fruit.unlocked ? 1 : 0;

        return unlockedCount;
    }

    // Booleans management
    #region boolean_requests tocheck
    //shop item booleans management
    public void AddShopItem(StrawberryShopItem item)
    {
        shopItemsLoaded.Add(item);
    }
    public void RemoveShopItem(StrawberryShopItem item)
    {
        shopItemsLoaded.Remove(item);
    }

    public bool IsUnloadingAssets()
    {
        return isUnloadingAssets;
    }
    /// <summary>
    /// Linear walk from Head. The first item with an equal id wins. On a miss, item is null and the
    /// result is false.
    /// </summary>
    public bool TryGetShopItem(string id, out StrawberryShopItem item)
    {
        StrawberryShopItem shopItem = shopItemsLoaded.Head;
        while (null != shopItem)
        {
            if (shopItem.id == id)
            {
                item = shopItem;
                return true;
            }
            shopItem = shopItem.next;
        }

        item = null;
        return false;
    }
    #endregion//boolean_requests
#region setters
    /// <summary>
    /// Finds the first catalogue skin whose fruit matches the selected character. If none matches,
    /// the index ends equal to puppySkins.Count.
    /// </summary>
    public void UpdateSelPuppySkinFromDress()
    {
        int i = 0;
        foreach (PuppySkin item in puppySkins)
        {
            if (item.fruitType == selectedCharacterFruit)
            {
                break;
            }
            i++;
        }
        selectedPuppyIndex = i;

    }

    /// <summary>
    /// Resets the sessions-without-shop counter that OnStartGame increases. It refreshes the
    /// equipped dresses before starting LoadCharacters, because that coroutine can reach
    /// selectedDresses before its first yield. All three loads run at the same time.
    /// </summary>
    public void OnEnterShop()
    {
        inShop = true;
        EncryptedPlayerPrefs.SetInt(kSessionsWithoutShopKey, 0);
        for (int i = 0; i < puppySkins.Count; i++)
        {
            puppySkins[i].OnEnterShop();
        }
        for (int i = 0; i < boxes.Count; i++)
        {
            boxes[i].OnEnterShop();
        }
        selectedCharacterFruit = (FruitType)EncryptedPlayerPrefs.GetInt("selectedDressFruit", 0);

        var dataLoader = StrawberryDataLoader.Instance;
        dataLoader.GetEquippedDresses(ref selectedDresses);

        StartLoadCharacters();
        StartLoadPuppies();
        StartLoadBoxes();
    }

    /// <summary>
    /// Saves the fruit so Awake and OnEnterShop restore it next time, then releases the loaded
    /// objects.
    /// </summary>
    public void OnExitShop()
    {
        inShop = false;
        EncryptedPlayerPrefs.SetInt("selectedDressFruit", (int)selectedCharacterFruit);
        StartUnloadAll();
    }

    /// <summary>
    /// True only while a load or unload holds its processing flag. UnloadAll's wait for the player
    /// switch is not covered.
    /// </summary>
    public bool InCoroutines()
    {
        return processingBoxes || processingCharacters || processingPuppies;
    }

    /// <summary>
    /// Fetches the catalogue skin and box for the fruit from the data loader. It casts them to
    /// their concrete types, so a wrong type throws InvalidCastException. Each is unlocked and then
    /// given OnEnterShop.
    /// </summary>
    public void OnUnlockFruit(FruitType fruitType)
    {
        var dataLoader = StrawberryDataLoader.Instance;
        var puppySkin = (PuppySkin)dataLoader.GetItemFromFruitype(fruitType, ItemType.PuppySkin);
        puppySkin.Unlock();
        puppySkin.OnEnterShop();

        var box = (FruitBox)dataLoader.GetItemFromFruitype(fruitType, ItemType.FruitBox);
        box.Unlock();
        box.OnEnterShop();

    }

    /// <summary>
    /// Removes and destroys one dress, reactivates the others, then rebuilds the list. The tag
    /// search only returns active objects, so without the reactivation hidden dresses would drop
    /// out of the rebuilt list.
    /// </summary>
    public void UpdateCharactersList(StrawberryDress dressToDelete)
    {
        charactersList.Remove(dressToDelete);
        DestroyImmediate(dressToDelete.gameObject);
        foreach (StrawberryDress dress in charactersList)
            dress.gameObject.SetActive(true);

        charactersList.Clear();
        CreateCharacterList();

    }

    /// <summary>
    /// Writes into the caller's array at the same positions as the catalogue list. Entries that are
    /// not new this session, or whose fruit is None, become null. The array must be at least as
    /// long as the list. Other item types leave it untouched.
    /// </summary>
    public void GetUnlockedItemsByType(ItemType type, ref IShopItem[] items)
    {
        if (type == ItemType.PuppySkin)
        {
            for (int i = 0; i < puppySkins.Count; i++)
            {
                items[i] = null;
                if (puppySkins[i].isNewShopSession && puppySkins[i].fruitType != FruitType.None)
                {
                    items[i] = puppySkins[i];
                }
            }
        }
        else if (type == ItemType.FruitBox)
        {
            for (int i = 0; i < boxes.Count; i++)
            {
                items[i] = null;
                if (boxes[i].isNewShopSession && boxes[i].fruitType != FruitType.None)
                {
                    items[i] = boxes[i];
                }
            }

        }
    }

    public FruitType GetSelectedCharacterFruit()
    {
        return selectedCharacterFruit;
    }
    public FruitType GetSelectedBoxFruit()
    {
        return selectedBoxFruit;
    }
    /// <summary>
    /// Returns the live list, so callers see later rebuilds and clears.
    /// </summary>
    public List<StrawberryDress> GetCaractersList()
    {
        return charactersList;
    }

    public List<StrawberryPuppySkin> GetPuppiesList()
    {
        return puppiesList;
    }

    #region selection_logic
    /// It defines which Dress is currently visible in the UI
    public void CharacterChanged(int characterIndex)
    {
        // store the dress selection before switching the fruit type
        // and erase all unsaved selections
        FruitType prevFruitType = selectedCharacterFruit;
        // The new fruit is set first, but the old index is saved under prevFruitType. It is saved
        // only when the dress shown is owned, so merely browsing an unowned dress is not
        // remembered.
        selectedCharacterFruit = ShopUtils.GetFruitTypeByIndex(characterIndex);
        if (dresses[selectedDressIndex].owned)
        {
            if (characterSelectedDressIndexes.ContainsKey(prevFruitType))
            {
                characterSelectedDressIndexes[prevFruitType] = selectedDressIndex;
            }
            else
            {
                characterSelectedDressIndexes.Add(prevFruitType, selectedDressIndex);
            }
        }

        // From here on, dresses and selectedDressIndex refer to the new fruit.
        StrawberryDataLoader.Instance.FillDressesList(selectedCharacterFruit, ref dresses);
        if (characterSelectedDressIndexes.ContainsKey(selectedCharacterFruit))
        {
            selectedDressIndex = characterSelectedDressIndexes[selectedCharacterFruit];
        }
        else
        {
            var fruitIndex = ShopUtils.GetIndexFromFruitType(selectedCharacterFruit);
            // Falls back to the equipped dress for this fruit. The result is -1 when that dress is
            // not in the list.
            selectedDressIndex = dresses.IndexOf(selectedDresses[fruitIndex]);

            if (selectedDressIndex == -1)
            {
                // Searches for the fruit's firstDress. Example: ids a, b, c with firstDress b
                // gives 1; with firstDress z the loop ends at 3, which equals the length, so the
                // index becomes 0.
                if (unlockedFruits.ContainsKey(selectedCharacterFruit))
                {
                    var firstDress = unlockedFruits[selectedCharacterFruit].firstDress;
                    selectedDressIndex = 0;
                    var length = dresses.Count;
                    while (selectedDressIndex < length)
                    {
                        if (dresses[selectedDressIndex].id.Equals(firstDress)) break;
                        selectedDressIndex++;
                    }

                    if (length == selectedDressIndex)
                        selectedDressIndex = 0;
                }
                else
                    selectedDressIndex = 0;
            }

            // The key was checked as absent above, so Add cannot throw here.
            characterSelectedDressIndexes.Add(selectedCharacterFruit, selectedDressIndex);
        }

        // Only an owned dress on an unlocked fruit becomes the point that
        // ResetShopToLastSelectedFruit returns to.
        if (dresses[selectedDressIndex].owned && IsSelectedFruitUnlocked())
            prevSelectedCharacterFruit = selectedCharacterFruit;

        // Puppy and box selection follow the character's fruit.
        selectedPuppyIndex = ShopUtils.GetIndexFromFruitType(selectedCharacterFruit);
        selectedBoxFruit = selectedCharacterFruit;
    }

    /// It defines which PuppySkin is currently visible in the UI
    public void PuppyChanged(int puppyIndex)
    {
        // Example: 7 with 5 loaded puppies gives 4, and -1 gives 0.
        selectedPuppyIndex = Mathf.Clamp(puppyIndex, 0, puppiesList.Count - 1);
    }

    /// It defines which FruitBox is currently visible in the UI
    public void BoxChanged(int boxIndex)
    {
        // Converts the scroller index to a fruit type. GetSelectedFruitBox and GetSelectedBox
        // convert it back.
        selectedBoxFruit = ShopUtils.GetFruitTypeByIndex(boxIndex);
    }

    // It updates indices for puppy and box to current selected character
    public void SetIndicesToSelectedFruit()
    {
        selectedPuppyIndex = ShopUtils.GetIndexFromFruitType(selectedCharacterFruit);
        selectedBoxFruit = selectedCharacterFruit;
    }

    // only for tutorial steps
    public void SetWantedFruitBoxesIndex(FruitType wantedType)
    {
        // Sets the box fruit directly, without an index conversion.
        selectedBoxFruit = wantedType;
    }

    #endregion//selection_logic
    public bool IsSelectedFruitUnlocked()
    {
        return unlockedFruits[selectedCharacterFruit].unlocked;
    }

    public bool IsFruitUnlocked(FruitType fruit)
    {
        return unlockedFruits[fruit].unlocked;
    }
    public bool IsFruitComingSoon(FruitType fruit)
    {
        return unlockedFruits[fruit].comingSoon;
    } 
    public UnlockFruit GetSelectedUnlockFruit()
    {
        return unlockedFruits[selectedCharacterFruit];
    }

    /// <summary>
    /// Counts the same condition that GetUnlockedItemsByType uses, so it equals the number of
    /// non-null entries that method writes.
    /// </summary>
    public int GetNewPuppiesNumber()
    {
        int counter = 0;
        for (int i = 0; i < puppySkins.Count; i++)
        {
            if (puppySkins[i].isNewShopSession && puppySkins[i].fruitType != FruitType.None)
            {
                counter += 1;
            }
        }
        return counter;
    }

    public int GetNewBoxesNumber()
    {
        int counter = 0;
        for (int i = 0; i < boxes.Count; i++)
        {
            if (boxes[i].isNewShopSession && boxes[i].fruitType != FruitType.None)
            {
                counter += 1;
            }
        }
        return counter;
    }

    public int GetUnlockPrice()
    {
        return unlockedFruits[selectedCharacterFruit].price;
    }

    /// <summary>
    /// Depends on charactersList holding one sorted entry per fruit index. Before LoadCharacters
    /// finishes, the list may be shorter.
    /// </summary>
    public StrawberryDress GetSelectedCharacter()
    {
        return charactersList[ShopUtils.GetIndexFromFruitType(selectedCharacterFruit)];
    }
    public StrawberryPuppySkin GetSelectedPuppy()
    {
        return puppiesList[selectedPuppyIndex];
    }
    public StrawberryFruitBox GetSelectedFruitBox()
    {
        return fruitBoxes[ShopUtils.GetIndexFromFruitType(selectedBoxFruit)];
    }

    /// <summary>
    /// Wraps around. Example: with 3 dresses, index 2 becomes 3 and then 0.
    /// </summary>
    public Dress GetNextDress()
    {
        selectedDressIndex++;
        if (selectedDressIndex >= dresses.Count)
        {
            selectedDressIndex = 0;
        }
        selectedDressIndex = Mathf.Clamp(selectedDressIndex, 0, dresses.Count - 1);
        
        return dresses[selectedDressIndex];
    }
    /// <summary>
    /// Wraps around. Example: index 0 becomes -1 and then Count - 1.
    /// </summary>
    public Dress GetPrevDress()
    {
        selectedDressIndex--;
        if (selectedDressIndex < 0)
        {
            selectedDressIndex = dresses.Count - 1;
        }
        selectedDressIndex = Mathf.Clamp(selectedDressIndex, 0, dresses.Count - 1);

        return dresses[selectedDressIndex];
    }
    public Dress GetSelectedDress()
    {
        return dresses[selectedDressIndex];
    }

    #region spend_coins
    /// <summary>
    /// While the selected fruit is still locked, this buys the fruit unlock instead of the dress.
    /// Coins go to Buy by ref, and the result is stored back. Id and price are read after Buy, and
    /// the index is remembered so switching characters keeps the purchase shown.
    /// </summary>
    public void BuySelectedDress()
    {
        var totalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        var itemId = string.Empty;
        var price = 0;
        if (!unlockedFruits[selectedCharacterFruit].unlocked)
        {
            unlockedFruits[selectedCharacterFruit].Buy(ref totalCoins);
            itemId = unlockedFruits[selectedCharacterFruit].id;
            price = unlockedFruits[selectedCharacterFruit].price;

        }
        else
        {
            dresses[selectedDressIndex].Buy(ref totalCoins);
            itemId = dresses[selectedDressIndex].id;
            price = dresses[selectedDressIndex].price;
        }
        StrawberryPersistentData.Instance.SetTotalCoins(totalCoins);
        // save selection immediately after purchase
        if (characterSelectedDressIndexes.ContainsKey(selectedCharacterFruit))
        {
            characterSelectedDressIndexes[selectedCharacterFruit] = selectedDressIndex;
        }
        else
        {
            characterSelectedDressIndexes.Add(selectedCharacterFruit, selectedDressIndex);
        }

        // Tracking is skipped when the manager instance is absent.
        if (null != StrawberryOmniataManager.Instance)
        {
            StrawberryOmniataManager.Instance.TrackVirtualPurchase(itemId,
                TorroVex.Shop.CurrencyType.Coins,
                price,
                string.Empty);
        }
    }

    #endregion//spend_coins

    public PuppySkin GetSelectedPuppySkin()
    {
        return puppySkins[selectedPuppyIndex];
    }
    public PuppySkin GetPuppySkinByIndex(int idx)
    {
        return puppySkins[idx];
    }   

    /// <summary>
    /// Catalogue counterpart of GetSelectedFruitBox, with the same fruit-type indexing.
    /// </summary>
    public FruitBox GetSelectedBox()
    {
        return boxes[ShopUtils.GetIndexFromFruitType(selectedBoxFruit)];
    }

    public int GetPuppySkinIndex()
    {
        return selectedPuppyIndex;
    }

    #region spend_gems
    /// <summary>
    /// Buys the catalogue skin at selectedPuppyIndex, with the same ref-coins pattern as
    /// BuySelectedDress.
    /// </summary>
    public void BuySelectedPuppySkin()
    {
        int totalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        puppySkins[selectedPuppyIndex].Buy(ref totalCoins);
        StrawberryPersistentData.Instance.SetTotalCoins(totalCoins);

        if (null != StrawberryOmniataManager.Instance)
        {
            StrawberryOmniataManager.Instance.TrackVirtualPurchase(puppySkins[selectedPuppyIndex].id,
                TorroVex.Shop.CurrencyType.Coins,
                puppySkins[selectedPuppyIndex].price,
                string.Empty);
        }
    }
    #endregion//speind_gems

    //get navigation bools
    public bool IsLastDress()
    {
        // With an empty dresses list, Count - 1 is -1, so this is true.
        return selectedDressIndex >= dresses.Count - 1;
    }

    public bool IsFirstDress()
    {
        return selectedDressIndex <= 0;
    }

    public bool IsLastPuppySkin()
    {
        return selectedPuppyIndex >= puppySkins.Count - 1;
    }

    public bool IsFirstPuppySkin()
    {
        return selectedPuppyIndex <= 0;
    }

    //fruit boxes
    public void BuySelectedFruitBox(StrawberryFruitBox currentBox)
    {
        // Adds the box quantity to the stored fruit count, then subtracts the box price from coins
        // directly. Example: 100 coins and a price of 30 leave 70.
        int numFruits = StrawberryPersistentData.Instance.GetFruitQuantity(currentBox.fruitType);
        numFruits += currentBox.boxData.quantity;
        StrawberryPersistentData.Instance.SetFruitQuantity(currentBox.fruitType, numFruits);
        int totalCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        totalCoins -= currentBox.boxData.price;
        StrawberryPersistentData.Instance.SetTotalCoins(totalCoins);

        if (null != StrawberryOmniataManager.Instance)
        {
            StrawberryOmniataManager.Instance.TrackVirtualPurchase(currentBox.boxData.id,
                TorroVex.Shop.CurrencyType.Coins,
                currentBox.boxData.price,
                string.Empty);
        }
    }

    public List<StrawberryFruitBox> GetFruitBoxes()
    {
        return fruitBoxes;
    }

    //reset
    public void ResetShopToLastSelectedFruit()
    {
        // Does nothing if the fruit never changed. Otherwise it restores the fruit and dress index
        // using the same fallback chain as CharacterChanged.
        if (prevSelectedCharacterFruit != selectedCharacterFruit)
        {
            selectedCharacterFruit = prevSelectedCharacterFruit;
            var dataLoader = StrawberryDataLoader.Instance;
            // The loader may be null here. Then dresses keeps its previous contents.
            if (dataLoader != null)
                dataLoader.FillDressesList(selectedCharacterFruit, ref dresses);

            if (characterSelectedDressIndexes.ContainsKey(selectedCharacterFruit))
            {
                selectedDressIndex = characterSelectedDressIndexes[selectedCharacterFruit];
            }
            else
            {
                var fruitIndex = ShopUtils.GetIndexFromFruitType(selectedCharacterFruit);
                selectedDressIndex = dresses.IndexOf(selectedDresses[fruitIndex]);

                if (selectedDressIndex == -1)
                {
                    if (unlockedFruits.ContainsKey(selectedCharacterFruit))
                    {
                        var firstDress = unlockedFruits[selectedCharacterFruit].firstDress;
                        selectedDressIndex = 0;
                        var length = dresses.Count;
                        while (selectedDressIndex < length)
                        {
                            if (dresses[selectedDressIndex].id.Equals(firstDress)) break;
                            selectedDressIndex++;
                        }

                        if (length == selectedDressIndex)
                            selectedDressIndex = 0;
                    }
                    else
                        selectedDressIndex = 0;
                }

                characterSelectedDressIndexes.Add(selectedCharacterFruit, selectedDressIndex);
            }

        }
    }
    public void ResetShopToLastSelectedDress()
    {
        // Throws KeyNotFoundException if no index was ever stored for the current fruit, for
        // example when its starting dress was not owned.
        selectedDressIndex = characterSelectedDressIndexes[selectedCharacterFruit];
    }

    #endregion//setters

    public void OnDressEquipped(Dress dress)
    {
        // Replaces the equipped dress in this fruit's slot, then calls Unequip on the dress it
        // replaced.
        var index = ShopUtils.GetIndexFromFruitType(dress.fruitType);
        Dress prevDress = selectedDresses[index];
        selectedDresses[index] = dress;
        if (null != prevDress)
        {
            prevDress.Unequip();
        }
    }

    // Unity Methods
    // Awake
    void Awake()
    {
        // Base registration runs first. The data loader then fills unlock data, dresses, skins,
        // boxes and equipped dresses. The starting dress index uses the same fallback chain as
        // CharacterChanged: remembered index, then equipped dress, then firstDress, then 0.
        base.Awake();
        dresses.Clear();
        puppySkins.Clear();

        selectedCharacterFruit = (FruitType)EncryptedPlayerPrefs.GetInt("selectedDressFruit", 0);

        var dataLoader = StrawberryDataLoader.Instance;

        dataLoader.FillUnlockedFruitsDict(ref unlockedFruits);
        dataLoader.FillDressesList(selectedCharacterFruit, ref dresses);
        dataLoader.FillPuppiesList(ref puppySkins);
        dataLoader.FillBoxesList(ref boxes);

        dataLoader.GetEquippedDresses(ref selectedDresses);
        dataLoader.GivePacks();
        var fruitIndex = ShopUtils.GetIndexFromFruitType(selectedCharacterFruit);
        selectedDressIndex = dresses.IndexOf(selectedDresses[fruitIndex]);
        // Assumes puppySkins is ordered by fruit-type index.
        selectedPuppyIndex = fruitIndex;

        if (selectedDressIndex == -1)
        {
            if (unlockedFruits.ContainsKey(selectedCharacterFruit))
            {
                var firstDress = unlockedFruits[selectedCharacterFruit].firstDress;
                selectedDressIndex = 0;
                var length = dresses.Count;
                while (selectedDressIndex < length)
                {
                    if (dresses[selectedDressIndex].id.Equals(firstDress)) break;
                    selectedDressIndex++;
                }

                if (length == selectedDressIndex)
                    selectedDressIndex = 0;
            }
            else
                selectedDressIndex = 0;
        }

        // An index is remembered only for an owned dress.
        if (dresses[selectedDressIndex].owned)
        {
            if (characterSelectedDressIndexes.ContainsKey(selectedCharacterFruit))
            {
                characterSelectedDressIndexes[selectedCharacterFruit] = selectedDressIndex;
            }
            else
            {
                characterSelectedDressIndexes.Add(selectedCharacterFruit, selectedDressIndex);
            }
        }

        // Sprite object drawn at sorting order 15 on the UI layer, scaled to 0.4 and hidden until
        // it is used.
        allCharsSmall = new GameObject("allCharsSmall", new System.Type[]{typeof(SpriteRenderer)});
        allCharsSmall.GetComponent<SpriteRenderer>().sprite = allChars;
        allCharsSmall.GetComponent<SpriteRenderer>().sortingOrder = 15;
        allCharsSmall.transform.localScale = 0.4f*Vector3.one;
        allCharsSmall.layer = LayerMask.NameToLayer("UI_DALTETEC");
        allCharsSmall.SetActive(false);

        // Same setup as the small one, but left at unit scale.
        allCharsBig = new GameObject("allCharsSmall", new System.Type[]{typeof(SpriteRenderer)});
        allCharsBig.GetComponent<SpriteRenderer>().sprite = allChars;
        allCharsBig.GetComponent<SpriteRenderer>().sortingOrder = 15;
        allCharsBig.layer = LayerMask.NameToLayer("UI_DALTETEC");
        allCharsBig.SetActive(false);
    }

    /// <summary>
    /// Skipped during the cooklab tutorial, which clears the promotion. Otherwise it raises the
    /// sessions-without-shop count, then tries an inactivity promotion before a can-afford
    /// promotion. If neither finds a dress, the promotion is cleared.
    /// </summary>
    void OnStartGame()
    {
        if (StrawberryTutorialManager.Get().cooklabTutorialActive)
        {
            itemToShowAfterReward.Reset();
            return;
        }

        var sessionsWithoutShop = EncryptedPlayerPrefs.GetInt(kSessionsWithoutShopKey, 0) + 1;
        EncryptedPlayerPrefs.SetInt(kSessionsWithoutShopKey, sessionsWithoutShop);

        var dataLoader = StrawberryDataLoader.Instance;

        bool shown = false;
        // Example: with sessionsForInactivity 3, a stored count of 3 becomes 4, which exceeds 3,
        // so the inactivity message is chosen.
        if (sessionsWithoutShop > dataLoader.shopEnforcing.sessionsForInactivity)
        {
            var item = dataLoader.GetPriciestBuyableItem(ItemType.Dress);
            if (null != item)
            {
                itemToShowAfterReward.Reset(item, StrawberryDataLoader.Instance.GetLocaleString("popup_dressenforcing_inactivity"));
                shown = true;
            }
        }

        if(!shown)
        {
            // The second attempt passes meetingQuotaDelta to the data loader's search.
            var item = dataLoader.GetPriciestBuyableItem(ItemType.Dress, dataLoader.shopEnforcing.meetingQuotaDelta);
            if(null != item)
            {
                itemToShowAfterReward.Reset(item, StrawberryDataLoader.Instance.GetLocaleString("popup_dressenforcing_enoughmoneyforpurchase"));
                shown = true;
            }

        }

        if (!shown)
            itemToShowAfterReward.Reset();
    }

    /// <summary>
    /// Serializable so that shopDatas can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public struct ShopDataPerItemType
    {
        public ItemType itemType;

        public Vector3 shopViewportPosition;
        public Vector3 shopEulerRotation;
        public float shopScaleFactor;

        public Vector3 scrollerPositionOffset;
        public Vector3 scrollerEulerRotation;
        public float scrollerScaleFactor;

        public float extraScalingInScroller;
    }

    /// <summary>
    /// Tracks one promoted item across sessions. counter counts consecutive Resets with the same
    /// id, shownCounter counts shows, and lastShownCounter is the value of counter at the last
    /// show.
    /// </summary>
    public struct ShopAfterReward
    {
        IShopItem item;
        string title;
        string description;
        int counter;
        int shownCounter;
        int lastShownCounter;

        internal void Reset()
        {
            item = null;
            title = null;
            description = null;
            counter = 0;
            shownCounter = 0;
            lastShownCounter = 0;
        }

        /// <summary>
        /// The same id as the current item extends the streak. A new item, or no item, restarts it
        /// at 1 with no shows. The title picks one of four localized keys, because the upper bound
        /// of Random.Range is exclusive for ints.
        /// </summary>
        internal void Reset(IShopItem _item, string _description)
        {
            if (null != item && _item.id == item.id)
            {
                counter++;
            }
            else
            {
                counter = 1;
                shownCounter = 0;
                lastShownCounter = 0;
            }

            item = _item;
            title = StrawberryDataLoader.Instance.GetLocaleString("popup_cookenforcing_congratulation" + Random.Range(1, 5));
            description = _description;
        }

        public IShopItem GetItem()
        {
            return item;
        }

        public string GetTitle()
        {
            return title;
        }

        public string GetDescription()
        {
            return description;
        }

        public bool IsValid()
        {
            var dataLoader = StrawberryDataLoader.Instance;

            // Example: with maxCount 2 and sessionsInBetween 2, the first pick is valid. After
            // OnShow, lastShownCounter is 1. At counter 3 the gap is 2, which is not greater than
            // 2, so it is invalid. At counter 4 it is valid again.
            return null != item && shownCounter < dataLoader.shopEnforcing.maxCount && (0 == lastShownCounter || counter - lastShownCounter > dataLoader.shopEnforcing.sessionsInBetween);
        }

        public bool IsValidAndBuyable()
        {
            // Also requires the current coin balance to cover the item's price.
            return IsValid() && item.price <= StrawberryPersistentData.Instance.GetTotalCoins();
        }

        public void OnShow()
        {
            // Records the show against the current streak, which starts the sessionsInBetween gap.
            shownCounter++;
            lastShownCounter = counter;
        }

        public bool HasBeenShown()
        {
            // True from OnShow until a Reset with the same item raises counter.
            return lastShownCounter == counter;
        }
    }
}
