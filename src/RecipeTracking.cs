/*
 * Counts what the player does while decorating one recipe of a given cookbook type: decorations
 * placed and removed, color changes, undos, full clears and whether a photo was taken. Callers
 * report each event through the On methods and read the tallies back through the read-only
 * properties.
 */
using UnityEngine;
using TorroVex;


public class RecipeTracking
{
    int numDecorations;
    int numColorChanges;
    int numUndos;
    int numClearAll;
    bool photoTaken;
    StrawberryRecipesManager.CookbookTypes recipeType;

    public RecipeTracking(StrawberryRecipesManager.CookbookTypes type)
    {
        numDecorations = 0;
        numColorChanges = 0;
        numUndos = 0;
        numClearAll = 0;
        photoTaken = false;
        recipeType = type;
    }

    public int NumDecorations { get { return numDecorations; } }
    public int NumColorChanges { get { return numColorChanges; } }
    public int NumUndos { get { return numUndos; } }
    public int NumClearAll { get { return numClearAll; } }
    public bool PhotoTaken { get { return photoTaken; } }
    public StrawberryRecipesManager.CookbookTypes RecipeType
    {
        get { return recipeType; }
    }

    public void OnDecorationAdded()
    {
        numDecorations++;
    }

    public void OnDecorationRemoved()
    {
        // Nothing here keeps this at or above zero.
        numDecorations--;
    }

    public void OnColorChanged()
    {
        numColorChanges++;
    }

    public void OnUndo()
    {
        numUndos++;
    }

    public void OnClearAll()
    {
        numClearAll++;
        // A clear removes every placed decoration, so the live count drops to zero while the clear
        // itself is still tallied.
        numDecorations = 0;
    }

    public void OnPhotoTaken()
    {
        photoTaken = true;
    }
}
