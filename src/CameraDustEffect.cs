// The ambient dust in front of the player's camera: one particle system per kind, chosen by the environment.
using UnityEngine;

[AddComponentMenu("TorroVex/Misc/CameraDustEffect")]
public class CameraDustEffect : MonoBehaviour
{
	/// <summary>
	/// The kind of dust an environment shows (StrawberryEnvData.dustType).
	/// </summary>
	public enum DustType
	{
		None,
		Pollen,
		Leaves,
		Petals
	}

	/// <summary>
	/// One particle system per DustType after None, in order; an entry may be left empty.
	/// </summary>
	public ParticleSystem[] dusts;

	/// <summary>
	/// Where the dust is put, in the camera's frame at the time PlayDust is called.
	/// </summary>
	public Vector3 dustOffset = new Vector3(0.0f, 0.0f, 6.0f);

	protected ParticleSystem playingDust;

	/// <summary>
	/// Stops the dust that plays and starts the given one in front of the camera as it stands now.
	/// The dust systems are children of the camera, so they keep that place as the camera moves.
	/// </summary>
	public void PlayDust(DustType type)
	{
		StopAnyDust();

		int index = (int)type - 1;
		if (index < 0 || dusts == null || index >= dusts.Length || dusts[index] == null)
			return;

		playingDust = dusts[index];
		playingDust.transform.position = transform.TransformPoint(dustOffset);
		playingDust.transform.rotation = transform.rotation;
		playingDust.gameObject.SetActive(true);
		playingDust.Clear();
		playingDust.Play();
	}

	public void StopAnyDust()
	{
		if (playingDust == null)
			return;

		playingDust.Stop();
		playingDust = null;
	}
}
