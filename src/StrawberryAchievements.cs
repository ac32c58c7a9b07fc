/*
 * Counts gameplay events per event and parameter in EncryptedPlayerPrefs and turns those counts
 * into achievement fractions, reported to Google Play Game Services as integer step increments.
 * Achievements are declared through nested BeginAchievement, BeginConditionGroup, AddCondition and
 * End calls. These fill the achievements array plus two lookups: packed event key to achievement
 * ids, and id to array index. TrackEvent bumps one counter, re-scores each achievement listed
 * under that key with ProcessConditionGroup and hands the fraction to UpdateProgress. The progress
 * array holds each fraction with the steps already counted as sent; LoadProgress must fill it
 * first, and sign-in reconciles it with the server.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class StrawberryAchievements : Manager<StrawberryAchievements> {
	/// <summary>
	/// Values are packed into the upper 16 bits of the event key (Bake is 0, BuyPuppy is 7), so
	/// reordering members changes stored keys and loses existing counts.
	/// </summary>
	public enum Event {
		Bake,
		GatherCurrency,
		TakePhoto,
		TakeBoost,
		BuyOutfit,
		JumpOnObstacle,
		MaxOutBoost,
		BuyPuppy
	}

	/// <summary>
	/// AndOrSum adds the group's counters together, while OrOrMax scores the group by its best
	/// single condition.
	/// </summary>
	public enum ConditionGroupType {
		AndOrSum,
		OrOrMax
	}

	public struct Condition {
		public Event evnt;
		/// <summary>
		/// Distinguishes variants of one event, such as a boost type; only its low 16 bits reach
		/// the key.
		/// </summary>
		public int param;
		/// <summary>
		/// Cap for this condition's counter, read only when the group's totalThreshold is 0; a
		/// positive totalThreshold caps the group as a whole instead.
		/// </summary>
		public int threshold;
	}

	public struct ConditionGroup {
		public ConditionGroupType type;
		public int totalThreshold;
		public Condition[] conditions;
	}

	public struct Achievement {
		public string id;
		public ConditionGroup[] conditionGroups;
	}

	/// <summary>
	/// Each progress entry is stored under these prefixes followed by its array index, e.g. the
	/// third entry's id under kProgressAchievementId + 2.
	/// </summary>
	private const string kProgressCount = "apc";
	private const string kProgressAchievementId = "apid";
	private const string kProgressAchievementValue = "apv";
	private const string kProgressAchievementSent = "aps";
	private const string kProgressAchievementValueSent = "apvs";

	/// <summary>
	/// progress is the fraction computed by TrackEvent; progressSent counts hundredths already
	/// pushed or confirmed; sent is set once a confirmation covers the current fraction.
	/// </summary>
	private struct AchievementProgress {
		public string id;
		public float progress;
		public bool sent;
		public int progressSent;
	}

	/// <summary>
	/// One id is appended per AddCondition, so an achievement with several conditions on the same
	/// event and param is listed, and re-scored, once per condition.
	/// </summary>
	private Dictionary<int, List<string>> achievIds = new Dictionary<int, List<string>>();
	private Dictionary<string, int> achievIndices = new Dictionary<string, int>();
	/// <summary>
	/// Point at the achievement and group being declared; the End calls set them to -1, so
	/// AddCondition or BeginConditionGroup outside a Begin block indexes out of range.
	/// </summary>
	private int beginAchievIndex = -1;
	private int beginAchievGroupIndex;
	private Achievement[] achievements;
	private StringBuilder keysBuilder;
	/// <summary>
	/// Reused by every GetEventKey call, so a key stays valid only as the returned string.
	/// </summary>
	private char[] fourcc;
	private AchievementProgress[] progress;
	/// <summary>
	/// Changed only by the authentication and sign-out callbacks; while false, increments are not
	/// sent and progressSent lags behind progress until the next resend.
	/// </summary>
	private bool isLoggedInOnPlayGameServices = false;

	public static StrawberryAchievements Instance {
		get {
			return Get();
		}
	}

	/// <summary>
	/// Reads kProgressCount entries; an entry missing from storage gets an empty id and zero
	/// values. When already signed in, it immediately pushes any steps the server lacks.
	/// </summary>
	public void LoadProgress() {
		int count = EncryptedPlayerPrefs.GetInt(kProgressCount, 0);
		progress = new AchievementProgress[count];
		for (int i = 0; i < count; i++) {
			progress[i].id = EncryptedPlayerPrefs.GetString(kProgressAchievementId + i, String.Empty);
			progress[i].progress = EncryptedPlayerPrefs.GetFloat(kProgressAchievementValue + i, 0.0f);
			progress[i].sent = EncryptedPlayerPrefs.GetBool(kProgressAchievementSent + i, false);
			progress[i].progressSent = EncryptedPlayerPrefs.GetInt(kProgressAchievementValueSent + i, 0);
		}

		if (isLoggedInOnPlayGameServices) {
			ResendProgressNotAcknowledged();
		}
	}
	
	public void SaveProgress() {
		if (progress == null) return;
		
		int count = progress.Length;
		EncryptedPlayerPrefs.SetInt(kProgressCount, count);
		for (int i = 0; i < count; i++) {
			EncryptedPlayerPrefs.SetString(kProgressAchievementId + i, progress[i].id);
			EncryptedPlayerPrefs.SetFloat(kProgressAchievementValue + i, progress[i].progress);
			EncryptedPlayerPrefs.SetBool(kProgressAchievementSent + i, progress[i].sent);
			EncryptedPlayerPrefs.SetInt(kProgressAchievementValueSent + i, progress[i].progressSent);
		}
	}

	/// <summary>
	/// Marks an entry acknowledged only if the confirmed value reaches its current fraction, so a
	/// confirmation for a lower value leaves it pending; progressSent becomes the confirmed
	/// hundredths, e.g. 0.456 gives 45. Unknown ids are ignored.
	/// </summary>
	private void OnProgressSent(string id, float value) {
		int index = Array.FindIndex(progress, delegate(AchievementProgress p) { return p.id == id; });
		if (index > -1) {
			if (progress[index].progress <= value) {
				progress[index].sent = true;
				progress[index].progressSent = Mathf.FloorToInt(value * 100);
			}
		}
	}

	private void SendProgress(string id, float value) {
		OnProgressSent(id, value);
	}

	/// <summary>
	/// Non-positive increments are dropped, so a fraction that has not crossed a new hundredth
	/// sends nothing. Callers add the id to progress first, as the found index is used directly.
	/// </summary>
	private void SendProgressAndroid(string id, int increment) {
		if (increment <= 0) return;

		if (isLoggedInOnPlayGameServices) {
			PlayGameServices.incrementAchievement(id, increment);
			// Counted as held at once, so a later update before the confirmation sends only the rest.
			progress[Array.FindIndex(progress, delegate(AchievementProgress p) { return p.id == id; })].progressSent += increment;
		}
	}

	/// <summary>
	/// Server completedSteps overwrite progressSent first, so the resend below sends only the
	/// difference from what the server holds. Duplicate ids in the metadata would make
	/// Dictionary.Add throw.
	/// </summary>
	private void ResendProgressNotAcknowledged() {
		// First sync our own CompletedSteps based on what the G+ library gave us... just in case our PlayerPrefs are different
		List<GPGAchievementMetadata> googleMetadataAchievements = PlayGameServices.getAllAchievementMetadata();
		Dictionary<string, GPGAchievementMetadata> googleMetadataAchievementsDictionary = new Dictionary<string, GPGAchievementMetadata>();
		foreach (GPGAchievementMetadata googleMetadataAchievement in googleMetadataAchievements)
		{
			googleMetadataAchievementsDictionary.Add(googleMetadataAchievement.achievementId, googleMetadataAchievement);
		}
		for (int i = 0; i < progress.Length; i++) {
			if (googleMetadataAchievementsDictionary.ContainsKey(progress[i].id)) {
				progress[i].progressSent = googleMetadataAchievementsDictionary[progress[i].id].completedSteps;
			}
		}

		// Then resend anything we don't have in progress
		for (int i = 0, c = progress.Length; i < c; i++) {
			// Example: progress 0.5 with 30 steps on the server sends 20; where the server is
			// ahead, the increment is negative and SendProgressAndroid ignores it.
			int increment = Mathf.FloorToInt(progress[i].progress * 100) - progress[i].progressSent;
			// An acknowledged entry with nothing outstanding is skipped; an unacknowledged one
			// goes through, and a zero increment is then dropped inside SendProgressAndroid.
			if (progress[i].sent == true && increment == 0) continue;

			SendProgressAndroid(progress[i].id, increment);
		}
	}

	/// <summary>
	/// Accepts only a higher fraction, or the same one while still unacknowledged, so progress
	/// never drops; any accepted value clears sent until a confirmation arrives. Example: 0.37 with
	/// progressSent 20 sends 17 steps.
	/// </summary>
	private void UpdateProgress(string id, float value) {
		int index = Array.FindIndex(progress, delegate(AchievementProgress p) { return p.id == id; });
		if (index > -1) {
			float oldValue = progress[index].progress;
			if ((value > oldValue) || ((value == oldValue) && (progress[index].sent == false))) {
				progress[index].progress = value;
				progress[index].sent = false;
				int increment = Mathf.FloorToInt(progress[index].progress * 100) - progress[index].progressSent;
				SendProgressAndroid(id, increment);
			}
		} else {
			// If it's not there, let's insert it.
			index = progress.Length;
			// A new entry starts with progressSent 0, so its whole fraction in hundredths is sent.
			Array.Resize<AchievementProgress>(ref progress, index + 1);
			progress[index].id = id;
			progress[index].progress = value;
			progress[index].sent = false;
			int increment = Mathf.FloorToInt(progress[index].progress * 100) - progress[index].progressSent;
			SendProgressAndroid(id, increment);
		}
	}

	/// <summary>
	/// Builds the four-character EncryptedPlayerPrefs key for an event counter. Example:
	/// GatherCurrency with param 2 packs to 0x00010002 and yields chars 0x00, 0x01, 0x00, 0x02.
	/// </summary>
	private string GetEventKey(Event evnt, int param) {
		if (keysBuilder == null) {
			keysBuilder = new StringBuilder();
		}
		keysBuilder.Length = 0;
		GetEventFourCC(evnt, param, ref fourcc);
		keysBuilder.Append(fourcc);
		return keysBuilder.ToString();
	}

	/// <summary>
	/// Params that differ only above bit 15 share one counter and one achievIds entry.
	/// </summary>
	private int GetEventFourCC(Event evnt, int param) {
		return (((int)evnt & 0x0000FFFF) << 16) | ((param & 0x0000FFFF) << 0);
	}

	private void GetEventFourCC(Event evnt, int param, ref char[] fourcc) {
		byte[] fourccBytes = BitConverter.GetBytes(GetEventFourCC(evnt, param));
		// BitConverter follows machine byte order; reversing on little-endian hosts puts the most
		// significant byte first everywhere, so keys match across platforms.
		if (BitConverter.IsLittleEndian) {
			Array.Reverse(fourccBytes);
		}
		if (fourcc == null) {
			fourcc = new char[4];
		}
		fourcc[0] = (char)fourccBytes[0];
		fourcc[1] = (char)fourccBytes[1];
		fourcc[2] = (char)fourccBytes[2];
		fourcc[3] = (char)fourccBytes[3];
	}

	/// <summary>
	/// Adds one group's score into achievCounter and achievTotal and reports whether this event
	/// should trigger an update. The event's own condition uses evntCounter, already incremented;
	/// the others read their stored counters. refCounter starts at -1, so the first OrOrMax
	/// condition always wins the comparison.
	/// </summary>
	private bool ProcessConditionGroup(Event evnt, int param, int prevEvntCounter, int evntCounter, ConditionGroup group, ref int achievCounter, ref int achievTotal) {
		Condition[] conditions = group.conditions;
		int refCounter = -1;
		int refTotal = group.totalThreshold;
		int evntIndex = -1;
		bool increasedTotalBySpecificEvent = false;

		for (int i = 0, count = conditions.Length; i < count; i++) {
			Condition condition = conditions[i];

			int counter;
			if ((evnt == condition.evnt) && (param == condition.param)) {
				evntIndex = i;
				counter = evntCounter;
			} else {
				counter = EncryptedPlayerPrefs.GetInt(GetEventKey(condition.evnt, condition.param), 0);
			}

			switch (group.type) {
				case ConditionGroupType.AndOrSum: {
					if (group.totalThreshold == 0) {
						// Example: thresholds of 4 bakes and 1 photo with counts 3 and 2 give 3 +
						// 1 = 4 of 5.
						refCounter = Mathf.Max(0, refCounter) + Mathf.Min(condition.threshold, counter);
						refTotal += condition.threshold;
					} else {
						// Counters are summed and the sum is capped at totalThreshold, e.g. 4 + 3
						// against 10 gives 7 of 10.
						refCounter = Mathf.Min(refTotal, Mathf.Max(0, refCounter) + counter);
					}
					break;
				}
				case ConditionGroupType.OrOrMax: {
					// Once a condition has filled its threshold, later conditions no longer change
					// the group's score.
					if (refCounter < refTotal) {
						if (group.totalThreshold == 0) {
							int counterValue = Mathf.Min(condition.threshold, counter);
							// The group takes the threshold of whichever condition is full or
							// furthest along in raw count. Thresholds 5 and 10 with counts 2 and 7
							// end at 7 of 10, even though 2 of 5 is larger as a fraction.
							if ((counterValue == condition.threshold) || (counterValue > refCounter)) {
								refCounter = counterValue;
								refTotal = condition.threshold;
							}
						} else {
							// Counts as progress only when this event's counter beats the best
							// counter seen so far in the group and the event was below
							// totalThreshold before this increment.
							if ((i == evntIndex) && (counter > refCounter) && (prevEvntCounter < refTotal)) {
								increasedTotalBySpecificEvent = true;
							}
							refCounter = Mathf.Min(refTotal, Mathf.Max(refCounter, counter));
						}
					}
					break;
				}
				default: break;
			}
		}

		// Detecting case for "And/Or Sum": adding "4 games played and 1 photo take" => "4 games played with 1 photo taken"
		increasedTotalBySpecificEvent |= ((group.type == ConditionGroupType.AndOrSum) && (refCounter + (prevEvntCounter - evntCounter) < refTotal));

		achievCounter += refCounter;
		achievTotal += refTotal;
		// With totalThreshold 0, only an event still below its own threshold before the increment
		// counts, e.g. threshold 3 triggers on counts 1, 2 and 3 but not 4. With a positive total,
		// the flag decides; for AndOrSum it tests whether the capped sum, minus this increment,
		// was under the total. Events outside the group never count.
		return (evntIndex > -1) && ((group.totalThreshold == 0 && prevEvntCounter < group.conditions[evntIndex].threshold) || (group.totalThreshold > 0 && increasedTotalBySpecificEvent));
	}

	/// <summary>
	/// The counter is saved and flushed before scoring. An achievement's fraction is counter over
	/// total summed across its groups, e.g. groups at 2 of 4 and 1 of 1 give 3 of 5 = 0.6, and it
	/// is updated only when some group reports that this event moved it.
	/// </summary>
	public void TrackEvent(Event evnt, int param, int increment) {
		string key = GetEventKey(evnt, param);
		int prevEvntCounter = EncryptedPlayerPrefs.GetInt(key, 0);
		int evntCounter = prevEvntCounter + increment;
		EncryptedPlayerPrefs.SetInt(key, evntCounter);
		EncryptedPlayerPrefs.Save();

		List<string> ids;
		if (achievIds.TryGetValue(GetEventFourCC(evnt, param), out ids)) {
			foreach (string id in ids) {
				int achievIndex;
				if (achievIndices.TryGetValue(id, out achievIndex)) {
					int counter = 0;
					int total = 0;
					bool increasedBySpecificEvent = false;
					ConditionGroup[] conditionGroups = achievements[achievIndex].conditionGroups;
					for (int i = 0, count = conditionGroups.Length; i < count; i++) {
						increasedBySpecificEvent |= ProcessConditionGroup(evnt, param, prevEvntCounter, evntCounter, conditionGroups[i], ref counter, ref total);
					}
					if (increasedBySpecificEvent) {
						float percentage = (float)counter / (float)total;
						Debug.Log("Achievement \"" + id + "\" percentage: " + percentage);

						UpdateProgress(id, percentage);
					}
				}
			}
		}
	}

	public void TrackEvent(Event evnt, int param) {
		TrackEvent(evnt, param, 1);
	}

	/// <summary>
	/// Ids must be unique, because achievIndices.Add throws on a repeat; each call grows the array
	/// by one.
	/// </summary>
	public void BeginAchievement(string id) {
		if (achievements == null) {
			achievements = new Achievement[1];
		} else {
			Array.Resize(ref achievements, achievements.Length + 1);
		}
		beginAchievIndex = achievements.Length-1;
		achievements[beginAchievIndex].id = id;
		achievements[beginAchievIndex].conditionGroups = null;
		achievIndices.Add(id, beginAchievIndex);
	}

	/// <summary>
	/// Appends a group to the achievement opened by BeginAchievement and makes it the target of
	/// later AddCondition calls.
	/// </summary>
	public void BeginConditionGroup(ConditionGroupType groupType, int totalThreshold) {
		if (achievements[beginAchievIndex].conditionGroups == null) {
			achievements[beginAchievIndex].conditionGroups = new ConditionGroup[1];
		} else {
			Array.Resize(ref achievements[beginAchievIndex].conditionGroups, achievements[beginAchievIndex].conditionGroups.Length + 1);
		}
		beginAchievGroupIndex = achievements[beginAchievIndex].conditionGroups.Length - 1;
		achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].type = groupType;
		achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].totalThreshold = totalThreshold;
		achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].conditions = null;
	}

	public void BeginConditionGroup(ConditionGroupType groupType) {
		BeginConditionGroup(groupType, 0);
	}

	/// <summary>
	/// Registers the open achievement under the condition's packed key so TrackEvent finds it, then
	/// appends the condition to the open group.
	/// </summary>
	public void AddCondition(Event evnt, int param, int threshold) {
		List<string> ids;
		int fourcc = GetEventFourCC(evnt, param);
		if (!achievIds.TryGetValue(fourcc, out ids)) {
			ids = new List<string>();
			achievIds.Add(fourcc, ids);
		}
		ids.Add(achievements[beginAchievIndex].id);
		if (achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].conditions == null) {
			achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].conditions = new Condition[1];
		} else {
			Array.Resize(ref achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].conditions, achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].conditions.Length + 1);
		}
		int index = achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].conditions.Length - 1;
		achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].conditions[index].evnt = evnt;
		achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].conditions[index].param = param;
		achievements[beginAchievIndex].conditionGroups[beginAchievGroupIndex].conditions[index].threshold = threshold;
	}

	public void AddCondition(Event evnt, int param) {
		AddCondition(evnt, param, 0);
	}

	public void EndConditionGroup() {
		beginAchievGroupIndex = -1;
	}

	public void EndAchievement() {
		beginAchievIndex = -1;
	}

	/// <summary>
	/// Authentication is requested without waiting for its result before the achievements screen is
	/// shown.
	/// </summary>
	public void ShowAchievements() {
		if (!isLoggedInOnPlayGameServices) {
			PlayGameServices.authenticate();
		}
		PlayGameServices.showAchievements();
	}

	/// <summary>
	/// Callbacks are registered before init so that sign-in results reach this object.
	/// </summary>
	new void Awake () {
		base.Awake();
		
		InitializeGooglePlayServicesCallbacks();
		
		// Initialize
		PlayGameServices.init("", false, true, true);
		
	}
	
	// Use this for initialization
	void Start () {
		PlayGameServices.authenticate();
	}
	
	public void InitializeGooglePlayServicesCallbacks()
	{
		// Principal Events
		GPGManager.authenticationSucceededEvent += authenticationSucceededEvent;
		GPGManager.authenticationFailedEvent += authenticationFailedEvent;
		GPGManager.licenseCheckFailedEvent += licenseCheckFailedEvent;
		GPGManager.userSignedOutEvent += userSignedOutEvent;
		GPGManager.unlockAchievementFailedEvent += unlockAchievementFailedEvent;
		GPGManager.unlockAchievementSucceededEvent += unlockAchievementSucceededEvent;
		GPGManager.incrementAchievementFailedEvent += incrementAchievementFailedEvent;
		GPGManager.incrementAchievementSucceededEvent += incrementAchievementSucceededEvent;
		GPGManager.revealAchievementFailedEvent += revealAchievementFailedEvent;
		GPGManager.revealAchievementSucceededEvent += revealAchievementSucceededEvent;
	}
	
	/// <summary>
	/// Removes exactly the handlers added by InitializeGooglePlayServicesCallbacks.
	/// </summary>
	public void DisableGooglePlayServicesCallbacks()
	{
		// Principal Events
		GPGManager.authenticationSucceededEvent -= authenticationSucceededEvent;
		GPGManager.authenticationFailedEvent -= authenticationFailedEvent;
		GPGManager.licenseCheckFailedEvent -= licenseCheckFailedEvent;
		GPGManager.userSignedOutEvent -= userSignedOutEvent;
		GPGManager.unlockAchievementFailedEvent -= unlockAchievementFailedEvent;
		GPGManager.unlockAchievementSucceededEvent -= unlockAchievementSucceededEvent;
		GPGManager.incrementAchievementFailedEvent -= incrementAchievementFailedEvent;
		GPGManager.incrementAchievementSucceededEvent -= incrementAchievementSucceededEvent;
		GPGManager.revealAchievementFailedEvent -= revealAchievementFailedEvent;
		GPGManager.revealAchievementSucceededEvent -= revealAchievementSucceededEvent;
	}	
	
	/// <summary>
	/// Sign-in pushes any steps recorded while signed out.
	/// </summary>
	void authenticationSucceededEvent(string param)
	{
		isLoggedInOnPlayGameServices = true;
		ResendProgressNotAcknowledged();
	}

	void authenticationFailedEvent(string param)
	{
		isLoggedInOnPlayGameServices = false;
	}

	void licenseCheckFailedEvent()
	{
	}

	void userSignedOutEvent()
	{
		isLoggedInOnPlayGameServices = false;
	}

	
	void unlockAchievementFailedEvent(string achievementId, string error)
	{
	}

	void unlockAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
	{
	}

	void incrementAchievementFailedEvent(string achievementId, string error)
	{
	}

	/// <summary>
	/// Any increment confirmation for an id marks its current fraction as sent and sets
	/// progressSent to its hundredths, whichever increment was confirmed.
	/// </summary>
	void incrementAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
	{
		foreach (AchievementProgress thisProgress in progress) {
			if (thisProgress.id.Equals(achievementId)) {
				OnProgressSent(achievementId, thisProgress.progress);
				break;
			}
		}
	}

	void revealAchievementFailedEvent(string achievementId, string error)
	{
	}
	
	void revealAchievementSucceededEvent(string achievementId)
	{
	}
}
