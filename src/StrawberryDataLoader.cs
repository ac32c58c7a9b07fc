using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Ionic.Zip;
using DALTETEC.XML;
using TorroVex.Shop;

/// <summary>
/// Loads the game configuration and localization data.
/// </summary>
public class StrawberryDataLoader : Manager<StrawberryDataLoader> {
    private const String configurationZipFile = "config_v3.zip";
    private readonly String configurationZipPwd = OBFS("\uA700\ud10d\ue367\uf557\ua40a\ub4cb\uc011\ud5bf\ub789\ufdcf");

    private const String configurationFile = "config.xml";
    private const String localizationFile = "localization.xml";

    public String configurationZipURL = "http://www.config-host.example/test/";

    public TextAsset configuration;
    public TextAsset localization;

    public TextAsset configurationWeb;
    public TextAsset localizationWeb;

    public struct ABTestData {
        public Boolean active;
        public Int32 groups;
        public String suffix;
    }

    public struct ShopEnforcingData {
        public Int32 sessionsForInactivity;
        public Int32 meetingQuotaDelta;
        public Int32 maxCount;
        public Int32 sessionsInBetween;
    }
    [NonSerializedAttribute]
    public ShopEnforcingData shopEnforcing;

    public struct CookbookEnforcingData {
        public Int32 sessionsForInactivity;
        public Int32 meetingQuotaDelta;
        public Int32 maxCount;
        public Int32 sessionsInBetween;
    }
    [NonSerializedAttribute]
    public CookbookEnforcingData cookbookEnforcing;

    public struct BoostEnforcingData {
        public Int32 sessionsForInactivity;
        public Int32 maxCount;
        public Int32 sessionsInBetween;
    }
    [NonSerializedAttribute]
    public BoostEnforcingData boostEnforcingData;

    public struct SaveMeData {
        public Int32 maxCount;
        public Int32[] prices;
        public Single waitTime;
    }
    [NonSerializedAttribute]
    public SaveMeData saveMeData;

    public struct PuppyData {
        public Single activationDistance;
        public Single doublingLength;
        public Single minDeltaTime;
    }
    [NonSerializedAttribute]
    public PuppyData puppyData;

    [NonSerializedAttribute]
    public ABTestData abtestData;

    public static String CurrentLanguage = "en";
    public static String ForcedLang;


    protected Boolean dataLoaded = false;
    protected Boolean downloadingZip = false;
    protected Boolean stopDownloading = false;
    protected Boolean dataParsing = false;

    protected String localeCode = null;
    protected Dictionary<String, IShopItem> items = new Dictionary<String, IShopItem>();
    protected Dictionary<String, Pack> packs = new Dictionary<String, Pack>();
    protected TorroVex.Shop.FruitType[] fruitsOrder;
    protected String[] recipeTypeNames;
    protected Dictionary<String, Dictionary<String, String>> stringsHash = new Dictionary<String, Dictionary<String, String>>();
    protected Dictionary<String, String> localeHash = null;

    protected Recipe[] sortedRecipes;
    protected Dictionary<String, Int32> recipesIndices = new Dictionary<String, Int32>();
    protected int nextRecipeIndex;

    public struct RecipeIngredient {
        public FruitType type;
        public Int32 count;
    }

    public struct Recipe {
        public String id;
        public StrawberryRecipesManager.CookbookTypes type;
        public RecipeIngredient[] ingredients;
        public Int32 prize;
        public Int32 hashCode;
    }

    public struct Boost {
        public String name;
        public String desc;
        public Int32[] upgradePrices;
        public Single[] values;
    }

    protected DateTime firstDay;

    protected Int32 timesToShowStorePanel = 3;

    protected Boolean enableChartboost;
    protected Int32 chartboostLimitPerDay;
    protected Int32 chartboostDisableDays;
    protected DateTime chartboostDay;
    protected Int32 chartboostCounter;
    protected Dictionary<StrawberryBonus.Type, Boost> boosts =
        new Dictionary<StrawberryBonus.Type, Boost>();

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static StrawberryDataLoader Instance {
        get {
            StrawberryDataLoader ret = Manager<StrawberryDataLoader>.Get();

            if (ret == null || ret.dataLoaded || ret.dataParsing)
                return ret;

            // DATA NOT LOADED, BUT STARTING
            if (ret.downloadingZip)
                ret.stopDownloading = true;
            
            ret.TryLoadingXMLsFromZip();

            return ret;
        }
    }

