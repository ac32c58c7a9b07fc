// Stand-in for the platform service: native alert boxes and the native-to-game event dispatcher.
using System;
using System.Collections.Generic;

public static class AlertViewBindings
{
	public class Alert
	{
		public string message;
		public string cancelButton;
		public string[] otherButtons;
	}

	// Every alert box asked for, in order. Nothing is drawn: a test answers through NativeDispatcher.
	public static List<Alert> alerts = new List<Alert>();

	public static void AlertBox(string title, string message, string cancelButton, string[] otherButtons, bool textInput)
	{
		Alert alert = new Alert();
		alert.message = message;
		alert.cancelButton = cancelButton;
		alert.otherButtons = otherButtons;
		alerts.Add(alert);
	}
}

public class NativeDispatcher
{
	private static NativeDispatcher instance = new NativeDispatcher();

	private Dictionary<string, Action<string>> handlers = new Dictionary<string, Action<string>>();

	public static NativeDispatcher Instance
	{
		get { return instance; }
	}

	public void RegisterEvent(string eventName, Action<string> handler)
	{
		handlers[eventName] = handler;
	}

	public void RemoveEvent(string eventName)
	{
		handlers.Remove(eventName);
	}

	// What the native side calls, e.g. Dispatch("alertButtonClicked", label of the button pressed).
	public void Dispatch(string eventName, string value)
	{
		Action<string> handler;
		if (handlers.TryGetValue(eventName, out handler))
		{
			handler(value);
		}
	}
}
