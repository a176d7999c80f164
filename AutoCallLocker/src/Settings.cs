/*
 * Keeps the program's settings as strings in one static name/value collection, keyed by the names
 * of SettingsID. The static constructor fills it once: from Settings.xml beside the executing
 * assembly when that file exists and parses, otherwise from built-in defaults that are then
 * written back to the file. Typed properties parse the stored string on every get and store a
 * string on set. Setters change memory only, so a caller must call Save for changes to reach the
 * file.
 */
using System;
using System.Collections.Specialized;

using System.IO;
using System.Reflection;
using System.Xml;

namespace AutoCallLocker
{
	public class Settings
	{
		public const int LightIntensityMax = 100;
		public const int LightIntensityMin = 0;
		public const int AccelerometerAngleMax = 90;
		public const int AccelerometerAngleMin = 0;
		public const int SensitivityMax = 20;
		public const int SensitivityMin = 0;

		/// <summary>
		/// Shared by every property and set only by LoadSettings or CreateDefault; the order its
		/// keys were added in is the order Save writes elements in.
		/// </summary>
		private static NameValueCollection _settings;
		private static readonly string _settingsPath;
		/// <summary>
		/// Each member's name is its key in the collection and in the XML, and its ordinal is the
		/// position of its element under appSettings. Adding or reordering members changes which
		/// element each setting is read from.
		/// </summary>
		public enum SettingsID
		{
			LoadOnSystemStart,
			KeepUnlocked,
			ShowDebugControls,
			UseLightSensor,
			UseAccelerometer,
			HapticFeedbackTime,
			EnableHapticFeedback,
			LightIntensity,
			AccelerometerAngle,
			StatusRefreshTime,
			BlankScreenOnLock,
			Sensitivity,
			ToggleSpeakerPhone
		}

		/// <summary>
		/// Runs once, before the first access to any static member, so every property sees a filled
		/// collection.
		/// </summary>
		static Settings()
		{
			// Load the settings if there's an xml file, else load the defaults then save them
			_settingsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			_settingsPath += "\\Settings.xml";
			// The || short-circuits, so LoadSettings runs only when the file exists. A missing
			// file or any load failure leads to defaults, and CreateDefault then overwrites the
			// file.
			if(!File.Exists(_settingsPath) || !LoadSettings())
				CreateDefault();
		}