    private static String OBFS(String str) {
        Int32 l = str.Length;
        Char[] c = new Char[l];
        for (Int32 i = 0; i < c.Length; i++) {
            Char n = str[i];
            Byte b = (Byte)(n ^ (l - i));
            Byte a = (Byte)((n >> 8) ^ i);
            c[i] = (Char)((a << 8) | b);
        }

        return new String(c);
    }

    private IEnumerator DownloadZip() {
        downloadingZip = true;

        String pathPersistent = Path.Combine(Application.persistentDataPath, configurationZipFile);

        // WILL TRY DOWNLOADING...
        WWW zipLoader = new WWW(configurationZipURL + configurationZipFile + "?nocache=" + System.Environment.TickCount);

        while (!zipLoader.isDone) {
            if (stopDownloading) {
                downloadingZip = false;
                stopDownloading = false;
                Debug.Log("Download configuration will continue, previous configurations will be used!");
            }

            yield return new WaitForEndOfFrame();
        }

        if (zipLoader.isDone && String.IsNullOrEmpty(zipLoader.error)) {
            using (FileStream fs = new FileStream(pathPersistent, FileMode.Create)) {
                fs.Seek(0, SeekOrigin.Begin);
                fs.Write(zipLoader.bytes, 0, zipLoader.bytes.Length);
                fs.Flush();
            }
            zipLoader.Dispose();
        } else {
            // DOWNLOAD ERROR!!!
            Debug.Log("Download configuration error:\n" + zipLoader.error);
            zipLoader.Dispose();
            downloadingZip = false;
            stopDownloading = false;
            yield break;
        }

        if (!downloadingZip) {
            Debug.Log("Download configuration OK!");
            yield break;
        }

        Debug.Log("Download configuration OK, configurations will be loaded from new zip!");

        if (!dataLoaded && !stopDownloading)
            TryLoadingXMLsFromZip();

        downloadingZip = false;
        stopDownloading = false;
    }

    protected void TryLoadingXMLsFromZip() {
        // EITHER DOWNLOADED OR THE PREVIOUSLY EXISTING ONE!
        String pathPersistent = Path.Combine(Application.persistentDataPath, configurationZipFile);

        // NO CONFIG ZIP, USE THE STANDALONE ONE!
        if (!File.Exists(pathPersistent)) {
            Debug.Log("Configuration not found!");
            // NO ZIP CONFIGURATION ON DEVICE, USE STANDALONE
            ParseConfigXML(configuration.text, false);
            ParseLocalizationXML(localization.text, false);
            PushNotificationsManager.Instance.Init();
            return;
        }

        using (ZipFile zip = new ZipFile(pathPersistent, Encoding.UTF8)) {
            zip.Password = configurationZipPwd;

            ZipEntry ze = zip[configurationFile];
            ZipEntry zl = zip[localizationFile];

            if (ze == null || zl == null) {
                // ZIP IS INVALID
                Debug.Log("Downloaded configuration INVALID!");
                ParseConfigXML(configuration.text, false);
                ParseLocalizationXML(localization.text, false);
                PushNotificationsManager.Instance.Init();
                return;
            }

            using (MemoryStream ms = new MemoryStream()) {
                ze.Extract(ms);
                var bufferConfig = ms.GetBuffer();
                String strConfig = Encoding.UTF8.GetString(bufferConfig, 0, (Int32)ms.Position);

                ParseConfigXML(strConfig, true);

                ms.Seek(0, SeekOrigin.Begin);
                zl.Extract(ms);
                var bufferLoca = ms.GetBuffer();
                String strLoca = Encoding.UTF8.GetString(bufferLoca, 0, (Int32)ms.Position);

                ParseLocalizationXML(strLoca, true);
            }

        }



        PushNotificationsManager.Instance.Init();
    }

