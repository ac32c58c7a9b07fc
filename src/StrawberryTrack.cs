/*
 * Runs the endless track during a run. StartGame and QuitGame set up and clear per-run state.
 * Update, once a run starts, trims branches and builds tutorial or normal blocks. For each new
 * block it adjusts the root branch's wantedFlags and invalidFlags, which steer the blocks pushed
 * later. Environment switches, ambient butterflies and each TimedBonus are scheduled as start +
 * average step × count + random jitter, so the timing is tied to the run's start rather than the
 * previous event. The air-bonus stretch, the bonus-free opening and bonus doubling are lengths of
 * track that are used up block by block: first over blocks already built, then in Update as new
 * blocks appear. Doubling fills sorted buffers and a time-ordered queue, and Update empties that
 * queue by sending StartDoubling to each bonus instance when its time comes.
 */
using UnityEngine;

using System;



using DALTETEC.Neverending;
using DALTETEC.Core;

using TorroVex;
	
/** Main track, handling has many methods for tile instantiation and animation, aswell as feature placing, it's the heart of the game. */
[AddComponentMenu("TorroVex/Neverending/StrawberryTrack")]
public class StrawberryTrack : NeverendingTrack<StrawberryWorld, StrawberryEnv, StrawberryBlockData, StrawberryBranchData, StrawberryObjects> 
{
	/// <summary>
	/// Casts the shared manager instance of the generic base track to this type.
	/// </summary>
	new public static StrawberryTrack Instance { get { return (StrawberryTrack)Manager<NeverendingTrack<StrawberryWorld, StrawberryEnv, StrawberryBlockData, StrawberryBranchData, StrawberryObjects>>.Get(); } }

	public LayerMask												butterfliesGround;
	public StrawberryEnv											startingEnv;
	
	/// <summary>
	/// Each entry keeps its own show schedule. Its flags are marked invalid on the root branch
	/// except when a block may carry one of its bonuses.
	/// </summary>
	public StrawberryTrack.TimedBonus[]								timedBonuses;
	
	/// <summary>
	/// ExtendTrack writes the blocks it adds here. Only index 0 is read afterwards.
	/// </summary>
	new protected NeverendingBlock<StrawberryWorld, StrawberryEnv, StrawberryBlockData>[] newBlocks = new NeverendingBlock<StrawberryWorld, StrawberryEnv, StrawberryBlockData>[1];

	protected bool 													isRunning;
	protected int 													butterfliesCounter;
	/// <summary>
	/// This is an absolute track length, not a delta. UpdateAmbientButterflies spawns butterflies
	/// once the track's length reaches it.
	/// </summary>
	protected float													nextButterfliesTrackPos;
	public float													butterfliesMinDelta = 120.0f;
	public float													butterfliesMaxDelta = 150.0f;
	/// <summary>
	/// The two buffers are index-aligned. Entry i of doublingBonusesTrackDist is the track position
	/// of entry i of doublingBonusesBuffer, and both are sorted together as key and item arrays.
	/// </summary>
	protected const int												doublingBonusesBufferSize = 32;
	protected float[]												doublingBonusesTrackDist = new float[doublingBonusesBufferSize];
	protected StrawberryBonus[]										doublingBonusesBuffer = new StrawberryBonus[doublingBonusesBufferSize];
	/// <summary>
	/// Pairs of a bonus and the time it should start doubling, kept in the first
	/// doublingBonusesQueueSize slots and drained from the front in Update.
	/// </summary>
	protected Tuple<StrawberryBonus, float>[]						doublingBonusesQueue = new Tuple<StrawberryBonus, float>[doublingBonusesBufferSize];
	protected int													doublingBonusesQueueSize;
	public float													bonusDoublingPropagationSpeed = 10.0f;
	protected int													envCnt;
	protected float													startGameTime;
	protected float													prevEnvChangeTime;
	protected float													nextEnvChangeTime;
	protected int													envChangeCounter;
	public float													envChangeTimeMin = 30.0f;
	public float													envChangeTimeMax = 40.0f;
	protected GameObject											junctionCap;
	protected float													junctionCapMinTrackPos;
	public float													junctionCapDistance = 20.0f;
	/// <summary>
	/// The skip length is how much track must pass before air bonuses appear, and the track length
	/// is how much track shows them. A value of -1 or any value at or below zero means no air-bonus
	/// stretch is active.
	/// </summary>
	protected float 												showAirBonusesSkipLen = -1.0f, showAirBonusesTrackLen = -1.0f;
	protected bool													wasShowingAirBonuses;
	/// <summary>
	/// Counts the remaining block additions during which the Cheat flag is marked invalid after a
	/// Cheat block appears.
	/// </summary>
	protected int													disableX2BonusBlocksCounter;
	protected StrawberryBlock										tutorialBlock;
	protected bool													buildingTutorial;
	protected bool 													tutorialActive;
	protected int 													tutorialBlockCounter;
	protected int													rainbowRelaxBlocksCounter;
	/// <summary>
	/// Remaining length of the opening stretch. Blocks built inside it have their bonuses hidden
	/// and are asked to be Relax blocks.
	/// </summary>
	protected float													beginningTrackLen;
	/// <summary>
	/// Remaining track lengths over which newly built blocks still feed bonuses into the doubling
	/// queue.
	/// </summary>
	protected float													fruitsDoublingTrackLen, coinsDoublingTrackLen;
	protected StrawberryPuppy 										playerPuppy;
	/// <summary>
	/// The puppy tracks this coin. prevPlayerDistFromCoin is the previous frame's distance to it,
	/// so Update can detect the frame on which the distance crosses the activation distance.
	/// </summary>
	protected StrawberryBonus 										nearestCoinToPlayer;
	protected float													prevPlayerDistFromCoin;
	
