/*
 * Holds an environment's junction prefabs, dust type and ambience, and keeps one inactive instance
 * of each junction prefab that is set. PlaceJunctionBegin puts the begin piece at the previous
 * block's anchor and shows the cap. PlaceJunctionEnd puts the end piece at the block's first
 * anchor and hides the cap. Each placement records the piece on the block, so the block's reset
 * hides it. Since there is one instance of each piece, placing again moves the same object.
 */
using UnityEngine;
using SBS;
using SBS.Neverending;

namespace TorroVex
{

	public class StrawberryEnvData: NeverendingEnvData<StrawberryEnv, StrawberryObjects>
	{
		public GameObject junctionBegin;
		
		public GameObject junctionCap;
		
		public GameObject junctionEnd;
		
		public CameraDustEffect.DustType dustType;
		
		public AudioClip ambience;
		
		protected GameObject junctionBeginInstance;
		
		protected GameObject junctionCapInstance;
		
		protected GameObject junctionEndInstance;
		
		
		
		public override void Setup()
		{
			base.Setup();
			
			if (junctionBegin != null)
			{
				junctionBeginInstance = (GameObject)Object.Instantiate(junctionBegin);
		
				junctionBeginInstance.SetActive(false);
			}
			
			
			
			if (junctionCap != null)
			{
				junctionCapInstance = (GameObject)Object.Instantiate(junctionCap);
		
				junctionCapInstance.SetActive(false);
			}
			
			
			
			if (junctionEnd != null)
			{
				junctionEndInstance = (GameObject)Object.Instantiate(junctionEnd);
		
				junctionEndInstance.SetActive(false);
			}
		}

		
		
		public override void Destroy()
		{
			if (junctionBeginInstance != null)
			{
				// Passing true also allows destroying asset objects.
				Object.DestroyImmediate(junctionBeginInstance, true);
				junctionBeginInstance = null;
			}
			
			if (junctionCapInstance != null)
			{
				Object.DestroyImmediate(junctionCapInstance, true);
				junctionCapInstance = null;
			}
			
			if (junctionEndInstance != null)
			{
				Object.DestroyImmediate(junctionEndInstance, true);
				junctionEndInstance = null;
			}
			
			base.Destroy();
		}
		
		public GameObject PlaceJunctionBegin(StrawberryBlock block, out float trackPos)
		{
			// it could be an unused data
			if (null == junctionBeginInstance)
			{
				trackPos = 0;
            	return null;
			}

			Vector3 anchorPos;
			Quaternion anchorRot;

			// The begin piece sits at the anchor of the previous block in the branch that
			// lastAnchorIndex selects.
			block.prevBlockInBranch.GetAnchor(block.lastAnchorIndex, out anchorPos, out anchorRot);
			
			junctionBeginInstance.SetActive(true);
			junctionBeginInstance.transform.position = anchorPos;
			junctionBeginInstance.transform.rotation = anchorRot;
			
			block.attachedJunction = junctionBeginInstance;
			
			if (junctionCapInstance != null)
			{
				junctionCapInstance.SetActive(true);				
			}
			
			// Returns the cap instance, which may be null, and gives the block's begin track
			// position through trackPos.
			trackPos = block.GetBeginTrackPosition();
			return junctionCapInstance;
		}
		
		public void PlaceJunctionEnd(StrawberryBlock block)
		{
			if (null == junctionEndInstance)
			{
				return;
			}

			Vector3 nextAnchorPos;
			Quaternion nextAnchorRot;

			block.GetAnchor(0, out nextAnchorPos, out nextAnchorRot);
			
			junctionEndInstance.SetActive(true);
			junctionEndInstance.transform.position = nextAnchorPos;
			junctionEndInstance.transform.rotation = nextAnchorRot;
			
			block.attachedJunction = junctionEndInstance;
			
			if (junctionCapInstance != null)
			{
				junctionCapInstance.SetActive(false);				
			}
		}
		
		/// <summary>
		/// Hides the begin and end pieces; the cap is left as it is.
		/// </summary>
		public void QuitGame()
		{
			if (null != junctionBeginInstance)
				junctionBeginInstance.SetActive(false);
			if (null != junctionEndInstance)
				junctionEndInstance.SetActive(false);
		}
	}
}