    protected StrawberryRecipesManager.CookbookTypes ParseRecipeType(String strRecipeType) {
        if (recipeTypeNames == null) {
            recipeTypeNames = Enum.GetNames(typeof(StrawberryRecipesManager.CookbookTypes));

            for (Int32 i = 0, l = recipeTypeNames.Length; i < l; i++) {
                recipeTypeNames[i] = recipeTypeNames[i].ToLower();
            }
        }

        Int32 val = Array.IndexOf(recipeTypeNames, strRecipeType.ToLower());

        return (StrawberryRecipesManager.CookbookTypes)val;
    }

    protected Int32 CreateRecipeHashCode(RecipeIngredient[] ingredients) {
        Int32 hashCode = 0;

        int max = ingredients.Length - 1;
        for (int i = 0, c = ingredients.Length; i < c; i++) {
            hashCode |= ((ShopUtils.GetFruitsCount() - 1) - ShopUtils.GetIndexFromFruitType(ingredients[i].type) & 0xFF) << ((max * 8) & 0x1F);
            --max;
        }

        return hashCode;
    }

    protected void BeginParseRecipes(Int32 recipesCount) {
        this.sortedRecipes = new Recipe[recipesCount];
        this.nextRecipeIndex = 0;
    }

    protected void ParseRecipe(XMLNode node) {
        String id = node.GetAttributeAsString("id");
        String str = node.GetAttributeAsString("ingredients");
        Int32 prize = node.GetAttributeAsInt("prize");

        // ingredients
        String[] strIngredients = str.Split(',');
        Int32 nIngredients = strIngredients.Length / 2;

        RecipeIngredient[] ingredients = new RecipeIngredient[nIngredients];

        for (Int32 i = 0; i < nIngredients; ++i) {
            ingredients[i] = new RecipeIngredient {
                type = ShopUtils.ParseFruitType(strIngredients[(i * 2) + 0].Trim()),
                count = Int32.Parse(strIngredients[(i * 2) + 1].Trim(), CultureInfo.InvariantCulture)
            };
        }

        Array.Sort(ingredients, (RecipeIngredient i0, RecipeIngredient i1) => i0.type.CompareTo(i1.type));

        StrawberryRecipesManager.CookbookTypes recipeType = ParseRecipeType(node.GetAttributeAsString("type"));

        sortedRecipes[nextRecipeIndex++] = new Recipe {
            id = id,
            type = recipeType,
            ingredients = ingredients,
            prize = prize,
            hashCode = CreateRecipeHashCode(ingredients)
        };
    }

    protected void EndParseRecipes() {
        Array.Sort<Recipe>(sortedRecipes, (Recipe r0, Recipe r1) => {
            if (r0.hashCode > r1.hashCode) return 1;
            if (r0.hashCode < r1.hashCode) return -1;

            RecipeIngredient[] i0 = r0.ingredients;
            RecipeIngredient[] i1 = r1.ingredients;

            for (Int32 i = 0; i < i0.Length; ++i) {
                Int32 c = i0[i].count - i1[i].count;

                if (c > 0) return -1;
                if (c < 0) return 1;
            }

            return 0;
        });

        Int32 index = 0;

        foreach (Recipe recipe in sortedRecipes)
            recipesIndices[recipe.id] = index++;
    }

    protected void ParseBoost(XMLNode node) {
        StrawberryBonus.Type type = ShopUtils.ParseBonusType(node.GetAttributeAsString("type"));
        String name = node.GetAttributeAsString("name");
        String desc = node.GetAttributeAsString("desc");

        String strUpgradePrices = node.GetAttributeAsString("upgradePrices");
        String strValues = node.GetAttributeAsString("values");

        String[] strings = strUpgradePrices.Split(',');
        Int32 nValues = strings.Length;
        Int32[] upgradePrices = new Int32[nValues];
        for (Int32 i = 0; i < nValues; i++)
            upgradePrices[i] = Int32.Parse(strings[i].Trim(), CultureInfo.InvariantCulture);

        strings = strValues.Split(',');
        nValues = strings.Length;
        Single[] values = new Single[nValues];
        for (Int32 i = 0; i < nValues; i++)
            values[i] = Single.Parse(strings[i].Trim(), CultureInfo.InvariantCulture);

        boosts[type] = new Boost {
            name = name, desc = desc, upgradePrices = upgradePrices, values = values
        };
    }