	public void OnNotificationClosed()
	{
		// Zeroing this ends the bonus-hiding opening at once. The next block built in Update
		// therefore keeps its bonuses, and wantedFlags is no longer forced to Relax by it.
		beginningTrackLen = 0.0f;
	}
	
	public void StartDoublingFruits()
	{
		// The doubling length comes from the DoubleFruits boost value. The leftover that is not
		// yet built is stored in fruitsDoublingTrackLen for Update to continue.
		StartDoublingBonuses(StrawberryBonus.Type.Fruit, StrawberryBoostsManager.Instance.GetBoostValue(StrawberryBonus.Type.DoubleFruits), ref fruitsDoublingTrackLen);
	}

	public void ShowAirBonuses()
	{
		// Skip twice the player's speed before the stretch starts. The skip is consumed in whole
		// block lengths: with a skip of 40 and 20-long blocks, two blocks are skipped and the
		// third shows air bonuses.
		showAirBonusesSkipLen = ((StrawberryPlayer)player).GetSpeed() * 2.0f;
		showAirBonusesTrackLen = StrawberryBoostsManager.Instance.GetBoostValue(StrawberryBonus.Type.Butterfly);
		wasShowingAirBonuses = false;
		// The walk starts at the block after the player's active block. It covers only blocks
		// already built, and Update continues the stretch over later blocks while
		// showAirBonusesTrackLen stays above zero.
		StrawberryBlock block = (StrawberryBlock)player.GetActiveBlock().nextBlocksInBranch[0];
		while (block != null)
		{
			float blockAlphaLen = block.GetEndTrackPosition(0) - block.GetBeginTrackPosition();
			if (showAirBonusesSkipLen <= 0.0f)
			{
				// On the first block shown, start stripes are placed at the anchor of the block
				// before it, which marks where the stretch begins.
				if (!wasShowingAirBonuses)
				{
					Vector3 pos = Vector3.zero;
					Quaternion rot = Quaternion.identity;
					block.prevBlockInBranch.GetAnchor(0, out pos, out rot);
					BonusesManager.Instance.PlaceButterflyStripesAtStart(pos, rot);
				}
				wasShowingAirBonuses = true;
				
				block.ShowAirBonuses();
				showAirBonusesTrackLen -= blockAlphaLen;
				// Stops when the stretch length runs out. Otherwise it runs to the end of the
				// built track, leaving the rest for Update.
				if (showAirBonusesTrackLen <= 0.0f)
				{
					break;
				}
			}
			else
			{
				showAirBonusesSkipLen -= blockAlphaLen;
			}

			block = (StrawberryBlock)block.nextBlocksInBranch[0];
		}
	}
	
	public StrawberryBranchData GetRootBranchData()
	{
		// The root branch is assumed to be the first open branch. This indexing throws if no
		// branch is open.
		return openBranches[0];
	}
	
	public void ActivateTutorial()
	{
		buildingTutorial = true;
		tutorialActive = true;
		tutorialBlockCounter = 0;
	}
	
	public void OnTutorialEnd()
	{
		// StartGame skips TimedBonus.Initialize while a tutorial is being built. Here the game
		// start time, the environment schedule and every timed bonus restart from the moment the
		// tutorial ends, so none of them count the tutorial's time.
		tutorialActive = false;
		
		startGameTime = TimeManager.Instance.MasterSource.TotalTime;
		prevEnvChangeTime = startGameTime;
		nextEnvChangeTime = startGameTime + UnityEngine.Random.Range(envChangeTimeMin, envChangeTimeMax);
		envChangeCounter = 0;
		foreach (TimedBonus timedBonus in timedBonuses)
		{
			timedBonus.Initialize(startGameTime);
		}
	}
	
