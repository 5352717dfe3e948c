/*
 * Maps help topic keys to menu titles and to the component types that render each topic. Both
 * dictionaries use the same eight keys. MenuItems supplies the titles and DefaultTopicKey, while
 * only Components is checked by IsValidTopic and TryGetComponent. A key added to just one
 * dictionary is either listed without resolving or resolves without being listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BreatheLite.Razor.Help;

public static class HelpTopics
{
	// Implementation note:
	// The key into the menu items is mapped to the key in the Components dictionary
	// because the order dictates on the UI menu.
	public static IReadOnlyDictionary<string, string> MenuItems { get; } = new Dictionary<string, string>
	{
		{ "gettingStarted", "Getting Started" },
		{ "deviceManagement", "Device Management" },
		{ "liveDataMonitoring", "Live Data Monitoring" },
		{ "dataAnalysis", "Data Analysis" },
		{ "deviceVideo", "Device Videos" },
		{ "deviceMaintenance", "Device Maintenance" },
		{ "appSettings", "App Settings" },
		{ "troubleshooting", "Troubleshooting" }
	};

	public static IReadOnlyDictionary<string, Type> Components { get; } = new Dictionary<string, Type>
	{
		{ "gettingStarted", typeof(HelpGettingStarted) },
		{ "deviceManagement", typeof(HelpDeviceManagement) },
		{ "liveDataMonitoring", typeof(HelpLiveDataMonitoring) },
		{ "dataAnalysis", typeof(HelpDataAnalysis) },
		{ "deviceVideo", typeof(HelpDeviceVideo) },
		{ "deviceMaintenance", typeof(HelpDeviceMaintenance) },
		{ "appSettings", typeof(HelpAppSettings) },
		{ "troubleshooting", typeof(HelpTroubleshooting) }
	};

  /// <summary>
  /// Relies on the enumeration order of MenuItems, which gives "gettingStarted" here.
  /// </summary>
  public static string DefaultTopicKey => MenuItems.Keys.First();

  public static bool IsValidTopic(string topicKey) => Components.ContainsKey(topicKey);

  public static bool TryGetComponent(string topicKey, out Type componentType) => Components.TryGetValue(topicKey, out componentType);
}
