// Replacement for the outside framework: where an object is on the track (token, track position, lateral offset), kept by ForceUpdate.
using UnityEngine;

public class TrackData : MonoBehaviour
{
	protected bool isOnToken;
	
	protected TrackToken token;
	
	protected float trackPosition;
	
	protected float trasversal;
	
	protected Vector3 tokenPosition;
	
	protected Vector3 tokenTangent = Vector3.forward;
	
	
	
	public bool IsOnToken
	{
		get
		{
			return isOnToken;
		}
	}
	
	
	
	/// <summary>
	/// On a token and within the track's width.
	/// </summary>
	public bool IsOnTrack
	{
		get
		{
			return isOnToken && Mathf.Abs(trasversal) <= 1.0f;
		}
	}
	
	
	
	public TrackToken Token
	{
		get
		{
			return token;
		}
	}
	
	
	
	public float TrackPosition
	{
		get
		{
			return trackPosition;
		}
	}
	
	
	
	/// <summary>
	/// Lateral offset in half widths of the token.
	/// </summary>
	public float Trasversal
	{
		get
		{
			return trasversal;
		}
	}
	
	
	
	/// <summary>
	/// The point on the track under the object.
	/// </summary>
	public Vector3 TokenPosition
	{
		get
		{
			return tokenPosition;
		}
	}
	
	
	
	public Vector3 TokenTangent
	{
		get
		{
			return tokenTangent;
		}
	}
	
	
	
	public void ResetData()
	{
		isOnToken = false;
		token = null;
		trackPosition = 0.0f;
		trasversal = 0.0f;
		tokenPosition = transform.position;
		tokenTangent = transform.forward;
	}
	
	
	
	/// <summary>
	/// Finds the token under the object now. When there is none, IsOnToken turns false and the
	/// other values keep their last state.
	/// </summary>
	public void ForceUpdate()
	{
		TokensManager.TokenHit hit = new TokensManager.TokenHit();
		
		if (!TokensManager.Instance.GetToken(transform.position, ref hit))
		{
			isOnToken = false;
			token = null;
			return;
		}
		
		isOnToken = true;
		token = hit.token;
		trackPosition = token.TrackBranch.GetTrackPosition(token, hit.longitudinal);
		trasversal = hit.trasversal;
		tokenPosition = hit.position;
		tokenTangent = hit.tangent;
	}
}