	private void StartGame(StrawberryGame.StartGameFlags flags)
	{
		// playTweening is computed but not read in this method.
		bool playTweening = (StrawberryGame.StartGameFlags.PlayTweening == (flags & StrawberryGame.StartGameFlags.PlayTweening));
		bool fromSaveMe = (StrawberryGame.StartGameFlags.FromSaveme == (flags & StrawberryGame.StartGameFlags.FromSaveme));
		
		beginningTrackLen = 0.0f;
		fruitsDoublingTrackLen = 0.0f;
		coinsDoublingTrackLen = 0.0f;
		
		if (fromSaveMe == false)
		{
			// Only a fresh run (not one resumed from save-me) can start the tutorial or the
			// 60-long bonus-free opening. The tutorial check comes first, so the two never start
			// together.
			if (Manager<StrawberryTutorialManager>.Get().ingameTutorialActive)
			{
				ActivateTutorial();
			}
			else if (StrawberryRecipesManager.Instance.recipeToShowAfterReward.IsValid())
			{
				beginningTrackLen = 60.0f;
			}
			((StrawberryWorldData)worlds[0]).BeforePlaying();
		}
			
		isRunning = true;
		
		butterfliesCounter = 0;
		nextButterfliesTrackPos = UnityEngine.Random.Range(butterfliesMinDelta, butterfliesMaxDelta);
		rainbowRelaxBlocksCounter = 0;
		
		// On a fresh run, invalidFlags collects every timed bonus's flags, so the first blocks
		// carry no timed bonuses. On a save-me resume it stays 0.
		int invalidFlags = 0;
		if (fromSaveMe == false)
		{
			startGameTime = TimeManager.Instance.MasterSource.TotalTime;
			prevEnvChangeTime = startGameTime;
			nextEnvChangeTime = startGameTime + UnityEngine.Random.Range(envChangeTimeMin, envChangeTimeMax);
			envChangeCounter = 0;
			foreach (StrawberryTrack.TimedBonus timedBonus in timedBonuses)
			{
				if (!buildingTutorial)
				{
					timedBonus.Initialize(startGameTime);
				}
				
				invalidFlags |= timedBonus.GetAllBonusesMask();
			}
		}
		else
		{
			// After an obstacle hit, a run resumed from save-me shifts every timer by the time
			// passed since the hit, so the schedules resume where they stopped.
			float deltaTime = ((StrawberryPlayer)player).GetTimePassedSinceObstacleHit();
			startGameTime += deltaTime;
			prevEnvChangeTime += deltaTime;
			nextEnvChangeTime += deltaTime;
			foreach (StrawberryTrack.TimedBonus timedBonus in timedBonuses)
			{
				timedBonus.Reset(startGameTime);
			}
		}

		showAirBonusesTrackLen = -1.0f;
		wasShowingAirBonuses = false;
		
		// lastEnvOnQuit is -1 before any quit. In that case the offset below gives an id from 0 to
		// envCnt - 3.
		int currEnvId = lastEnvOnQuit;
		int newEnvId = currEnvId;
		if (fromSaveMe == false)
		{
			// Unity's integer Random.Range excludes its upper bound, so the offset is 1 to envCnt
			// - 2 and never returns the same id. Example: envCnt 5 and current 2 give 3, 4 or 0.
			newEnvId = (newEnvId + UnityEngine.Random.Range(1, envCnt - 1)) % envCnt;
			if (newEnvId == (int)StrawberryEnv.FruitMeadow || newEnvId == (int)StrawberryEnv.Trunk)
			{
				// If the pick is FruitMeadow or Trunk, the loop steps forward past those two and
				// past the previous environment.
				do
				{
					newEnvId = (newEnvId + 1) % envCnt;
				} while (newEnvId == currEnvId || newEnvId == (int)StrawberryEnv.FruitMeadow || newEnvId == (int)StrawberryEnv.Trunk);
			}
		}
		
		playerPuppy = ((StrawberryPlayer)player).puppy;
		nearestCoinToPlayer = null;
		
		if (buildingTutorial)
		{
			// The callback passed to StartRunning pushes one block on the root branch each time it
			// runs. In the tutorial it pushes tutorial layers in order until the layer count is
			// reached, then plain Relax blocks. The lambda captures invalidFlags, so the flags
			// collected above are applied to every block it pushes.
			StartRunning((StrawberryEnv)newEnvId, delegate() {
				if (buildingTutorial)
				{
					PushBlock(currentSet, tutorialBlock, tutorialBlock.data.GetTutorialLayerIndex(tutorialBlockCounter), openBranches[0]);
					++tutorialBlockCounter;
					buildingTutorial = (tutorialBlockCounter < tutorialBlock.data.GetTutorialLayersCount());
				}
				else
				{
					PushBlock(currentSet, openBranches[0], (int)StrawberryBlockFlags.Relax, invalidFlags);
				}
			});
		}
		else
		{
			StartRunning((StrawberryEnv)newEnvId, delegate() {
				NeverendingBlock<StrawberryWorld, StrawberryEnv, StrawberryBlockData> block = PushBlock(currentSet, openBranches[0], (int)StrawberryBlockFlags.Relax, invalidFlags);
				// The opening stretch is consumed block by block here, just as Update does for
				// later blocks.
				if (beginningTrackLen > 0.0f)
				{
					float blockAlphaLen = block.GetEndTrackPosition(0) - block.GetBeginTrackPosition();
					beginningTrackLen -= blockAlphaLen;
					((StrawberryBlock)block).HideBonuses();
				}
				else if (playerPuppy != null && playerPuppy.gameObject.activeInHierarchy && block.prevBlockInBranch != null && null == nearestCoinToPlayer)
				{
					nearestCoinToPlayer = FindNearestBonusToPlayer(StrawberryBonus.Type.Coin, (StrawberryBlock)block);
					if (nearestCoinToPlayer != null)
					{
						prevPlayerDistFromCoin = (nearestCoinToPlayer.GetTrackPosition() - player.GetTrackPosition());
					}
				}
			});
		}
		
		// wantedFlags is Relax while the opening stretch lasts.
		openBranches[0].wantedFlags = (beginningTrackLen > 0.0f) ? (int)StrawberryBlockFlags.Relax : 0;
		// The first block of the root branch always has its bonuses hidden, whatever the opening
		// length.
		openBranches[0].invalidFlags = invalidFlags;
		((StrawberryBlock)openBranches[0].GetFirstBlock()).HideBonuses();
	}
	
	private void QuitGame(StrawberryGame.QuitGameFlags flags)
	{
		buildingTutorial = false;
		tutorialActive = false;
		
		if (openBranches.Count > 0)
		{
			// Stores the root branch's environment so the next fresh run can start in a different
			// one.
			lastEnvOnQuit = (int)openBranches[0].currentEnvData.id;
		}
		
		EndRunning();
		foreach (ScriptableObject obj in environments)
		{
			StrawberryEnvData envData = (StrawberryEnvData)obj;
			if (envData.IsInitialized())
			{
				envData.QuitGame();
			}
		}
		
		if (junctionCap != null)
		{
			junctionCap.SetActive(false);
			junctionCap = null;
		}
		// Clearing the size drops all pending doubling entries. Update then has nothing left to
		// send StartDoubling for.
		doublingBonusesQueueSize = 0;
		
		isRunning = false;
	}
	
