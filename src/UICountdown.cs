// The resume countdown on the in-game page (IngamePage/Countdown): shown when play resumes after the pause popup, it holds the game clock for a few seconds, then lets the run go on.
using System.Globalization;
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UICountdown")]
public class UICountdown : MonoBehaviour
{
	/// <summary>
	/// Seconds of UI time, shown as whole seconds counting down (3, 2, 1).
	/// </summary>
	public float duration = 3.0f;

	protected UITextField tfCountdown;
	protected float startTime;

	private void Awake()
	{
		tfCountdown = transform.FindChild("tfCountdown").GetComponent<UITextField>();
	}

	/// <summary>
	/// Activating the object starts the countdown. The game clock stays paused meanwhile, so the
	/// run and its inputs (StrawberryInputs) wait for it.
	/// </summary>
	private void OnEnable()
	{
		TimeManager.Instance.MasterSource.Pause();

		startTime = UIManager.Instance.UITimeSource.TotalTime;
		tfCountdown.text = Mathf.CeilToInt(duration).ToString(CultureInfo.InvariantCulture);
	}

	private void Update()
	{
		// A pause asked for meanwhile holds the count, which starts over once the popup is gone.
		if (UIManager.Instance.IsPopupInStack("PausePopup"))
			startTime = UIManager.Instance.UITimeSource.TotalTime;
		float remaining = duration - (UIManager.Instance.UITimeSource.TotalTime - startTime);
		if (remaining > 0.0f)
		{
			TimeManager.Instance.MasterSource.Pause();
			tfCountdown.text = Mathf.CeilToInt(remaining).ToString(CultureInfo.InvariantCulture);
			return;
		}

		// the run goes on
		TimeManager.Instance.MasterSource.Resume();
		StrawberryGame.Instance.player.OnEndCountdown();
		gameObject.SetActive(false);
	}
}
