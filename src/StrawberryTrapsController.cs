// Chooses which of its traps a block shows: when the block is set up, one of the child traps at random; the rest stay hidden until the block is reused.
using UnityEngine;

[AddComponentMenu("TorroVex/Obstacles/StrawberryTrapsController")]
public class StrawberryTrapsController : MonoBehaviour
{
	protected StrawberryTrap[] traps;

	/// <summary>
	/// Called by StrawberryBlock when the block is recycled: every trap is hidden.
	/// </summary>
	public void ResetTrapController()
	{
		foreach (StrawberryTrap trap in GetTraps())
			trap.gameObject.SetActive(false);
	}

	/// <summary>
	/// Called by StrawberryBlock once its configuration is set up, when this controller is shown.
	/// </summary>
	public void AfterSetupBlockNode()
	{
		StrawberryTrap[] all = GetTraps();
		if (all.Length == 0)
			return;

		foreach (StrawberryTrap trap in all)
			trap.gameObject.SetActive(false);
		all[Random.Range(0, all.Length)].gameObject.SetActive(true);
	}

	// The block may reset a controller that sits in a hidden layer and has not woken yet.
	protected StrawberryTrap[] GetTraps()
	{
		if (null == traps)
			traps = gameObject.GetComponentsInChildren<StrawberryTrap>(true);
		return traps;
	}
}
