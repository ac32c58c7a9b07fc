// The bonus visuals' manager: keeps every enabled StrawberryBonusGfx and moves them each frame (float, spin, rise, doubling bounce).
using UnityEngine;
using DALTETEC.Core;

[AddComponentMenu("TorroVex/Managers/BonusesGfxManager")]
public class BonusesGfxManager : Manager<BonusesGfxManager>
{
	/// <summary>
	/// Up-and-down float: angular frequency (radians per second) and height.
	/// </summary>
	public float floatingFrequency = 3.0f;
	public float floatingAmplitude = 0.1f;

	/// <summary>
	/// Spin while floating, in degrees per second.
	/// </summary>
	public float angularVelocity = 90.0f;

	/// <summary>
	/// A taken bonus rises for goingUpDuration seconds, turning goingUpAngularVelocity degrees and
	/// moving by goingUpLinearSpeed (per axis, scaling its random direction).
	/// </summary>
	public float goingUpAngularVelocity = 360.0f;
	public float goingUpDuration = 0.6f;
	public Vector3 goingUpLinearSpeed = new Vector3(1.5f, 3.0f, 1.5f);

	/// <summary>
	/// Each placed visual is moved up to randomDeltaPosition on the ground plane and tilted up to
	/// randomDeltaRotation degrees, so rows of bonuses do not look aligned.
	/// </summary>
	public float randomDeltaPosition = 0.15f;
	public float randomDeltaRotation = 15.0f;

	protected IntrusiveList<StrawberryBonusGfx> bonusesGfx = new IntrusiveList<StrawberryBonusGfx>();

	public static BonusesGfxManager Instance { get { return Manager<BonusesGfxManager>.Get(); } }

	public void AddBonusGfx(StrawberryBonusGfx bonusGfx)
	{
		bonusesGfx.Add(bonusGfx);
	}

	public void RemoveBonusGfx(StrawberryBonusGfx bonusGfx)
	{
		bonusesGfx.Remove(bonusGfx);
	}

	void Update()
	{
		StrawberryBonusGfx.GfxData data;
		data.frequency = floatingFrequency;
		data.amplitude = floatingAmplitude;
		data.angularVelocity = angularVelocity;
		data.goingUpAngularVelocity = goingUpAngularVelocity;
		data.goingUpDuration = goingUpDuration;

		// A visual may free itself (and leave the list) while it is updated.
		foreach (StrawberryBonusGfx bonusGfx in bonusesGfx)
			bonusGfx.UpdateTransform(data);
	}
}