    protected void ParseConfigXML(String dataText, Boolean checkVersion) {
        dataParsing = true;

        XMLReader xmlreader = new XMLReader();
        XMLNode configDocument = xmlreader.read(dataText);
        XMLNode xmlConfig = configDocument.children[0] as XMLNode;

        if (checkVersion) {
            // CHECK VERSION OF NEW STANDALONE!
            Int32 zipVersion = xmlConfig.GetAttributeAsInt("version", 0);

            XMLNode preConfigDocument = xmlreader.read(configuration.text);
            XMLNode preConfig = preConfigDocument.children[0] as XMLNode;
            Int32 preVersion = preConfig.GetAttributeAsInt("version", 0);

            if (preVersion >= zipVersion) {
                if (preVersion > zipVersion) {
                    Debug.LogWarning("Configuration out of date!");
                    // DISREGARD ZIP! Probably some error.
                }

                xmlConfig = preConfig;
            }
        }

        ShopUtils.LoadFruitsOrder(xmlConfig.GetAttributeAsString("fruitsOrder", string.Empty));

        enableChartboost = xmlConfig.GetAttributeAsBool("enableChartboost", false);
        chartboostLimitPerDay = xmlConfig.GetAttributeAsInt("chartboostLimitPerDay", 2);
        chartboostDisableDays = xmlConfig.GetAttributeAsInt("chartboostDisableDays", 7);

        foreach (XMLNode node in xmlConfig.children) {
            if (node.tagName.Equals("saveme")) {
                saveMeData.maxCount = node.GetAttributeAsInt("maxCount", 2);
                saveMeData.prices = new Int32[saveMeData.maxCount];
                String strPrices = node.GetAttributeAsString("prices");
                String[] strings = strPrices.Split(',');
                Int32 i = 0;
                Int32 nValues = strings.Length;
                for (; i < nValues && i < saveMeData.maxCount; i++)
                    saveMeData.prices[i] = Int32.Parse(strings[i].Trim(), CultureInfo.InvariantCulture);
                for (; i < saveMeData.maxCount; i++)
                    saveMeData.prices[i] = saveMeData.prices[nValues - 1];
                saveMeData.waitTime = node.GetAttributeAsFloat("waitTime", 2.5f);
            }

            if (node.tagName.Equals("puppy")) {
                puppyData.activationDistance = node.GetAttributeAsFloat("activationDistance", 20);
                puppyData.doublingLength = node.GetAttributeAsFloat("doublingLength", 80);
                puppyData.minDeltaTime = node.GetAttributeAsFloat("minDeltaTime", 20);
            }

            if (node.tagName.Equals("items")) {
                shopEnforcing.sessionsForInactivity = node.GetAttributeAsInt("sessionsForInactivity", 5);
                shopEnforcing.meetingQuotaDelta = node.GetAttributeAsInt("meetingQuotaDelta", 50);
                shopEnforcing.maxCount = node.GetAttributeAsInt("shopenforcingCount", 3);
                shopEnforcing.sessionsInBetween = node.GetAttributeAsInt("sessionsInBetween", 2);

                foreach (XMLNode item in node.children) {
                    IShopItem shopItem = ShopItemsFactory.Create(item);
                    shopItem.LoadData();

                    items.Add(shopItem.id, shopItem);
                }
            }

            if (node.tagName.Equals("cookbook")) {
                cookbookEnforcing.sessionsForInactivity = node.GetAttributeAsInt("sessionsForInactivity", 5);
                cookbookEnforcing.meetingQuotaDelta = node.GetAttributeAsInt("meetingQuotaDelta", 50);
                cookbookEnforcing.maxCount = node.GetAttributeAsInt("cookenforcingCount", 3);
                cookbookEnforcing.sessionsInBetween = node.GetAttributeAsInt("sessionsInBetween", 2);

                this.BeginParseRecipes(node.children.Count);

                foreach (XMLNode recipe in node.children)
                    this.ParseRecipe(recipe);

                this.EndParseRecipes();
            }

            if (node.tagName.Equals("boosts")) {
                boostEnforcingData.sessionsForInactivity = node.GetAttributeAsInt("sessionsForInactivity", 5);
                boostEnforcingData.maxCount = node.GetAttributeAsInt("boostsenforcingCount", 3);
                boostEnforcingData.sessionsInBetween = node.GetAttributeAsInt("sessionsInBetween", 4);

                foreach (XMLNode boost in node.children)
                    this.ParseBoost(boost);
            }
        }

        abtestData.active = false;
        abtestData.suffix = "__@";

        Int32 count = 0;
        foreach (XMLNode node in xmlConfig.children) {
            if (node.tagName.Equals("packs")) {
                foreach (XMLNode pack in node.children) {
                    if (pack.tagName.Equals("abtest")) {
                        abtestData.active = pack.GetAttributeAsBool("active", false);
                        abtestData.groups = pack.GetAttributeAsInt("groups", 2);
                        abtestData.suffix = pack.GetAttributeAsString("suffix", "__@");
                    } else {
                        var p = Pack.Create(pack);
                        packs.Add(p.id, p);
                        ++count;
                    }
                }
            }
        }

        InAppUtils.GetProductIdFromName = GetProductIdFromName;
        InAppUtils.GetProductNameFromId = GetProductNameFromId;

        var dict = new Dictionary<String, Boolean>();
        foreach (Pack pack in packs.Values) {
            if (pack.giveAtStart || pack.id.IndexOf("__demo") == 0)
                continue; // FREE PACK OR DEMO

            dict.Add(Internal_GetProductIdFromName(pack.id), pack.consumable);
        }

        AndroidInAppPurchase.Init(dict);

        dataParsing = false;
        dataLoaded = true;
    }

