/*
 * Makes the neverending world's look follow the fruit of the selected shop character. Setup and
 * BeforePlaying both go through OnSelectedFruitChanged, which finds the matching WorldFruitData,
 * registers its bonus pool object and swaps the textures on the structures and trail materials.
 * selectedFruit caches the last fruit applied, so BeforePlaying reapplies only when the shop
 * selection differs.
 */
using System;
using UnityEngine;

using DALTETEC.Neverending;

using TorroVex.Shop;

namespace TorroVex {
	[System.Serializable]
	public class WorldFruitData {
		/// <summary>
		/// Fruit Type
		/// </summary>
		public FruitType fruitType;
		/// <summary>
		/// Fruit bonus pool object
		/// </summary>
		public StrawberryPoolObject fruitBonus;
		/// <summary>
		/// the world Structures Texture.
		/// </summary>
		public Texture structuresTexture;
		
		public Texture trailTexture;
	}

	public class StrawberryWorldData : NeverendingWorldData<StrawberryWorld, StrawberryEnv, StrawberryObjects> {
		public Material structuresMaterial;
		public Material trailMaterial;
		public WorldFruitData[] fruitsData;
		protected FruitType selectedFruit;
        protected WorldFruitData selectedFruitData;
        
		/// <summary>
		/// Called when the Selected Fruit Changed
		/// </summary>
        protected void OnSelectedFruitChanged() {
            selectedFruit = StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit();
            // Array.Find returns null when no entry matches, so fruitsData needs one entry for
            // each selectable fruit.
            selectedFruitData = Array.Find(fruitsData,
                data => data.fruitType == selectedFruit);

			SetOrAddPoolObject(selectedFruitData.fruitBonus);
            // Setting mainTexture on these Material assets changes every renderer that shares
            // them.
            structuresMaterial.mainTexture = selectedFruitData.structuresTexture;
            trailMaterial.mainTexture = selectedFruitData.trailTexture;
        }
        
        /// <summary>
        /// Setup the specified WorldData.
        /// </summary>
		public override void Setup() {
            base.Setup();
            OnSelectedFruitChanged();
        }

        public void BeforePlaying() {
            if (selectedFruit != StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit())
                OnSelectedFruitChanged();
        }
	}
}