	protected bool ExtendTutorialTrack(ref int tutorialBlockCounter)
	{
		// Checks branches from last to first and extends at most one branch per call. A branch
		// needs a block when it has none or when the player is within trackLenght of its furthest
		// end.
		for (int i = openBranches.Count - 1; i >= 0; --i)
		{
			StrawberryBranchData branchData = openBranches[i];
			NeverendingBlock<StrawberryWorld, StrawberryEnv, StrawberryBlockData> last = branchData.GetLastBlock();
			if (null == last || player.GetTrackPosition() > last.GetMaxEndTrackPosition() - trackLenght)
			{
				// If the branch's only block is also its first, tutorial building stops (returns
				// false) instead of pushing.
				if (null == last || last != branchData.GetFirstBlock())
				{
					PushBlock(0, tutorialBlock, tutorialBlock.data.GetTutorialLayerIndex(tutorialBlockCounter), branchData);
					tutorialBlockCounter = tutorialBlockCounter + 1;
					// The return value becomes buildingTutorial in Update. It turns false once
					// every tutorial layer has been pushed.
					return (tutorialBlockCounter < tutorialBlock.data.GetTutorialLayersCount());
				}
				else
				{
					return false;
				}
			}
		}
		
		return (tutorialBlockCounter < tutorialBlock.data.GetTutorialLayersCount());
	}

	protected override void SwitchEnvironmentOnBranch (StrawberryBranchData branch, StrawberryEnv environment)
	{
		// Looks up the environment data whose id matches. currentEnvData stays null if none does.
		branch.currentEnvData = null;
		foreach (ScriptableObject obj in environments)
		{
			StrawberryEnvData envData = (StrawberryEnvData)obj;
			if (envData.id == environment)
			{
				branch.currentEnvData = envData;
				break;
			}
		}
		
		base.SwitchEnvironmentOnBranch(branch, environment);
		
		// Runs after the base switch, so the timed bonuses barred in the new environment are added
		// to the branch's invalidFlags.
		foreach (StrawberryTrack.TimedBonus timedBonus in timedBonuses)
		{
			if (Array.IndexOf(timedBonus.invalidEnvironments, environment) > -1)
			{
				branch.invalidFlags |= timedBonus.GetAllBonusesMask();
			}
		}
	}

	protected void UpdateAmbientButterflies()
	{
		// The grid step is the average delta. Example: with a min of 120 and a max of 150, the
		// second spawn point is 135 + a random value from 120 up to 150, between 255 and 285.
		if (track.Length >= nextButterfliesTrackPos)
		{
			float trackPos = nextButterfliesTrackPos;
			++butterfliesCounter;
			nextButterfliesTrackPos = (butterfliesMinDelta + butterfliesMaxDelta) * 0.5f * butterfliesCounter +
										UnityEngine.Random.Range(butterfliesMinDelta, butterfliesMaxDelta);
			// In Trunk the spawn is skipped, but the schedule has already moved on, so that slot
			// is lost rather than delayed.
			if (openBranches[0].GetCurrentEnvironment() == StrawberryEnv.Trunk)
			{
				return;
			}
			
			// Picks a random lane offset from StrawberryCharacter.lainTrasversals.
			int lane = UnityEngine.Random.Range(0, 1000) % StrawberryCharacter.lainTrasversals.Length;
			Vector3 pos = Vector3.zero, forw = Vector3.zero;
			track.GetRootBranch().EvaluateAt(trackPos, StrawberryCharacter.lainTrasversals[lane], out pos, out forw); 

			RaycastHit raycastHit;
			// Casts from 10 units above, 20 units down, against butterfliesGround. On a hit the
			// butterflies sit on the surface, and forward is right × normal. For a flat ground
			// normal of up, this gives world forward (+z).
			if (Physics.Raycast(pos + Vector3.up * 10, Vector3.down, out raycastHit, 20, (int)butterfliesGround))
			{
				pos = raycastHit.point;
				forw = Vector3.Cross(Vector3.right, raycastHit.normal);
			}
			
			StrawberryPoolObject butterflies = (StrawberryPoolObject)Instantiate(StrawberryObjects.Butterflies);
			butterflies.transform.position = pos;
			butterflies.transform.LookAt(pos + forw);
			butterflies.gameObject.SendMessage("OnButterfliesPlaced", trackPos);
		}
	}
	
	protected void UpdateEnvChange()
	{
		// While the player is in an obstacle collision, no switch happens and the junction cap is
		// not moved.
		if (((StrawberryPlayer)player).HasCollidedWithObstacle())
		{
			return;
		}
		
		float now = TimeManager.Instance.MasterSource.TotalTime;
		if (now >= nextEnvChangeTime)
		{
			StrawberryBranchData branchData = openBranches[0];
			int id = (int)branchData.GetCurrentEnvironment();
			int newId = id;
			newId = (newId + UnityEngine.Random.Range(1, envCnt - 1)) % envCnt;
			// While air bonuses are pending or a Butterfly or Rainbow bonus is in the world, a
			// FruitMeadow pick is stepped forward, skipping the current id. Trunk is not excluded
			// here.
			if (showAirBonusesTrackLen > 0.0f || BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Butterfly) || BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Rainbow))
			{
				if (newId == (int)StrawberryEnv.FruitMeadow)
				{
					do
					{
						newId = (newId + 1) % envCnt;
					} while (newId == id);
				}
			}
			
			StrawberryEnvData prevEnvData = branchData.currentEnvData;
			SwitchEnvironmentOnBranch(branchData, (StrawberryEnv)newId);
			
			// The old environment closes its junction on the last block. The new one opens its
			// junction there and returns a cap object and the minimum track position the cap may
			// take.
			prevEnvData.PlaceJunctionEnd((StrawberryBlock)branchData.GetLastBlock());
			junctionCap = branchData.currentEnvData.PlaceJunctionBegin((StrawberryBlock)branchData.GetLastBlock(), out junctionCapMinTrackPos);
			