    protected void ParseLocalizationXML(String localeText, Boolean checkVersion) {
        XMLReader xmlreader = new XMLReader();
        XMLNode languageDocument = xmlreader.read(localeText);
        XMLNode xmlLanguage = languageDocument.children[0] as XMLNode;

        if (checkVersion) {
            // CHECK VERSION OF NEW
            Int32 zipVersion = xmlLanguage.GetAttributeAsInt("version", 0);

            XMLNode preLanguageDocument = xmlreader.read(localization.text);
            XMLNode preLanguage = preLanguageDocument.children[0] as XMLNode;
            Int32 preVersion = preLanguage.GetAttributeAsInt("version", 0);

            if (preVersion >= zipVersion) {
                if (preVersion > zipVersion) {
                    Debug.LogWarning("Localization out of date!");
                    // DISREGARD ZIP! Probably some error.
                }

                xmlLanguage = preLanguage;
            }
        }

        foreach (XMLNode node in xmlLanguage.children) {
            Dictionary<String, String> localeDictionary = new Dictionary<String, String>();

            foreach (XMLNode textNode in node.children) {
                localeDictionary.Add(textNode.tagName, textNode.cdata);
            }
            stringsHash.Add(node.attributes["id"], localeDictionary);
        }

#if UNITY_ANDROID
        using (AndroidJavaClass javaClass = new AndroidJavaClass("com.norronor.berryrush.BerryRushActivity")) {
            localeCode = javaClass.CallStatic<String>("getLocaleLanguage");
        }
#elif UNITY_IPHONE
		localeCode = iOSUtils.GetLocaleLanguage();
#else
        localeCode = "en";
#endif

        Debug.Log("localeCode: " + localeCode);
        if (!stringsHash.TryGetValue(localeCode, out localeHash)) {
            if (localeCode.Length <= 2 || stringsHash.TryGetValue(localeCode.Substring(0, 2), out localeHash) == false)
                localeHash = stringsHash["en"];
        }
    }

    public String Internal_GetProductIdFromName(String name) {
        return iOSUtils.GetBundleIdentifier() + "." + name;
    }

    public String GetProductIdFromName(String name) {
        return iOSUtils.GetBundleIdentifier() + "." + name;
    }

    public String GetProductNameFromId(String id) {
        Int32 i = id.LastIndexOf('.');
        if (i > -1 && i < (id.Length - 1)) {
            String suffixPre = abtestData.suffix;
            String suffixDot = suffixPre.Substring(0, suffixPre.IndexOf('@'));
            String name = id.Substring(i + 1);
            Int32 j = name.LastIndexOf(suffixDot);
            if (j < 0)
                return name; // NO A/B TEST
            else
                return name.Substring(0, j);
        }
        
        return "";
    }

