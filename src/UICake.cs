/*
 * Runs one cupcake in the cook lab. Tapping a part cycles its colour and texture, and dropping
 * decorations from the spawned pools onto the cake adds them. Both kinds of change go on an undo
 * stack. Awake indexes the child parts by type. Start applies the default colours, calls Reset and
 * hides the cake unless Show came first. StartCookLab spawns the decoration pools, UpdateLab
 * handles taps until ConfirmCookLab freezes it, and EndCookLab destroys the pools again. Cakes
 * sort by their recipe index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

[AddComponentMenu("Strawberry/UI/UICake")]
public class UICake : MonoBehaviour, IComparable<UICake>, IComparable
{
    public UIDecorationPool[] decorations;
    public Transform[] decorationsPlaceholder;
    public Color[] decorationsColor;

    public AudioClip sndChangeColor;
    public AudioClip sndTakeDecoration;
    public AudioClip sndReleaseDecorationIn;
    public AudioClip sndReleaseDecorationOut;

    [NonSerialized]
    public int sortingOrderCounter;

    [NonSerialized]
    public UICookBookRecipe button;

    protected StrawberryDataLoader.Recipe recipe;
    /// <summary>
    /// Stays -1 until GetRecipe in Awake fills it through the ref argument; CompareTo orders cakes
    /// by this value.
    /// </summary>
    protected int recipeIndex = -1;

    protected bool inLab;
    protected bool confirmed;

    /// <summary>
    /// These per-type arrays are indexed by (int)UICakePart.Type. A slot stays null, or zero for
    /// the index arrays, when no child part has that type.
    /// </summary>
    protected UICakePart[] parts = new UICakePart[(int) UICakePart.Type.Count];
    protected UICakeColors[] partColors = new UICakeColors[(int)UICakePart.Type.Count];
    protected int[] colorIndices = new int[(int) UICakePart.Type.Count];
    protected UICakeTextures[] partTexs = new UICakeTextures[(int)UICakePart.Type.Count];
    protected int[] texIndices = new int[(int)UICakePart.Type.Count];

    protected UIDecorationPool[] decInstances;
    /// <summary>
    /// Filled in step with the Decoration entries pushed on undoAction, so the Decoration case of
    /// UndoAction pops the decoration that matches.
    /// </summary>
    protected Stack<UIDecoration> undoDecorations = new Stack<UIDecoration>();

    protected Renderer[] renderers;
    protected Stack<UICakePart.Type> undoAction = new Stack<UICakePart.Type>();

    protected AudioSource audioSource;
    protected bool decorationTaken;

    /// <summary>
    /// These flags let a Show that arrives before Start survive the Hide that Start would otherwise
    /// do.
    /// </summary>
    protected bool startCalled;
    protected bool showCalledBeforeStart;
    protected bool alreadyShown;

    void Awake()
    {
        // The recipe is looked up by the GameObject name, and the same name keys the "_shown"
        // preference.
        StrawberryDataLoader.Instance.GetRecipe(name, ref recipe, ref recipeIndex);
        alreadyShown = EncryptedPlayerPrefs.GetBool(name + "_shown");
        UICakePart[] pts = gameObject.GetComponentsInChildren<UICakePart>();
        // If two children share a type, the one found later takes the slot.
        foreach (UICakePart pt in pts)
        {
            int ptType = (int) pt.type;
            parts[ptType] = pt;
            partColors[ptType] = pt.gameObject.GetComponent<UICakeColors>();
            colorIndices[ptType] = partColors[ptType].defaultColorIndex;
            partTexs[ptType] = pt.gameObject.GetComponent<UICakeTextures>();
            texIndices[ptType] = 0;
        }

        decInstances = new UIDecorationPool[decorations.Length];

        renderers = gameObject.GetComponentsInChildren<Renderer>();
        // The cake gets its own non-looping AudioSource; each sound event swaps in its clip before
        // playing.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.volume = 1f;
        audioSource.loop = false;
        audioSource.playOnAwake = false;
    }

    void Start()
    {
        for (int i = 0; i < parts.Length; ++i)
        {
            if (parts[i] != null)
            {
                colorIndices[i] = partColors[i].defaultColorIndex;
                parts[i].spriteRenderer.color = partColors[i].colors[colorIndices[i]];
            }
        }

        // Reset runs here while inLab is still false, so it only restores colours and textures and
        // leaves the pools alone.
        Reset();

        if (!showCalledBeforeStart)
        {
            Hide();
        }
        startCalled = true;
    }

    protected void OnDecorationTaken()
    {
        decorationTaken = true;
        audioSource.clip = sndTakeDecoration;
        SoundsManager.Instance.PlaySource(audioSource);
    }

    /// <summary>
    /// The type and the decoration are pushed together, which keeps both undo stacks aligned for
    /// UndoAction.
    /// </summary>
    protected void OnDecorationReleasedInside(UIDecoration decoration)
    {
        decorationTaken = false;
        audioSource.clip = sndReleaseDecorationIn;
        SoundsManager.Instance.PlaySource(audioSource);
        Manager<StrawberryTutorialManager>.Get().CakePartChanged(UICakePart.Type.Decoration);
        undoAction.Push(UICakePart.Type.Decoration);
        undoDecorations.Push(decoration);
        Manager<UIManager>.Get().ActivePage.transform.GetComponent<UICookLabPage>().OnDecorationAdded();
    }

    protected void OnDecorationReleasedOutside(UIDecoration decoration)
    {
        decorationTaken = false;
        audioSource.clip = sndReleaseDecorationOut;
        SoundsManager.Instance.PlaySource(audioSource);
    }

    public bool IsAlreadyShown()
    {
        return alreadyShown;
    }

    public void OnShownFirstTime()
    {
        alreadyShown = true;
        EncryptedPlayerPrefs.SetBool(name + "_shown", true);
    }

    public UICakePart GetCakePartOfType(UICakePart.Type t)
    {
        // This searches the children again instead of the parts array and returns the first match
        // in hierarchy order, or null.
        UICakePart[] pts = gameObject.GetComponentsInChildren<UICakePart>();
        foreach (UICakePart pt in pts)
        {
            if (pt.type == t)
                return pt;
        }

        return null;
    }

    public StrawberryDataLoader.RecipeIngredient[] GetIngredients()
    {
        return recipe.ingredients;
    }

    public int GetPrize()
    {
        return recipe.prize;
    }

    public StrawberryRecipesManager.CookbookTypes GetRecipeType()
    {
        return recipe.type;
    }

    public Vector3 GetCenterPosition()
    {
        // Slots are scanned in enum order, so Cake is tried first. With no parts at all, the
        // result is the zero vector.
        for (int i = 0; i < parts.Length; ++i)
        {
            if (parts[i] != null)
                return parts[i].transform.position;
        }
        return Vector2.zero;
    }

    public bool IsADecorationTaken()
    {
        return decorationTaken;
    }

    public void Show(int sortingOrderDelta)
    {
        // Show adds the delta and Hide subtracts it, so a matching pair restores the order: 5
        // becomes 15 after Show(10) and 5 again after Hide(10).
        foreach (Renderer r in renderers)
        {
            r.enabled = true;
            r.sortingOrder += sortingOrderDelta;
        }

        if (!startCalled)
        {
            showCalledBeforeStart = true;
        }
    }

    public void Show()
    {
        Show(0);
    }

    public void Hide(int sortingOrderDelta)
    {
        // Hiding drops the part undo history; undoDecorations is left as it is.
        undoAction.Clear();
        foreach (Renderer r in renderers)
        {
            r.sortingOrder -= sortingOrderDelta;
            r.enabled = false;
        }
    }

    public void Hide()
    {
        Hide(0);
    }

    public void Reset()
    {
        // The pools are reset only in the lab. Outside it, EndCookLab has set every decInstances
        // entry to null.
        if(inLab)
        {
            confirmed = false;
            undoAction.Clear();
            undoDecorations.Clear();
            foreach (UIDecorationPool pool in decInstances)
            {
                pool.Reset();
            }
        }

        for (int i = 0, iMax = (int) UICakePart.Type.Count; i < iMax; i++)
        {
            // Slots with no part end up at index 0; slots with a part take their default colour
            // and the first texture.
            colorIndices[i] = 0;
            texIndices[i] = 0;
            if (null == parts[i])
            {
                continue;
            }

            colorIndices[i] = partColors[i].defaultColorIndex;
            parts[i].spriteRenderer.color = partColors[i].colors[colorIndices[i]];

            if (partTexs[i] != null)
            {
                parts[i].spriteRenderer.material.SetTexture("_Tex", partTexs[i].textures[0]);
            }
        }
        sortingOrderCounter = 0;
    }

    public void StartCookLab()
    {
        inLab = true;
        confirmed = false;
        sortingOrderCounter = 0;
        UIDecorationsManager.Instance.SetCurrentCake(this);
        int i = 0;
        // decorationsPlaceholder and decorationsColor are indexed in parallel with decorations, so
        // they need at least as many entries.
        foreach (UIDecorationPool pool in decorations)
        {
            decInstances[i] = Instantiate(pool, decorationsPlaceholder[i].position, decorationsPlaceholder[i].rotation) as UIDecorationPool;
            decInstances[i].transform.parent = transform;
            decInstances[i].color = decorationsColor[i];
            decInstances[i].SetCake(this);
            ++i;
        }

        // During the cook lab tutorial the pool buttons start disabled, and
        // EnableDecorationsButtons turns them back on.
        if (Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive)
        {
            foreach (UIDecorationPool pool in decInstances)
            {
                pool.gameObject.GetComponent<UIButton>().State = UIButton.StateType.DISABLED;
            }
        }
    }

    public void EnableDecorationsButtons()
    {
        if (Manager<StrawberryTutorialManager>.Get().cooklabTutorialActive)
        {
            foreach (UIDecorationPool pool in decInstances)
            {
                pool.gameObject.GetComponent<UIButton>().State = UIButton.StateType.NORMAL;
            }
        }
    }

    public bool CanUndoAction()
    {
        return undoAction.Count > 0;
    }

    public void UndoAction()
    {
        // Stack.Pop throws on an empty stack, so callers check CanUndoAction first.
        UICakePart.Type typePopped = undoAction.Pop();
        switch (typePopped)
        {            
            default:
                {
                    UICakePart part = GetCakePartOfType(typePopped);
                    int index = System.Array.IndexOf(parts, part);
                    if(index >= 0)
                    {
                        if (partColors[index] != null)
                        {
                            // This steps back one colour with wrap-around: with 4 colours, index 0
                            // gives (0 - 1 + 4) % 4 = 3.
                            int newColorIndex = (colorIndices[index] - 1 + partColors[index].colors.Length) % partColors[index].colors.Length;
                            parts[index].spriteRenderer.color = partColors[index].colors[newColorIndex];
                            colorIndices[index] = newColorIndex;
                        }

                        if (partTexs[index] != null)
                        {
                            // UpdateLab advances colour and texture together, so both step back
                            // together here.
                            int newTexIndex = (texIndices[index] - 1 + partTexs[index].textures.Length) % partTexs[index].textures.Length;
                            parts[index].spriteRenderer.material.SetTexture("_Tex", partTexs[index].textures[newTexIndex]);
                            texIndices[index] = newTexIndex;
                        }
                    }
                }
                break;
            case UICakePart.Type.Decoration:
                {
                    UndoDecoration();
                }
                break;
        }
    }

    public bool CanUndoDecoration()
    {
        return undoDecorations.Count > 0;
    }

    public void UndoDecoration()
    {
        // The decoration goes back to its pool, and then the pool and the active cook lab page are
        // told it was removed.
        UIDecoration dec = undoDecorations.Pop();
        dec.Pool.Free(dec);
        dec.GetDecorationPool().OnDecorationUndo();
        Manager<UIManager>.Get().ActivePage.transform.GetComponent<UICookLabPage>().OnDecorationRemoved();
    }

    public void ConfirmCookLab()
    {
        confirmed = true;
        // Once confirmed is set, UpdateLab returns at once, so the colours are frozen.
        for (int i = 0, iMax = decInstances.Length; i < iMax; i++)
        {
            decInstances[i].OnConfirmCookLab();
        }
    }

    public void EndCookLab()
    {
        inLab = false;
        UIDecorationsManager.Instance.SetCurrentCake(null);
        undoDecorations.Clear();
        for (int i = 0, iMax = decInstances.Length; i < iMax; i++)
        {
            DestroyImmediate(decInstances[i].gameObject, true);
            decInstances[i] = null; //otherwise calling Reset() from outside would cause Missing Reference Exception
        }
    }

    public bool IsInValidArea(Vector3 decorationPosition)
    {
        // Only Cake, Frosting, Ball1, Ball2 and Paper accept decorations; Plate, Cup and
        // Decoration slots are ignored.
        foreach (UICakePart part in parts)
        {
            if (null == part)
            {
                continue;
            }
            switch (part.type)
            {
                case UICakePart.Type.Cake:
                case UICakePart.Type.Frosting:
                case UICakePart.Type.Ball1:
                case UICakePart.Type.Ball2:
                case UICakePart.Type.Paper: 
                        if (part.area.OverlapPoint(decorationPosition)) return true;
                        break;
            } 
        }
        return false;
    }

    public void UpdateLab()
    {
        // No more colour changes after ConfirmCookLab.
        if (confirmed)
        {
            return;
        }

        UICookLabPage cookLabPage = Manager<UIManager>.Get().ActivePage.transform.GetComponent<UICookLabPage>();
        // The page's input flag only blocks taps while the cake is in the lab.
        if (inLab && !cookLabPage.labInputEnabled)
        {
            return;
        }

        bool touch = false;
        Vector2 screenPosition = Vector2.zero;
        // Only touches that began this frame count, and when several did, the last one wins.
        for (int i = 0, iMax = Input.touchCount; i < iMax; i++)
        {
            Touch t = Input.GetTouch(i);
            if (t.phase != TouchPhase.Began)
            {
                continue;
            }
            touch = true;
            screenPosition = t.position;
        }

        if (touch)
        {
            Vector3 worldPosition = UIManager.Instance.UICamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0f));
            int index = -1,
                i = 0;
            // i follows the slot index even for null slots, so index always points into parts.
            // Among overlapping parts the highest sortingOrder wins, and a tie keeps the earlier
            // slot.
            foreach (UICakePart part in parts)
            {
                if (null == part)
                {
                    ++i;
                    continue;
                }

                if (part.area.OverlapPoint(worldPosition))
                {
                    if (index < 0 || part.spriteRenderer.sortingOrder > parts[index].spriteRenderer.sortingOrder)
                    {
                        index = i;
                    }
                }

                ++i;
            }

            if (index >= 0)
            {
                if (partColors[index] != null)
                {
                    // This cycles forward with wrap-around: with 4 colours, index 3 becomes (3 +
                    // 1) % 4 = 0.
                    int newColorIndex = (colorIndices[index] + 1) % partColors[index].colors.Length;
                    parts[index].spriteRenderer.color = partColors[index].colors[newColorIndex];
                    colorIndices[index] = newColorIndex;
                }

                if (partTexs[index] != null)
                {
                    int newTexIndex = (texIndices[index] + 1) % partTexs[index].textures.Length;
                    parts[index].spriteRenderer.material.SetTexture("_Tex", partTexs[index].textures[newTexIndex]);
                    texIndices[index] = newTexIndex;
                }
                // One type is pushed per tap, so one UndoAction reverses exactly one tap.
                undoAction.Push(parts[index].type);
                Manager<StrawberryTutorialManager>.Get().CakePartChanged(parts[index].type);
                audioSource.clip = sndChangeColor;
                SoundsManager.Instance.PlaySource(audioSource);
                cookLabPage.OnColorChanged();
            }
        }
    }

    public int CompareTo(UICake other)
    {
        return recipeIndex.CompareTo(other.recipeIndex);
    }
    public int CompareTo(System.Object obj)
    {
        // The cast throws InvalidCastException when obj is not a UICake.
        return recipeIndex.CompareTo(((UICake)obj).recipeIndex);
    }
}
