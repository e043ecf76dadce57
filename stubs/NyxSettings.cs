// Stand-in for NyxSettings, the settings library of the host program whose files InFileReplace
// edits. That library is not in this repository: this file holds only the members that
// Program.cs calls, written from those calls.
using System;
using System.IO;
using System.Xml.Serialization;

namespace NyxSettings
{
	public enum SettingsType
	{
		AppSettings,
		Bookmark,
		History,
		Hotkey,
		Profiles,
		UserRuntime
	}

	public class UserAppSettings
	{
	}

	public class Settings
	{
		/// <summary>
		/// Returns the folder, ending in a directory separator, that holds the settings file of
		/// the given type; the stand-in keeps every type in the folder nyx under ApplicationData.
		/// </summary>
		public static String GetFolder(SettingsType type)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "nyx") + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Loads nyx-usersettings.xml from folder into settings, which stays as it was when there
		/// is no such file.
		/// </summary>
		public static void DeserializeUserSettings(ref UserAppSettings settings, String folder)
		{
			String file = folder + "nyx-usersettings.xml";
			if(!File.Exists(file))
			{
				return;
			}
			using(StreamReader sr = File.OpenText(file))
			{
				settings = (UserAppSettings) new XmlSerializer(typeof(UserAppSettings)).Deserialize(sr);
			}
		}
	}
}