	public String GetLocaleCode() {
		return localeCode;
	}

    public Int32 GetTimesToShowStorePanel() {
        return timesToShowStorePanel;
    }

    public void ForceChangeLanguage(String strLang) {
        CurrentLanguage = strLang;
        Debug.Log("ForceChangeLanguage strLang " + strLang);
        localeHash = stringsHash[CurrentLanguage];
    }

    public void ChangeLanguage(String strLang) {
        CurrentLanguage = strLang;

        if (ForcedLang != null)
            CurrentLanguage = ForcedLang;
        localeHash = stringsHash[CurrentLanguage];
    }

    public Boolean EnableChartboost() {
        return enableChartboost && Mathf.FloorToInt((Single)(chartboostDay - firstDay).TotalDays) > chartboostDisableDays && chartboostCounter < chartboostLimitPerDay;
    }

    public void ShowChartboostInterstitial() {
        chartboostCounter++;

        // ANDROID REFRESHES EACH SESSION, WHICH MAKES
        // THE INITIAL SESSION WITHOUT VIDEO: DON'T SHOW 1ST TIME
        if (EncryptedPlayerPrefs.GetInt("showInter", 0) == 1)
            ChartboostBinding.ShowInterstitial();

        EncryptedPlayerPrefs.SetInt("showInter", 1);
    }

    public String GetLocaleStringWithLocale(String locale, String str) {
        Dictionary<String, String> h;

        if (stringsHash.TryGetValue(locale, out h)) {
            String retString;
            if (h.TryGetValue(str, out retString))
                return retString;
        }

        return String.Empty;
    }

    public String GetLocaleString(String str) {
        String retVal;

        if (localeHash.TryGetValue(str, out retVal))
            return retVal;
        
        return String.Empty;
    }

    public Boost GetBoost(StrawberryBonus.Type type) {
        Boost ret;

        if (boosts.TryGetValue(type, out ret))
            return ret;

        Debug.LogError("Boost \"" + type + "\" not found in configuration!");
        return default(Boost);
    }

    public Boolean GetRecipe(String id, ref Recipe recipe, ref Int32 recipeIndex) {
        Int32 index;
        if (recipesIndices.TryGetValue(id, out index)) {
            recipe = sortedRecipes[index];
            recipeIndex = index;
            return true;
        }

        Debug.LogError("Recipe \"" + id + "\" not found in configuration!");
        return false;
    }

    public Recipe[] GetSortedRecipes() {
        return sortedRecipes;
    }

    public IShopItem GetItemFromId(String id) {
        IShopItem ret;

        if (items.TryGetValue(id, out ret))
            return ret;

        return null;
    }

    public Dress GetDressFromId(String id) {
        IShopItem item = GetItemFromId(id);

        if (item != null && item.type == ItemType.Dress)
            return (Dress)item;

        return null;
    }

    public IShopItem GetItemFromFruitype(FruitType type, ItemType itemType) {
        IShopItem ret = null;
        foreach (var item in items.Values) {
            if (itemType == item.type && type == item.fruitType)
                ret = item;
        }
        return ret;
    }

    public IShopItem GetPriciestBuyableItem(ItemType itemType, Int32 coinsExtra) {
        Int32 curCoins = StrawberryPersistentData.Instance.GetTotalCoins();
        StrawberryShopItemsManager shopInstance = StrawberryShopItemsManager.Instance;
        IShopItem outItem = null;
        foreach (var item in items.Values) {
            if (itemType == item.type &&
                shopInstance.IsFruitUnlocked(item.fruitType) && !item.locked && !item.owned
                && (coinsExtra == 0 && item.price <= curCoins || item.price > curCoins && item.price <= curCoins + coinsExtra) 
                && (outItem == null || outItem.price < item.price)) {
                outItem = item;
            }
        }
        return outItem;
    }

    public IShopItem GetPriciestBuyableItem(ItemType itemType) {
        return GetPriciestBuyableItem(itemType, 0);
    }

    public void FillDressesList(FruitType fruitType, ref List<Dress> list) {
        if (list == null)
            list = new List<Dress>();

        list.Clear();

        foreach (var item in items.Values) {
            if (item.type == ItemType.Dress && fruitType == item.fruitType)
                list.Add((Dress)item);
        }

        list.Sort((d0, d1) => d0.price.CompareTo(d1.price));
    }