		private static bool LoadSettings()
		{
			// Load settings from an xml file
			try
			{
				// XML
				FileInfo info = new FileInfo(_settingsPath);
				// A read-only settings file loses that attribute here, so a later Save can open it
				// for writing.
				if((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					info.Attributes -= FileAttributes.ReadOnly;
				}
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(_settingsPath);
				XmlElement root = xmlDoc.DocumentElement;
				// Item(0) is the root's first child, which Save writes as appSettings; its
				// children are the add elements.
				XmlNodeList appSettings = root.ChildNodes.Item(0).ChildNodes;
				
				// Database
				_settings = new NameValueCollection();
				// Values are taken by position, not by the key attribute: element n feeds the
				// member whose ordinal is n. For example, the fifth add element becomes
				// UseAccelerometer (ordinal 4). A missing element or value attribute throws, and
				// the whole load fails.
				_settings.Add(SettingsID.LoadOnSystemStart.ToString(), appSettings.Item((int)SettingsID.LoadOnSystemStart).Attributes["value"].Value);
				_settings.Add(SettingsID.KeepUnlocked.ToString(), appSettings.Item((int)SettingsID.KeepUnlocked).Attributes["value"].Value);
				_settings.Add(SettingsID.ShowDebugControls.ToString(), appSettings.Item((int)SettingsID.ShowDebugControls).Attributes["value"].Value);
				_settings.Add(SettingsID.UseLightSensor.ToString(), appSettings.Item((int)SettingsID.UseLightSensor).Attributes["value"].Value);
				_settings.Add(SettingsID.UseAccelerometer.ToString(), appSettings.Item((int)SettingsID.UseAccelerometer).Attributes["value"].Value);
				_settings.Add(SettingsID.HapticFeedbackTime.ToString(), appSettings.Item((int)SettingsID.HapticFeedbackTime).Attributes["value"].Value);
				_settings.Add(SettingsID.EnableHapticFeedback.ToString(), appSettings.Item((int)SettingsID.EnableHapticFeedback).Attributes["value"].Value);
				_settings.Add(SettingsID.LightIntensity.ToString(), appSettings.Item((int)SettingsID.LightIntensity).Attributes["value"].Value);
				_settings.Add(SettingsID.AccelerometerAngle.ToString(), appSettings.Item((int)SettingsID.AccelerometerAngle).Attributes["value"].Value);
				_settings.Add(SettingsID.StatusRefreshTime.ToString(), appSettings.Item((int)SettingsID.StatusRefreshTime).Attributes["value"].Value);
				_settings.Add(SettingsID.BlankScreenOnLock.ToString(), appSettings.Item((int)SettingsID.BlankScreenOnLock).Attributes["value"].Value);
				_settings.Add(SettingsID.Sensitivity.ToString(), appSettings.Item((int)SettingsID.Sensitivity).Attributes["value"].Value);
				_settings.Add(SettingsID.ToggleSpeakerPhone.ToString(), appSettings.Item((int)SettingsID.ToggleSpeakerPhone).Attributes["value"].Value);

				// Clears the parsed document; the values have already been copied into _settings.
				xmlDoc.RemoveAll();
			}
			catch(Exception)
			{
				// Any exception, even after the collection was partly filled, reports failure so
				// the constructor falls back to defaults.
				return false;
			}
			return true;
		}

		private static void CreateDefault()
		{
			// Entries are added in enum order so Save writes them in the positions LoadSettings
			// reads.
			_settings = new NameValueCollection();
			_settings.Add(SettingsID.LoadOnSystemStart.ToString(), "false");
			_settings.Add(SettingsID.KeepUnlocked.ToString(), "false");
			_settings.Add(SettingsID.ShowDebugControls.ToString(), "false");
			_settings.Add(SettingsID.UseLightSensor.ToString(), "false");
			_settings.Add(SettingsID.UseAccelerometer.ToString(), "true");
			_settings.Add(SettingsID.HapticFeedbackTime.ToString(), "20");
			_settings.Add(SettingsID.EnableHapticFeedback.ToString(), "true");
			_settings.Add(SettingsID.LightIntensity.ToString(), "20");
			_settings.Add(SettingsID.AccelerometerAngle.ToString(), "60");
			_settings.Add(SettingsID.StatusRefreshTime.ToString(), "200");
			_settings.Add(SettingsID.BlankScreenOnLock.ToString(), "true");
			_settings.Add(SettingsID.Sensitivity.ToString(), "20");
			_settings.Add(SettingsID.ToggleSpeakerPhone.ToString(), "false");
			
			// Writes the defaults at once, replacing a missing or unreadable file.
			Save();
		}

		public static void Save()
		{
			// Creates or overwrites the file at _settingsPath, encoded as UTF-8.
			XmlTextWriter writer = new XmlTextWriter(_settingsPath, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;

			writer.WriteStartDocument();

			writer.WriteStartElement("configuration");
			writer.WriteStartElement("appSettings");

			// Index order is insertion order, which matches the enum, so the file round-trips
			// through LoadSettings.
			for(int i = 0; i < _settings.Count; i++)
			{
				writer.WriteStartElement("add");
				writer.WriteStartAttribute("key", String.Empty);
				// WriteRaw inserts the text as given, without escaping.
				writer.WriteRaw(_settings.GetKey(i));
				writer.WriteEndAttribute();
				writer.WriteStartAttribute("value", String.Empty);
				writer.WriteRaw(_settings.Get(i));
				writer.WriteEndAttribute();
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			writer.WriteEndElement();

			writer.Close();
		}

		public static bool ShowDebugControls
		{
			get
			{
				// bool.Parse accepts true or false in any letter case and throws FormatException
				// for anything else, such as a hand-edited value.
				return bool.Parse(_settings.Get(SettingsID.ShowDebugControls.ToString()));
			}
			set
			{
				// Lowercased so the stored text matches the defaults; for example, True becomes
				// true.
				_settings.Set(SettingsID.ShowDebugControls.ToString(), value.ToString().ToLower());
			}
		}
		public static bool LoadOnSystemStart
		{
			get
			{
				return bool.Parse(_settings.Get(SettingsID.LoadOnSystemStart.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.LoadOnSystemStart.ToString(), value.ToString().ToLower());
			}
		}
		public static bool KeepUnlocked
		{
			get
			{
				return bool.Parse(_settings.Get(SettingsID.KeepUnlocked.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.KeepUnlocked.ToString(), value.ToString().ToLower());
			}
		}
		public static bool UseLightSensor
		{
			get
			{
				return bool.Parse(_settings.Get(SettingsID.UseLightSensor.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.UseLightSensor.ToString(), value.ToString().ToLower());
			}
		}
		public static bool UseAccelerometer
		{
			get
			{
				return bool.Parse(_settings.Get(SettingsID.UseAccelerometer.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.UseAccelerometer.ToString(), value.ToString().ToLower());
			}
		}
		public static bool EnableHapticFeedback
		{
			get
			{
				return bool.Parse(_settings.Get(SettingsID.EnableHapticFeedback.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.EnableHapticFeedback.ToString(), value.ToString().ToLower());
			}
		}
		public static int HapticFeedbackTime
		{
			get
			{
				// Numeric settings are stored as decimal text; int.Parse throws FormatException on
				// non-numeric text.
				return int.Parse(_settings.Get(SettingsID.HapticFeedbackTime.ToString()));
			}
			set
			{
				// Stores any int as given; this setter performs no range check.
				_settings.Set(SettingsID.HapticFeedbackTime.ToString(), value.ToString());
			}
		}
		public static int LightIntensity
		{
			get
			{
				return int.Parse(_settings.Get(SettingsID.LightIntensity.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.LightIntensity.ToString(), value.ToString());
			}
		}
		public static int AccelerometerAngle
		{
			get
			{
				return int.Parse(_settings.Get(SettingsID.AccelerometerAngle.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.AccelerometerAngle.ToString(), value.ToString());
			}
		}
		public static int StatusRefreshTime
		{
			get
			{
				return int.Parse(_settings.Get(SettingsID.StatusRefreshTime.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.StatusRefreshTime.ToString(), value.ToString());
			}
		}
		public static bool BlankScreenOnLock
		{
			get
			{
				return bool.Parse(_settings.Get(SettingsID.BlankScreenOnLock.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.BlankScreenOnLock.ToString(), value.ToString().ToLower());
			}
		}
		public static int Sensitivity
		{
			get
			{
				return int.Parse(_settings.Get(SettingsID.Sensitivity.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.Sensitivity.ToString(), value.ToString());
			}
		}
		public static bool ToggleSpeakerPhone
		{
			get
			{
				return bool.Parse(_settings.Get(SettingsID.ToggleSpeakerPhone.ToString()));
			}
			set
			{
				_settings.Set(SettingsID.ToggleSpeakerPhone.ToString(), value.ToString().ToLower());
			}
		}
	}
}
