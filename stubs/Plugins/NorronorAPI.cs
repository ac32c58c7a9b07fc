// Stand-in for the platform service: the web portal's highscore server.
using System.Collections.Generic;
using UnityEngine;

public class NorronorAPIManager : MonoBehaviour
{
	// Scores sent, in order; nothing goes over the network.
	public List<int> savedHighscores = new List<int>();

	public void SaveHighscore(int score)
	{
		savedHighscores.Add(score);
	}
}