    public void GetEquippedDresses(ref Dress[] selectedDresses) {
        Int32 length = Enum.GetNames(typeof(FruitType)).Length;
        if (selectedDresses == null)
            selectedDresses = new Dress[length];

        for (Int32 c = 0; c < length; c++)
            selectedDresses[c] = null;

        foreach (IShopItem item in items.Values) {
            if (item.type == ItemType.Dress && item.equipped) {
                Int32 index = ShopUtils.GetIndexFromFruitType(item.fruitType);
                selectedDresses[index] = (Dress)item;
            }                
        }
    }

    public void FillPuppiesList(ref List<PuppySkin> list) {
        if (list == null)
            list = new List<PuppySkin>();

        list.Clear();

        foreach (var item in items.Values) {
            if (item.type == ItemType.PuppySkin)
                list.Add((PuppySkin)item);
        }

        list.Sort();
    }

    public void FillUnlockedItemsList(ItemType type, ref List<IShopItem> list) {
        if (list == null)
            list = new List<IShopItem>();

        list.Clear();

        foreach (var item in items.Values) {
            if (type == item.type && item.isNew)
                list.Add(item);
        }

        list.Sort();
    }

    public void FillBoxesList(ref List<FruitBox> list) {
        if (list == null)
            list = new List<FruitBox>();

        list.Clear();

        foreach (var item in items.Values) {
            if (item.type == ItemType.FruitBox)
                list.Add((FruitBox)item);
        }

        list.Sort();
    }

    public void FillUnlockedFruitsDict(ref Dictionary<FruitType, UnlockFruit> dict) {
        if (dict == null)
            dict = new Dictionary<FruitType, UnlockFruit>();

        dict.Clear();

        foreach (var item in items.Values) {
            if (item.type == ItemType.UnlockFruit)
                dict.Add(item.fruitType, (UnlockFruit)item);
        }
    }

    public Int32 GetCharactersNumber() {
        Dictionary<FruitType, Int32> dict = new Dictionary<FruitType, Int32>();

        foreach (var item in items.Values) {
            if (item.type == ItemType.Dress && !dict.ContainsKey(item.fruitType))
                dict.Add(item.fruitType, 0);
        }
        return dict.Count;
    }

    public Pack GetPack(String id) {
        Pack ret;

        if (packs.TryGetValue(id, out ret))
            return ret;

        return null;
    }

    public void GivePacks() {
        foreach (Pack pack in packs.Values) {
            if (pack.consumable)
                continue;

            if (pack.owned)
                pack.GiveToPlayer();
        }
    }

    #region Unity Callbacks

    void Awake() {
        this.dataLoaded = false;
        this.downloadingZip = false;
        this.stopDownloading = false;
        base.Awake();

        if (Application.internetReachability != NetworkReachability.NotReachable)
            StartCoroutine(DownloadZip());

        DontDestroyOnLoad(gameObject);

        firstDay = EncryptedPlayerPrefs.GetUtcDate("fd");
        if (firstDay.Ticks == 0) {
            firstDay = DateTime.UtcNow;
            EncryptedPlayerPrefs.SetUtcDate("fd", firstDay);
            EncryptedPlayerPrefs.Save();
        }

        chartboostDay = EncryptedPlayerPrefs.GetUtcDate("cbd");
        chartboostCounter = EncryptedPlayerPrefs.GetInt("cbc", 0);

        DateTime now = DateTime.UtcNow;
        if(now.DayOfYear > chartboostDay.DayOfYear || now.Year > chartboostDay.Year) {
            chartboostDay = now;
            chartboostCounter = 0;
        }
    }

