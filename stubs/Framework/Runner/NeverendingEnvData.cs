// Replacement for the outside framework: an environment's data asset.
using UnityEngine;

public class NeverendingEnvData<TEnv, TObjects> : ScriptableObject
{
	public TEnv id;
	
	protected bool initialized;
	
	
	
	public bool IsInitialized()
	{
		return initialized;
	}
	
	
	
	public virtual void Setup()
	{
		initialized = true;
	}
	
	
	
	public virtual void Destroy()
	{
		initialized = false;
	}
}
