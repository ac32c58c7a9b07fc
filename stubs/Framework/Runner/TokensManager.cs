// Replacement for the outside framework: the track geometry (tokens, branches, the track) and the manager that finds the token under a point.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every token of the built track. GetToken finds the token nearest to a point and where the
/// point lies on it.
/// </summary>
public class TokensManager
{
	public struct TokenHit
	{
		public TrackToken token;
		
		/// <summary>
		/// Distance along the token from its begin.
		/// </summary>
		public float longitudinal;
		
		/// <summary>
		/// Lateral offset in half widths: -1 is the left border, 1 the right one.
		/// </summary>
		public float trasversal;
		
		/// <summary>
		/// The point on the track at longitudinal and trasversal.
		/// </summary>
		public Vector3 position;
		
		public Vector3 tangent;
	}
	
	
	
	protected static TokensManager instance;
	
	protected List<TrackToken> tokens = new List<TrackToken>();
	
	
	
	public static TokensManager Instance
	{
		get
		{
			if (null == instance)
			{
				instance = new TokensManager();
			}
			
			return instance;
		}
	}
	
	
	
	public void AddToken(TrackToken token)
	{
		tokens.Add(token);
	}
	
	
	
	public void RemoveToken(TrackToken token)
	{
		tokens.Remove(token);
	}
	
	
	
	/// <summary>
	/// Fills hit with the token nearest to position; false when there is none.
	/// </summary>
	public bool GetToken(Vector3 position, ref TokenHit hit)
	{
		float bestSqrDistance = float.MaxValue;
		
		TrackToken best = null;
		
		for (int i = tokens.Count - 1; i >= 0; --i)
		{
			TrackToken token = tokens[i];
			
			// Tokens whose block was destroyed with its scene are dropped.
			if (null == token.owner)
			{
				tokens.RemoveAt(i);
				continue;
			}
			
			float sqrDistance = token.GetSqrDistance(position);
			
			if (sqrDistance < bestSqrDistance)
			{
				bestSqrDistance = sqrDistance;
				best = token;
			}
		}
		
		if (null == best)
		{
			return false;
		}
		
		hit.token = best;
		hit.longitudinal = best.GetLongitudinal(position);
		hit.trasversal = best.GetTrasversal(position);
		best.EvaluateAt(hit.longitudinal, hit.trasversal, out hit.position, out hit.tangent);
		
		return true;
	}
}



/// <summary>
/// One straight piece of track, from begin to end, width wide, starting at beginTrackPosition on its
/// branch.
/// </summary>
public class TrackToken
{
	public TrackBranch TrackBranch;
	
	public Component owner;
	
	public float width;
	
	public float beginTrackPosition;
	
	public Vector3 begin;
	
	public Vector3 end;
	
	
	
	public TrackToken(Component owner, Vector3 begin, Vector3 end, float width, float beginTrackPosition)
	{
		this.owner = owner;
		this.begin = begin;
		this.end = end;
		this.width = width;
		this.beginTrackPosition = beginTrackPosition;
	}
	
	
	
	public float Length
	{
		get
		{
			return Vector3.Distance(begin, end);
		}
	}
	
	
	
	public Vector3 Tangent
	{
		get
		{
			Vector3 dir = end - begin;
			
			return (dir.sqrMagnitude > 0.0f) ? dir.normalized : Vector3.forward;
		}
	}
	
	
	
	/// <summary>
	/// Positions past either end continue along the token's tangent.
	/// </summary>
	public void EvaluateAt(float longitudinal, float trasversal, out Vector3 position, out Vector3 tangent)
	{
		tangent = Tangent;
		
		Vector3 right = Vector3.Cross(Vector3.up, tangent).normalized;
		
		position = begin + tangent * longitudinal + right * (trasversal * width * 0.5f);
	}
	
	
	
	public float GetLongitudinal(Vector3 point)
	{
		return Mathf.Clamp(Vector3.Dot(point - begin, Tangent), 0.0f, Length);
	}
	
	
	
	public float GetTrasversal(Vector3 point)
	{
		Vector3 right = Vector3.Cross(Vector3.up, Tangent).normalized;
		
		return Vector3.Dot(point - begin, right) * 2.0f / width;
	}
	
	
	
	public float GetSqrDistance(Vector3 point)
	{
		Vector3 nearest = begin + Tangent * GetLongitudinal(point);
		
		return (point - nearest).sqrMagnitude;
	}
}



/// <summary>
/// The tokens of one branch in track order; a track position is the distance run along the branch.
/// </summary>
public class TrackBranch
{
	protected List<TrackToken> tokens = new List<TrackToken>();
	
	
	
	public float Length
	{
		get
		{
			if (0 == tokens.Count)
			{
				return 0.0f;
			}
			
			TrackToken last = tokens[tokens.Count - 1];
			
			return last.beginTrackPosition + last.Length;
		}
	}
	
	
	
	public void AddToken(TrackToken token)
	{
		token.TrackBranch = this;
		
		tokens.Add(token);
	}
	
	
	
	public void RemoveToken(TrackToken token)
	{
		tokens.Remove(token);
	}
	
	
	
	public float GetTrackPosition(TrackToken token, float longitudinal)
	{
		return token.beginTrackPosition + longitudinal;
	}
	
	
	
	public void EvaluateAt(float trackPos, float trasversal, out Vector3 position, out Vector3 tangent)
	{
		if (0 == tokens.Count)
		{
			position = Vector3.zero;
			tangent = Vector3.forward;
			return;
		}
		
		// The last token that begins at or before trackPos; the first one for positions before it.
		TrackToken token = tokens[0];
		
		foreach (TrackToken t in tokens)
		{
			if (t.beginTrackPosition <= trackPos)
			{
				token = t;
			}
		}
		
		token.EvaluateAt(trackPos - token.beginTrackPosition, trasversal, out position, out tangent);
	}
}



/// <summary>
/// The track built for the current run: its root branch and the length built on it.
/// </summary>
public class TrackGraph
{
	protected TrackBranch rootBranch;
	
	
	
	public float Length
	{
		get
		{
			return (null == rootBranch) ? 0.0f : rootBranch.Length;
		}
	}
	
	
	
	public TrackBranch GetRootBranch()
	{
		return rootBranch;
	}
	
	
	
	public void SetRootBranch(TrackBranch branch)
	{
		rootBranch = branch;
	}
}
