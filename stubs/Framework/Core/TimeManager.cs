// Replacement for the outside framework: the game clock's owner; advances MasterSource each frame and sets the physics step from it (zero while paused or stopped).
using UnityEngine;

public class TimeManager : Manager<TimeManager>
{
	protected TimeSource masterSource = new TimeSource();
	protected float baseFixedDeltaTime = 0.02f;

	public TimeSource MasterSource
	{
		get { return masterSource; }
	}

	// The game clock, the same as MasterSource.TotalTime.
	public static float time
	{
		get
		{
			TimeManager manager = Get();
			return null == manager ? Time.time : manager.masterSource.TotalTime;
		}
	}

	new void Awake()
	{
		base.Awake();
		if (Time.fixedDeltaTime > float.Epsilon)
			baseFixedDeltaTime = Time.fixedDeltaTime;
	}

	void Update()
	{
		masterSource.Advance(Time.deltaTime);
		// src reads a zero fixed step as "physics paused".
		Time.fixedDeltaTime = masterSource.IsPaused ? 0.0f : baseFixedDeltaTime * masterSource.TimeMultiplier;
	}

	void OnDestroy()
	{
		Time.fixedDeltaTime = baseFixedDeltaTime;
	}
}
