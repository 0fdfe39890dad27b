/*
 * Data shapes for desktop triggers. TriggerData carries an action (CREATE or DELETE), a type
 * (hotkey, process or files) and the section for that type. ProcessOutput and TriggerOutput
 * describe what a trigger saw. TriggerOutput has an ordering so that gathered file events can be
 * kept in a sorted set without duplicates.
 */
using System;
using System.Collections.Generic;

namespace ZALLATRA
{
	/// <summary>
	/// The values that TriggerData.action and TriggerData.type are compared against in the
	/// controller.
	/// </summary>
	public class TriggerConstants
	{
        public const string hotKey = "hotkey";
        public const string process = "process";
        public const string files = "files";
		public const string create = "CREATE";
		public const string delete = "DELETE";
	}

	public class TriggerEventConstants
	{
		public const string created = "created";
		public const string modified = "modified";
		public const string renamed = "renamed";
		public const string deleted = "deleted";
	}
	/// <summary>
	/// Which section is read depends on type; for example, type "process" makes the controller
	/// compare process.process_key and ignore the hotkey and files sections.
	/// </summary>
	public class TriggerData : ITriggerData
	{
		public HotkeyTriggerData hotkey { get; set; }
		public ProcessTriggerData process { get; set; }
		public FileSystemTriggerData files { get; set; }
		public string action { get; set; }
		public string type { get; set; }
		public string dms_unique_id { get; set; }
		public string user_workflow_id { get; set; }
		public bool is_debug { get; set; }
		public string locale { get; set; }
		public string zuid { get; set; }
	}

	public class HotkeyTriggerData
	{
		public string generated_key { get; set; }
		public string key { get; set; }
		public KeyModifiers key_modifiers { get; set; }
		public bool block_hotkey { get; set; }
	}

	public class KeyModifiers
	{
		public bool ctrl { get; set; }
		public bool alt { get; set; }
		public bool shift { get; set; }
		public bool win { get; set; }
	}

	public class ProcessTriggerData
	{
		public string process_key { get; set; }
		public ProcessInit process_init { get; set; }
	}

	public class ProcessInit
	{
		public bool stop { get; set; }
		public bool start { get; set; }
	}

	public class ProcessOutput
	{
		/// <summary>
		/// Populate leaves out the Ignore flag, so this setting overrides the serializer-wide
		/// DefaultValueHandling.Ignore. As a result, false values are still written, and a member
		/// missing from incoming JSON is set to its default.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
		public bool started { get; set; }
		[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
		public bool stopped { get; set; }
	}

	public class TriggerOutput : IComparable<TriggerOutput>
	{
		[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
		public bool is_file { get; set; }
		[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
		public bool is_folder { get; set; }
		[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
		public bool created { get; set; }
		[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
		public bool modified { get; set; }
		[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
		public bool renamed { get; set; }
		[Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
		public bool deleted { get; set; }
		public string name { get; set; }
		public string path { get; set; }

		/// <summary>
		/// Orders by the flags, then by name and path (ordinal; null first), so the SortedSet of
		/// gathered events holds each distinct event once.
		/// </summary>
		public int CompareTo(TriggerOutput obj)
		{
			// A null argument sorts before this one, returning 1.
			if (obj == null)
			{
				return 1;
			}
			else if (obj == this)
			{
				// The same reference is equal without comparing any fields.
				return 0;
			}
			// Each flag is compared in turn, and the first difference decides. Since
			// false.CompareTo(true) is -1, an output with is_file false sorts before one with
			// is_file true. Two outputs with the same flags, name and path compare as 0, so a
			// sorted set keeps only one of them.
			int result = is_file.CompareTo(obj.is_file);
			if (result == 0)
			{
				result = is_folder.CompareTo(obj.is_folder);
			}
			if (result == 0)
			{
				result = created.CompareTo(obj.created);
			}
			if (result == 0)
			{
				result = modified.CompareTo(obj.modified);
			}
			if (result == 0)
			{
				result = renamed.CompareTo(obj.renamed);
			}
			if (result == 0)
			{
				result = deleted.CompareTo(obj.deleted);
			}
			if (result == 0)
			{
				result = string.CompareOrdinal(name, obj.name);
			}
			if (result == 0)
			{
				result = string.CompareOrdinal(path, obj.path);
			}
			return result;
		}
	}

	public class FileSystemTriggerData
	{
		public string folder_path { get; set; }
		public bool inc_sub_fol { get; set; }
		public FFTriggerInfo file { get; set; }
		public FFTriggerInfo folder { get; set; }
	}

	public class FFTriggerInfo
	{
		/// <summary>
		/// The @ lets the C# keyword be used as a name; Json.NET maps it to the JSON member
		/// "event".
		/// </summary>
		public List<string> @event { get; set; }
		public string type { get; set; }
		public string name { get; set; }
	}
}
