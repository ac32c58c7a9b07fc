/*
 * When the popup shows, this pauses master time. After 3 seconds of UI time it resumes master time
 * and pops the popup.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UICakePopup")]
public class UICakePopup : MonoBehaviour
{
	protected const float cakePopupDuration = 3.0f;
	protected float cakePopupTimer;

	void OnShow(UIPopup popup)
	{
        cakePopupTimer = Manager<UIManager>.Get().UITimeSource.TotalTime;
		TimeManager.Instance.MasterSource.Pause();
	}
	
	void Update()
	{
        float currentTime = UIManager.Instance.UITimeSource.TotalTime;
		if(cakePopupTimer > 0 && ((currentTime - cakePopupTimer) > cakePopupDuration))
		{
			// Setting the timer to -1 disarms the check, so resume and pop happen once per show.
			cakePopupTimer = -1;
			TimeManager.Instance.MasterSource.Resume();
			Manager<UIManager>.Get().PopPopup();
		}
	}
}
