// Replacement for the outside framework: a clock advanced by its owner each frame; it stops while paused and runs scaled by TimeMultiplier, which the slow-motion steps move.
using System.Collections.Generic;

public class TimeSource
{
	protected struct SloMoStep
	{
		public float target;
		public float duration;
	}

	protected float totalTime;
	protected float deltaTime;
	protected bool isPaused;
	protected float timeMultiplier = 1.0f;

	protected bool sloMoActive;
	protected float sloMoFrom;
	protected SloMoStep sloMoStep;
	protected float sloMoTime;
	protected List<SloMoStep> sloMoQueue = new List<SloMoStep>();

	public float TotalTime
	{
		get { return totalTime; }
	}

	public float DeltaTime
	{
		get { return deltaTime; }
	}

	public bool IsPaused
	{
		get { return isPaused; }
	}

	public float TimeMultiplier
	{
		get { return timeMultiplier; }
		set { timeMultiplier = value; }
	}

	public void Pause()
	{
		isPaused = true;
		deltaTime = 0.0f;
	}

	public void Resume()
	{
		isPaused = false;
	}

	// Moves TimeMultiplier from its current value to target in duration seconds (of unscaled time); drops the queued steps.
	public void PlaySloMo(float target, float duration)
	{
		sloMoQueue.Clear();
		StartSloMo(target, duration);
	}

	// The same, after the steps already playing or queued.
	public void QueueSloMo(float target, float duration)
	{
		if (sloMoActive)
		{
			SloMoStep step = new SloMoStep();
			step.target = target;
			step.duration = duration;
			sloMoQueue.Add(step);
		}
		else
			StartSloMo(target, duration);
	}

	// Stops the steps; TimeMultiplier keeps its current value.
	public void StopSloMo()
	{
		sloMoQueue.Clear();
		sloMoActive = false;
	}

	public void Advance(float unscaledDeltaTime)
	{
		if (isPaused)
		{
			deltaTime = 0.0f;
			return;
		}
		UpdateSloMo(unscaledDeltaTime);
		deltaTime = unscaledDeltaTime * timeMultiplier;
		totalTime += deltaTime;
	}

	protected void StartSloMo(float target, float duration)
	{
		sloMoActive = true;
		sloMoFrom = timeMultiplier;
		sloMoStep.target = target;
		sloMoStep.duration = duration;
		sloMoTime = 0.0f;
		if (duration <= 0.0f)
			timeMultiplier = target;
	}

	protected void UpdateSloMo(float dt)
	{
		if (!sloMoActive)
			return;
		sloMoTime += dt;
		if (sloMoTime >= sloMoStep.duration)
		{
			timeMultiplier = sloMoStep.target;
			if (sloMoQueue.Count > 0)
			{
				SloMoStep next = sloMoQueue[0];
				sloMoQueue.RemoveAt(0);
				StartSloMo(next.target, next.duration);
			}
			else
				sloMoActive = false;
		}
		else
			timeMultiplier = sloMoFrom + (sloMoStep.target - sloMoFrom) * (sloMoTime / sloMoStep.duration);
	}
}