    void Start() {
        var ach = StrawberryAchievements.Instance;

        ach.BeginAchievement("CggI54XC8C0QAhAA");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum);
        ach.AddCondition(StrawberryAchievements.Event.Bake, 0, 1);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAB");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum);
        ach.AddCondition(StrawberryAchievements.Event.GatherCurrency, 0, 500);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAC");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum, 5);
        ach.AddCondition(StrawberryAchievements.Event.TakePhoto, 0);
        ach.AddCondition(StrawberryAchievements.Event.TakePhoto, 1);
        ach.AddCondition(StrawberryAchievements.Event.TakePhoto, 2);
        ach.AddCondition(StrawberryAchievements.Event.TakePhoto, 3);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAD");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum);
        ach.AddCondition(StrawberryAchievements.Event.TakeBoost, 2, 5);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAE");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum);
        ach.AddCondition(StrawberryAchievements.Event.TakeBoost, 4, 10);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAF");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.OrOrMax, 2);
        foreach (FruitType type in Enum.GetValues(typeof(FruitType))) {
            ach.AddCondition(StrawberryAchievements.Event.BuyOutfit, (Int32)type);
        }
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAG");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum, 20);
        ach.AddCondition(StrawberryAchievements.Event.JumpOnObstacle, 1);
        ach.AddCondition(StrawberryAchievements.Event.JumpOnObstacle, 3);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAH");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.OrOrMax, 1);
        ach.AddCondition(StrawberryAchievements.Event.MaxOutBoost, 2);
        ach.AddCondition(StrawberryAchievements.Event.MaxOutBoost, 4);
        ach.AddCondition(StrawberryAchievements.Event.MaxOutBoost, 1);
        ach.AddCondition(StrawberryAchievements.Event.MaxOutBoost, 5);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAI");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.OrOrMax, 1);
        foreach (FruitType type in Enum.GetValues(typeof(FruitType))) {
            ach.AddCondition(StrawberryAchievements.Event.BuyPuppy, (Int32)type);
        }
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAJ");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum);
        ach.AddCondition(StrawberryAchievements.Event.Bake, 1, 1);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAK");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.OrOrMax);
        foreach (FruitType type in Enum.GetValues(typeof(FruitType))) {
            ach.AddCondition(StrawberryAchievements.Event.BuyOutfit, (Int32)type, 10);
        }
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAL");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum);
        ach.AddCondition(StrawberryAchievements.Event.Bake, 2, 1);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAM");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum);
        ach.AddCondition(StrawberryAchievements.Event.Bake, 3, 1);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAN");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum);
        ach.AddCondition(StrawberryAchievements.Event.MaxOutBoost, 2, 1);
        ach.AddCondition(StrawberryAchievements.Event.MaxOutBoost, 4, 1);
        ach.AddCondition(StrawberryAchievements.Event.MaxOutBoost, 1, 1);
        ach.AddCondition(StrawberryAchievements.Event.MaxOutBoost, 5, 1);
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.BeginAchievement("CggI54XC8C0QAhAO");
        ach.BeginConditionGroup(StrawberryAchievements.ConditionGroupType.AndOrSum, 4);
        foreach (FruitType type in Enum.GetValues(typeof(FruitType))) {
            ach.AddCondition(StrawberryAchievements.Event.BuyPuppy, (Int32)type);
        }
        ach.EndConditionGroup();
        ach.EndAchievement();

        ach.LoadProgress();
    }

    void OnApplicationPause(Boolean paused) {
        if(paused && dataLoaded) {
            // AND SAVE "DIRTY" ITEMS!
            foreach (IShopItem item in items.Values) {
                item.SaveData();
            }
        }

        if(paused) {
            EncryptedPlayerPrefs.SetUtcDate("cbd", chartboostDay);
            EncryptedPlayerPrefs.SetInt("cbc", chartboostCounter);

            StrawberryAchievements.Instance.SaveProgress();
            EncryptedPlayerPrefs.Save();
        } else {
            DateTime now = DateTime.UtcNow;
            if(now.DayOfYear > chartboostDay.DayOfYear || now.Year > chartboostDay.Year) {
                chartboostDay = now;
                chartboostCounter = 0;
            }
        }
    }

    void OnApplicationQuit() {
        // WILL HAVE TO SAVE THE DATA FOR SHOP ITEMS!
        if (dataLoaded) {
            // SHOP ITEMS HAVE TO SAVE THEIR DATA IF IT CHANGED
            foreach (IShopItem item in items.Values) {
                item.SaveData();
            }

            // ACHIEVEMENTS TOO!
            StrawberryAchievements.Instance.SaveProgress();

            EncryptedPlayerPrefs.Save();
        }
    }

    #endregion        
}
