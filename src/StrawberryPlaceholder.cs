/*
 * Placeholder that exposes its pooled instance as a StrawberryPoolObject, and in the editor draws
 * a sphere gizmo of radius 0.3 at localPosition taken into world space.
 */
using UnityEngine;
using SBS.Neverending;
using TorroVex;

[AddComponentMenu("TorroVex/Neverending/StrawberryPlaceholder")]
public class StrawberryPlaceholder : NeverendingPlaceholder<StrawberryWorld,StrawberryEnv,StrawberryBlockData,StrawberryBranchData,StrawberryObjects>
{
	public StrawberryPoolObject GetInstance() { return (StrawberryPoolObject)instance; }
	


	private void OnDrawGizmos()
	{
		Gizmos.DrawSphere(transform.TransformPoint(localPosition), 0.3f);
	}
}