			prevEnvChangeTime = nextEnvChangeTime;
			// Anchored to startGameTime, so each switch time is start + average × count + jitter.
			nextEnvChangeTime = startGameTime + (envChangeTimeMin + envChangeTimeMax) * 0.5f * (++envChangeCounter) +
								UnityEngine.Random.Range(envChangeTimeMin, envChangeTimeMax);
		}
		
		if (junctionCap != null)
		{
			// Within one second after a switch or before the next one, alpha is eased instead of
			// staying at 1. This changes how far ahead of the player the cap sits.
			float timePassed = now - prevEnvChangeTime;
			float timeLeft = nextEnvChangeTime - now;
			float alpha = 1.0f;
			float blendTime = 1.0f;
			if (timePassed < blendTime)
			{
				alpha = DALTETEC.Math.DALTETECEasing.EaseNone(Mathf.Max(timePassed, 0.0f), 1.5f, -0.5f, blendTime);
			}
			else if (timeLeft < blendTime)
			{
				alpha = DALTETEC.Math.DALTETECEasing.EaseNone(Mathf.Max(timeLeft, 0.0f), 1.5f, -0.5f, blendTime);
			}
			
			Vector3 pos = Vector3.zero, forw = Vector3.zero;
			// The cap follows the player at junctionCapDistance × alpha ahead, on the centre lane.
			// It never goes behind junctionCapMinTrackPos.
			track.GetRootBranch().EvaluateAt(Mathf.Max(junctionCapMinTrackPos, player.GetTrackPosition() + junctionCapDistance * alpha), 0.0f, out pos, out forw);
			junctionCap.transform.position = pos;
			junctionCap.transform.LookAt(pos + forw, Vector3.up);
		}
	}
	
	protected void UpdateTimedBonuses()
	{
		float now = TimeManager.Instance.MasterSource.TotalTime;
		foreach (StrawberryTrack.TimedBonus timedBonus in timedBonuses)
		{
			timedBonus.Update(startGameTime, now);
		}
	}
	
	/// <summary>
	/// Appends to the shared buffers, starting at bufferIndex. Only active, non-air bonuses of the
	/// given type whose track position is in [begin, end) are kept. When the buffers fill up, both
	/// are doubled in size.
	/// </summary>
	protected void FillDoublingBonuses(StrawberryBlock block, StrawberryBonus.Type bonusesType, float trackPosBegin, float trackPosEnd, ref int bufferIndex)
	{
		StrawberryBonus[] bonuses = block.GetBonuses();
		foreach (StrawberryBonus bonus in bonuses)
		{
			if (false == bonus.gameObject.activeInHierarchy || bonus.type != bonusesType || bonus.IsAirBonus())
			{
				continue;
			}
			
			float trackPos = bonus.GetTrackPosition();
			if (trackPos >= trackPosBegin && trackPos < trackPosEnd)
			{
				if (bufferIndex == doublingBonusesBuffer.Length)
				{
					Array.Resize(ref doublingBonusesTrackDist, bufferIndex * 2);
					Array.Resize(ref doublingBonusesBuffer, bufferIndex * 2);
				}
				doublingBonusesTrackDist[bufferIndex] = trackPos;
				doublingBonusesBuffer[bufferIndex] = bonus;
				++bufferIndex; 
			}
		}
	}
	
	protected void EnqueueDoublingBonuses(int bufferCount, float propagationSpeedMult)
	{
		if (0 == bufferCount)
		{
			return;
		}
		
		float currentTrackPos = player.GetTrackPosition();
		float playerSpeed = ((StrawberryPlayer)player).GetSpeed();
		// Sorts the first bufferCount bonuses by track position, so index 0 is the nearest one.
		Array.Sort(doublingBonusesTrackDist, doublingBonusesBuffer, 0, bufferCount);
		float firstBonusTrackPos = doublingBonusesTrackDist[0];
		// time0 is the estimated time the player reaches the first bonus, minus one second.
		// Example: at speed 20 with the bonus 40 ahead, time0 = now + 1.
		float time0 = TimeManager.time - 1.0f + (firstBonusTrackPos - currentTrackPos) / playerSpeed;
		
		int addIndex = 0;
		// The queue is kept ordered by time. The new run of entries goes before the first queued
		// entry that is later than time0.
		while (addIndex < doublingBonusesQueueSize)
		{
			if (doublingBonusesQueue[addIndex].Second > time0)
			{
				break;
			}
			
			++addIndex;
		}
		
		int newSize = addIndex;
		if (doublingBonusesQueueSize + bufferCount > doublingBonusesQueue.Length)
		{
			Array.Resize(ref doublingBonusesQueue, doublingBonusesQueueSize + bufferCount);
		}
		// Moves the entries from the insertion point onward up by bufferCount, copying from the
		// end so nothing is overwritten.
		if (newSize < doublingBonusesQueueSize)
		{
			int remainingBonuses = doublingBonusesQueueSize - newSize;
			for (int i = 1; i <= remainingBonuses; ++i)
			{
				doublingBonusesQueue[doublingBonusesQueueSize + bufferCount - i] = doublingBonusesQueue[doublingBonusesQueueSize - i];
			}
		}
		doublingBonusesQueueSize += bufferCount;
		
		// Doubling moves along the bonuses at propagationSpeedMult × player speed. Example: at
		// speed 20 and a multiplier of 1.2 (24 per second), a bonus 48 past the first starts two
		// seconds after it.
		float dtPerUnit = 1.0f / (playerSpeed * propagationSpeedMult);
		
		for (int i = 0; i < bufferCount; ++i)
		{
			doublingBonusesQueue[newSize + i] = new Tuple<StrawberryBonus, float>(doublingBonusesBuffer[i], time0 + (doublingBonusesTrackDist[i] - firstBonusTrackPos) * dtPerUnit);
		}
	}
	
	protected void StartDoublingBonuses(StrawberryBonus.Type bonusesType, float trackLen, ref float counterTrackLen)
	{
		float trackPos = StrawberryGame.Instance.player.GetTrackPosition();
		StrawberryBlock block = (StrawberryBlock)openBranches[0].GetFirstBlock();
		// The length is counted from the start of the root branch's first block, so the part
		// already behind the player is added. Example: a length of 100 with the player 15 into a
		// block gives 115. With 50-long blocks it drops to 65, then 15, then -35, and the walk
		// stops after the third block.
		counterTrackLen = trackLen + (trackPos - block.GetBeginTrackPosition());
		int bufferIndex = 0;
		
		while (block != null)
		{
			float blockMaxEnd = block.GetEndTrackPosition(0);
			FillDoublingBonuses(block, bonusesType, trackPos, blockMaxEnd, ref bufferIndex);
			
			counterTrackLen -= (blockMaxEnd - block.GetBeginTrackPosition());
			block = (counterTrackLen <= 0.0f) ? null : (StrawberryBlock)block.nextBlocksInBranch[0];
		}
		
		// Coins spread at 1.05× the player's speed and other types at 1.2×. Update uses the same
		// multipliers for blocks built later.
		EnqueueDoublingBonuses(bufferIndex, (bonusesType == StrawberryBonus.Type.Coin) ? 1.05f : 1.2f);
		
		// Any remaining positive length is consumed by Update as new blocks are built.
		counterTrackLen = Mathf.Max(0.0f, counterTrackLen);
	}
	
	protected StrawberryBonus FindNearestBonusToPlayer(StrawberryBonus.Type type, StrawberryBlock newBlock)
	{
		StrawberryBonus[] bonuses = newBlock.GetBonuses();
		int index = -1;
		int i = 0;
		float nearestTrackPos = float.MaxValue;
		float trackPos;
		foreach (StrawberryBonus bonus in bonuses)
		{
			if (bonus.gameObject.activeInHierarchy && bonus.type == type && false == bonus.IsAirBonus())
			{
				trackPos = bonus.GetTrackPosition();
				
				// Only bonuses at or ahead of the player count. The strict less-than keeps the
				// first of several bonuses at the same position.
				if (trackPos >= player.GetTrackPosition() && trackPos < nearestTrackPos)
				{
					index = i;
					nearestTrackPos = trackPos;
				}
			}
			++i;
		}
		
		return (index > -1) ? bonuses[index] : null;
	}

	#region Unity callbacks
	void Start()
	{
		// The environment count is taken from the enum's names and is used as the modulus for
		// picking environments.
		envCnt = Enum.GetNames(typeof(StrawberryEnv)).Length;
		if (UIPreloader.isHighQuality)
		{
			UnityEngine.Debug.Log("Extending track 2 blocks");
			// High-quality mode lengthens the built-ahead track by 40 and pushes the camera's far
			// clip plane out by 20.
			trackLenght += 40.0f;
			StrawberryGame.Instance.playerCamera.camera.farClipPlane += 20.0f;
		}
		Initialize(0);
		tutorialBlock = ((StrawberryBlocksSet)blocks[0]).GetTutorialBlock();
	}

	void Update()
	{	
		if (isRunning)
		{
			if (playerPuppy != null && playerPuppy.gameObject.activeInHierarchy)
			{
				if (nearestCoinToPlayer != null)
				{
					// The tracked coin is dropped once it is deactivated or the player reaches it.
					// A new search then walks forward from the active block until a block yields a
					// coin.
					if (!nearestCoinToPlayer.gameObject.activeInHierarchy || player.GetTrackPosition() >= nearestCoinToPlayer.GetTrackPosition())
					{
						nearestCoinToPlayer = null;
					}
				}
				if (null == nearestCoinToPlayer)
				{
					StrawberryBlock block = (StrawberryBlock)player.GetActiveBlock();
					while (block != null && null == nearestCoinToPlayer)
					{
						nearestCoinToPlayer = FindNearestBonusToPlayer(StrawberryBonus.Type.Coin, block);
						if (nearestCoinToPlayer != null)
						{
							prevPlayerDistFromCoin = (nearestCoinToPlayer.GetTrackPosition() - player.GetTrackPosition());
						}
						block = (StrawberryBlock)block.nextBlocksInBranch[0];
					}
				}
			}
			
			ClearBranches();
			
			if (buildingTutorial)
			{
				buildingTutorial = ExtendTutorialTrack(ref tutorialBlockCounter);
			}
			
			// ExtendTrack is called only after the tutorial is built. Everything below runs only
			// when it adds a block, and it reads that block from newBlocks[0].
			if (!buildingTutorial && ExtendTrack(newBlocks) > 0)
			{
				StrawberryBranchData root = openBranches[0];
				StrawberryBlock newBlock = (StrawberryBlock)newBlocks[0];

				// Update consumes the skip and the stretch in whole block lengths, as
				// ShowAirBonuses does. The start stripes go down only when the previous block was
				// not in the stretch.
				bool isAirBonus = (showAirBonusesTrackLen > 0.0f);
				if (isAirBonus)
				{
					float blockAlphaLen = newBlock.GetEndTrackPosition(0) - newBlock.GetBeginTrackPosition();
					if (showAirBonusesSkipLen <= 0.0f)
					{
						if (!wasShowingAirBonuses)
						{
							Vector3 pos = Vector3.zero;
							Quaternion rot = Quaternion.identity;
							newBlock.prevBlockInBranch.GetAnchor(0, out pos, out rot);
							BonusesManager.Instance.PlaceButterflyStripesAtStart(pos, rot);
						}
							
						newBlock.ShowAirBonuses();
						showAirBonusesTrackLen -= blockAlphaLen;
					}
					else
					{
						showAirBonusesSkipLen -= blockAlphaLen;
					}
					// Any block inside the air-bonus stretch sets wantedFlags to Relax, and so does
					// the block where it ends.
					root.wantedFlags = (int)StrawberryBlockFlags.Relax;
				}
				
				// The first new block after the stretch ends gets end stripes, anchored at the
				// block before the last one in the root branch.
				if (wasShowingAirBonuses && !isAirBonus)
				{
					root.wantedFlags = (int)StrawberryBlockFlags.Relax;
					Vector3 pos = Vector3.zero;
					Quaternion rot = Quaternion.identity;
					root.GetLastBlock().prevBlockInBranch.GetAnchor(0, out pos, out rot);
					BonusesManager.Instance.PlaceButterflyStripesAtEnd(pos, rot);
				}
				wasShowingAirBonuses = isAirBonus;
				
				if (beginningTrackLen > 0.0f)
				{
					float blockAlphaLen = newBlock.GetEndTrackPosition(0) - newBlock.GetBeginTrackPosition();
					beginningTrackLen -= blockAlphaLen;
					newBlock.HideBonuses();
					// wantedFlags stays Relax until the opening length is used up, then is cleared
					// to 0.
					root.wantedFlags = (beginningTrackLen > 0.0f) ? (int)StrawberryBlockFlags.Relax : 0;
				}
				
				if (playerPuppy != null && playerPuppy.gameObject.activeInHierarchy && null == nearestCoinToPlayer)
				{
					nearestCoinToPlayer = FindNearestBonusToPlayer(StrawberryBonus.Type.Coin, newBlock);
					if (nearestCoinToPlayer != null)
					{
						prevPlayerDistFromCoin = (nearestCoinToPlayer.GetTrackPosition() - player.GetTrackPosition());
					}
				}

				int specialBlockFlag = (int)StrawberryBlockFlags.Cheat;
				int rainbowFlag = (int)StrawberryBlockFlags.Rainbow;
				int newBlockFlags = newBlocks[0].GetActiveCofiguration().flags;
				// A Cheat block bars further Cheat blocks. The counter is decremented below on
				// this same call, so Cheat is marked invalid over six block additions counting
				// this one.
				if (specialBlockFlag == (newBlockFlags & specialBlockFlag))
				{
					disableX2BonusBlocksCounter = 6;
				}
				
				// While any of these hold, every timed bonus flag is marked invalid for the next
				// block.
				bool cantShowTimedBonuses = (tutorialActive || isAirBonus || ((StrawberryPlayer)player).IsWateringCanActive() || ((StrawberryBlock)player.GetActiveBlock()).HasAirBonuses() || BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Butterfly) || BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.DoubleFruits) || BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.WateringCan));
				foreach (StrawberryTrack.TimedBonus timedBonus in timedBonuses)
				{
					timedBonus.OnNewBlock(newBlockFlags);
					if (cantShowTimedBonuses || false == timedBonus.CanShowBonus(root.GetCurrentEnvironment()))
					{
						root.invalidFlags |= timedBonus.GetAllBonusesMask();
					}
					else
					{
						// Marks all but one randomly chosen flag invalid, so at most that one
						// timed bonus stays allowed. Example: with flags 1, 2 and 4, dropping 2
						// marks 5 invalid.
						root.invalidFlags |= timedBonus.GetAllBonusesMaskExceptRandomOne();
					}
				}
				
				if (rainbowFlag == (newBlockFlags & rainbowFlag))
				{
					// The number of Relax blocks is the Rainbow boost value divided by 20,
					// rounded. Example: 100 gives 5.
					rainbowRelaxBlocksCounter = Mathf.RoundToInt(StrawberryBoostsManager.Instance.GetBoostValue(StrawberryBonus.Type.Rainbow) / 20.0f);
				}
				bool rainbowBonusIsInWorld = BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Rainbow);
				// A butterfly in the world forces Relax without using up the counter. A rainbow in
				// the world forces Relax only while the counter is above zero, and uses one each
				// block.
				if (BonusesManager.Instance.IsInWorld(StrawberryBonus.Type.Butterfly) || (rainbowBonusIsInWorld && rainbowRelaxBlocksCounter > 0))
				{
					if (rainbowBonusIsInWorld)
					{
						--rainbowRelaxBlocksCounter;
					}
					root.wantedFlags = (int)StrawberryBlockFlags.Relax;
				}

				if (disableX2BonusBlocksCounter > 0)
				{
					--disableX2BonusBlocksCounter;
					root.invalidFlags |= specialBlockFlag;
				}
				
				// Each new block during a doubling stretch adds its bonuses ahead of the player to
				// the queue and uses up its own length. The remainder is clamped at zero.
				if (fruitsDoublingTrackLen > 0.0f)
				{
					int bufferIndex = 0;
					float blockTrackBegin = newBlock.GetBeginTrackPosition();
					float blockMaxEnd = newBlock.GetEndTrackPosition(0);
					float currentTrackPos = player.GetTrackPosition();
					FillDoublingBonuses(newBlock, StrawberryBonus.Type.Fruit, currentTrackPos, blockMaxEnd, ref bufferIndex);
					EnqueueDoublingBonuses(bufferIndex, 1.2f);
					fruitsDoublingTrackLen -= (blockMaxEnd - blockTrackBegin);
					fruitsDoublingTrackLen = Mathf.Max(0.0f, fruitsDoublingTrackLen);
				}

				if (coinsDoublingTrackLen > 0.0f)
				{
					int bufferIndex = 0;
					float blockTrackBegin = newBlock.GetBeginTrackPosition();
					float blockMaxEnd = newBlock.GetEndTrackPosition(0);
					float currentTrackPos = player.GetTrackPosition();
					FillDoublingBonuses(newBlock, StrawberryBonus.Type.Coin, currentTrackPos, blockMaxEnd, ref bufferIndex);
					EnqueueDoublingBonuses(bufferIndex, 1.05f);
					coinsDoublingTrackLen -= (blockMaxEnd - blockTrackBegin);
					coinsDoublingTrackLen = Mathf.Max(0.0f, coinsDoublingTrackLen);
				}
			}

			if (!buildingTutorial)
			{
				UpdateEnvChange();
			}
			
			UpdateAmbientButterflies();
			
			if (!buildingTutorial)
			{
				UpdateTimedBonuses();
				
				// The puppy can trigger only when no coin doubling is running, a coin is tracked,
				// and its cooldown time has come.
				if (playerPuppy != null && coinsDoublingTrackLen <= 0.0f && nearestCoinToPlayer != null && TimeManager.time >= playerPuppy.GetNextDoublingTime())
				{
					float distFromCoin = nearestCoinToPlayer.GetTrackPosition() - player.GetTrackPosition();
					float triggerPos = StrawberryDataLoader.Instance.puppyData.activationDistance * ((StrawberryPlayer)player).GetSpeedFactor();
					// Fires only on the frame the distance crosses from above to at or below the
					// trigger distance. The trigger distance is the puppy's activation distance
					// scaled by the player's speed factor.
					if (prevPlayerDistFromCoin > triggerPos && distFromCoin <= triggerPos)
					{
						playerPuppy.IncrementNextDoublingTime();
						playerPuppy.gameObject.SendMessage("OnPuppyBark");
						// The doubling length covers the distance to the coin plus the puppy's
						// doubling length.
						StartDoublingBonuses(StrawberryBonus.Type.Coin, distFromCoin + StrawberryDataLoader.Instance.puppyData.doublingLength, ref coinsDoublingTrackLen);
					}
					prevPlayerDistFromCoin = distFromCoin;
				}
			}
		}
		
		// Runs even when no run is active, so entries already queued still fire. It takes due
		// entries from the front in time order and then moves the rest down.
		if (doublingBonusesQueueSize > 0)
		{
			float now = TimeManager.Instance.MasterSource.TotalTime;
			int i = 0;
			while (i < doublingBonusesQueueSize && now >= doublingBonusesQueue[i].Second)
			{
				StrawberryPoolObject bonusInstance = doublingBonusesQueue[i++].First.GetBonusInstance();
				if (bonusInstance != null)
				{
					bonusInstance.gameObject.SendMessage("StartDoubling");
				}
			}
			if (i > 0)
			{
				doublingBonusesQueueSize -= i;
				for (int j = 0; j < doublingBonusesQueueSize; ++j)
				{
					doublingBonusesQueue[j] = doublingBonusesQueue[j + i];
				}
			}
		}
	}
	#endregion
	
	/// <summary>
	/// -1 means no run has ended yet. QuitGame sets it to the root environment id.
	/// </summary>
	protected int lastEnvOnQuit = -1;
	
	[Serializable]
	public class TimedBonus
	{
		public StrawberryBlockFlags[]		bonusFlags;
		public StrawberryEnv[]				invalidEnvironments;
		public float						showTimeMin;
		public float						showTimeMax;
		public int							maxCount;
		private float						nextShowTime;
		private int							counter;
		private int							shownCounter;
		
		public void Initialize(float startGameTime)
		{
			nextShowTime = startGameTime + UnityEngine.Random.Range(showTimeMin, showTimeMax);
			counter = 0;
			shownCounter = 0;
		}
		
		public void Reset(float startGameTime)
		{
			// A save-me resume keeps the counters and redraws only the next time on the same grid.
			// Reset does not increment counter.
			nextShowTime = startGameTime + (showTimeMin + showTimeMax) * 0.5f * counter + UnityEngine.Random.Range(showTimeMin, showTimeMax);
		}
		
		public void Update(float startGameTime, float now)
		{
			if (now >= nextShowTime)
			{
				// The next time is start + average × (counter + 1) + jitter. Example: with 10 to
				// 20, the second due time is start + 15 + a value between 10 and 20.
				nextShowTime = startGameTime + (showTimeMin + showTimeMax) * 0.5f * (++counter) + UnityEngine.Random.Range(showTimeMin, showTimeMax);
			}
		}
		
		public void OnNewBlock(int newBlockFlags)
		{
			int anyBonusFlags = 0;
			foreach (StrawberryBlockFlags flag in bonusFlags)
			{
				anyBonusFlags |= (int)flag;
			}
			// Counts one appearance when the new block has any of this bonus's flags.
			if ((newBlockFlags & anyBonusFlags) != 0)
			{
				++shownCounter;
			}
		}
		
		public int GetAllBonusesMask()
		{
			int mask = 0;
			foreach (StrawberryBlockFlags flag in bonusFlags)
			{
				mask |= (int)flag;
			}
			return mask;
		}
		
		public int GetAllBonusesMaskExceptRandomOne()
		{
			int mask = 0;
			foreach (StrawberryBlockFlags flag in bonusFlags)
			{
				mask |= (int)flag;
			}
			// The random index is Random.Range(0, 1000) modulo the flag count. This throws if
			// bonusFlags is empty.
			mask &= ~(int)bonusFlags[UnityEngine.Random.Range(0, 1000) % bonusFlags.Length];
			return mask;
		}
		
		public bool CanShowBonus(StrawberryEnv currentEnvironment)
		{
			// The bonus can be shown only if fewer than maxCount have been shown, more schedule
			// times have come due than bonuses shown, and the environment is not in the invalid
			// list.
			return !(shownCounter >= maxCount || counter <= shownCounter || 
				Array.IndexOf(invalidEnvironments, currentEnvironment) > -1);
		}
	}
}
