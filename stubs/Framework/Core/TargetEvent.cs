// Replacement for the outside framework: an event whose targets are (GameObject, method name) pairs, called SendMessage-style.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TargetEvent
{
	[Serializable]
	public class Target
	{
		public GameObject target;
		public string method;
	}

	public List<Target> targets = new List<Target>();

	public void AddTarget(GameObject target, string method)
	{
		foreach (Target t in targets)
		{
			if (t.target == target && t.method == method)
				return;
		}
		Target entry = new Target();
		entry.target = target;
		entry.method = method;
		targets.Add(entry);
	}

	public void RemoveTarget(GameObject target)
	{
		targets.RemoveAll(delegate(Target t) { return t.target == target; });
	}

	public void Send(object argument)
	{
		// A copy, so that a target may add or remove targets while it is called.
		foreach (Target t in targets.ToArray())
		{
			if (t.target != null)
				t.target.SendMessage(t.method, argument, SendMessageOptions.DontRequireReceiver);
		}
	}
}
