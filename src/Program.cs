/*
 * Reads search-and-replace rules from an XML file named on the command line and applies them to
 * the application's settings files. Main loads the rules into the static config array and sorts
 * each rule into one of six static lists by the file it targets. It then calls updateSettings once
 * per settings type, in a fixed order. updateSettings backs up the target file and runs EditFile
 * once per rule, so rules for the same file apply in the order they appear in the XML. Fatal
 * errors end the process through ExitWithKeypress, which waits for input before exiting.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections;
using NyxSettings;

namespace InFileReplace
{
	class Program
	{
		/// <summary>
		/// Filled by DeSerialize; a load failure exits the process before Main reads it.
		/// </summary>
		private static Configuration[] config;
		/// <summary>
		/// Each list holds the rules for one settings file, in the order they were read;
		/// updateSettings picks one by type.
		/// </summary>
		private static ArrayList alBookmark = new ArrayList();
		private static ArrayList alHistory = new ArrayList();
		private static ArrayList alProfile = new ArrayList();
		private static ArrayList alRuntime = new ArrayList();
		private static ArrayList alAppsettings = new ArrayList();
		private static ArrayList alHotkey = new ArrayList();
		
		[STAThread]
		static void Main(string[] args)
		{
			// Exit codes used here: 0 after a normal run, 2 for wrong usage, 3 for any fatal
			// error.
			if(args.Length!=1)
			{
				Console.WriteLine("InFileReplace " + Assembly.GetExecutingAssembly().GetName().Version);
				Console.WriteLine("License  : GPL");
				Console.WriteLine("Copyright: 2006 Alex Example");
				Console.WriteLine("---------------------------------");
				Console.WriteLine("Usage: ");
				Console.WriteLine(" ifr.exe <cfgfile> ");
				ExitWithKeypress(2);
			}
			else if(!File.Exists(args[0]))
			{
				// ErrorHandler with fatal set ends the process, so execution never continues past
				// this with a missing file.
				ErrorHandler("Configuration file not found...",true);
			}

			String cfgfile = args[0];
			DeSerialize(cfgfile); // Loading Configuratio array...
			
			if(config.Length == 0)
			{
				ErrorHandler("No configuration found inside " + cfgfile, true);
			}

			UserAppSettings _userSettings = new UserAppSettings();
			
			Settings.DeserializeUserSettings(ref _userSettings, Settings.GetFolder(SettingsType.AppSettings));

			// Sorting configuration array...
			foreach(Configuration cfg in config)
			{
				// A rule whose CfgFile matches none of these cases is dropped without a message.
				switch(cfg.CfgFile)
				{
					case SettingsType.AppSettings:
						alAppsettings.Add(cfg);
						break;
					case SettingsType.Bookmark:
						alBookmark.Add(cfg);
						break;
					case SettingsType.History:
						alHistory.Add(cfg);
						break;
					case SettingsType.Hotkey:
						alHotkey.Add(cfg);
						break;
					case SettingsType.Profiles:
						alProfile.Add(cfg);
						break;
					case SettingsType.UserRuntime:
						alRuntime.Add(cfg);
						break;
				}
			}

			// Actual search and replace...
			updateSettings(SettingsType.AppSettings);
			updateSettings(SettingsType.Bookmark);
			updateSettings(SettingsType.History);
			updateSettings(SettingsType.Hotkey);
			updateSettings(SettingsType.Profiles);
			updateSettings(SettingsType.UserRuntime);
			
			ExitWithKeypress(0);
		}
		
		/// <summary>
		/// Copies to the same name plus ".bak", overwriting any earlier backup; a failure is
		/// reported but not fatal, and the caller then skips the file.
		/// </summary>
		private static bool CreateBackup(String file)
		{
			try
			{
				File.Copy(file,file + ".bak",true);
				return true;
			}
			catch(Exception e)
			{
				ErrorHandler("Error creating backupfile: \n" + e.Message,false);
				return false;
			}
		}
		
		private static void EditFile(String file, String search, String replace)
		{
			TextReader text = null;
			TextWriter newText = null;
			try
			{
				int rc = 0;
				// The file's current text is read first, so each rule applies on top of the ones
				// before it; the backup made before the first rule keeps the original.
				text = new StringReader(File.ReadAllText(file));
				// Opening the writer truncates the file, which is why the whole text is read into
				// memory first.
				newText = new StreamWriter(file,false);
				
				String line;
				while((line = text.ReadLine()) != null)
				{
					// Counts lines, not occurrences: for a line "x=old;y=old" with search "old",
					// both are replaced but rc rises by one. An empty search makes Replace throw,
					// which lands in the fatal catch.
					if(line.Contains(search)) {
						line = line.Replace(search,replace);
						Console.Write(".");
						rc++;
					}
					
					// Every line, changed or not, is written back with WriteLine, so line endings
					// become the platform newline.
					newText.WriteLine(line);
				}
				Console.WriteLine("Sucessfully replaced: {0} lines edited.",rc);
			}
			catch(Exception e)
			{
				ErrorHandler("Error parsing/editing file: \n" + e.Message,true);
			}
			finally
			{
				if(text != null)
				{
					text.Close();
				}
				if(newText != null)
				{
					newText.Flush();
					newText.Close();
				}
			}
		}
		
		/// <summary>
		/// Prints the message; only fatal errors end the process, with exit code 3.
		/// </summary>
		private static void ErrorHandler(String msg, bool fatal)
		{
			Console.WriteLine(msg);
			if(fatal) ExitWithKeypress(3);
		}
		
		/// <summary>
		/// Console.Read blocks until input arrives, so the console stays open before
		/// Environment.Exit ends the process.
		/// </summary>
		private static void ExitWithKeypress(int returncode)
		{
			Console.Write("\nPress any key to exit.");
			Console.Read();
			Environment.Exit(returncode);
		}
		
		private static void updateSettings(SettingsType settingType)
		{
			// The default case keeps this empty list, so an unknown type does nothing beyond its
			// message.
			ArrayList _list = new ArrayList();
			String _file = "";
			switch(settingType)
			{
				case SettingsType.AppSettings:
					_list = alAppsettings;
					_file = Settings.GetFolder(SettingsType.AppSettings) + "nyx-usersettings.xml";
					break;
				case SettingsType.Bookmark:
					_list = alBookmark;
					_file = Settings.GetFolder(SettingsType.Bookmark) + "nyx-bookmarks.xml";
					break;
				case SettingsType.History:
					_list = alHistory;
					_file = Settings.GetFolder(SettingsType.History) + "nyx-history.xml";
					break;
				case SettingsType.Hotkey:
					_list = alHotkey;
					_file = Settings.GetFolder(SettingsType.Hotkey) + "nyx-hotkeys.xml";
					break;
				case SettingsType.Profiles:
					_list = alProfile;
					_file = Settings.GetFolder(SettingsType.Profiles) + "nyx-profiles.xml";
					break;
				case SettingsType.UserRuntime:
					_list = alRuntime;
					_file = Settings.GetFolder(SettingsType.UserRuntime) + "nyx-userruntime.xml";
					break;
				default:
					Console.WriteLine("Could not identify the type of setting.");
					break;
			}
			if(_list.Count > 0) {
				Console.WriteLine("UserSettings: Replacing in " + _file);
				// One backup per file is taken before any rule runs, so it holds the text from
				// before this run.
				if(CreateBackup(_file))
				{
					foreach(Configuration _cfg in _list)
					{
						EditFile(_file,_cfg.Search,_cfg.Replace);
					}
				}
				else
				{
					Console.WriteLine("Skipping file...");
				}
			}		
		}
		
		/// <summary>
		/// Deserializes an XML to an array of Configration objects
		/// </summary>
		/// <param name="file">filename</param>
		public static void DeSerialize(String file)
		{
			StreamReader sr = null;
			// XmlSerializer for Configuration[] expects a root element named ArrayOfConfiguration
			// with Configuration children holding CfgFile, Search and Replace elements.
			XmlSerializer serializer = new XmlSerializer(typeof(Configuration[]));

			try
			{
				sr = File.OpenText(file);
				config = (Configuration[]) serializer.Deserialize(sr);
			}

			catch(Exception e)
			{
				// A missing, unreadable or malformed rules file is fatal.
				ErrorHandler("Error loading Configuration:\n" + e.Message,true);
			}
			finally
			{
				if(sr != null)
				{
					sr.Close();
				}
			}
		}
	}
	
	/// <summary>
	/// Configuration class
	/// </summary>
	public class Configuration
	{
		private SettingsType cfgFile;
		private String search;
		private String replace;

		/// <summary>
		/// Chooses which settings file the rule edits; Search and Replace are the literal,
		/// case-sensitive text pair passed to EditFile.
		/// </summary>
		public SettingsType CfgFile
		{
			get { return cfgFile; }
			set { cfgFile = value; }
		}
		public String Search
		{
			get { return search; }
			set { search = value; }
		}
		public String Replace
		{
			get { return replace; }
			set { replace = value; }
		}
	}
}
