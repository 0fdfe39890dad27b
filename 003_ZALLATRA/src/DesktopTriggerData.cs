using System;
using System.Collections.Generic;

namespace ZALLATRA
{
	public class TriggerConstants
	{
        public const string hotKey = "hotkey";
        public const string process = "process";
        public const string files = "files";
		/// <summary>
		/// Action values compared exactly, so case matters.
		/// </summary>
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
		/// Populate with the serializer's default-ignore setting still writes false values, so the
		/// server always sees both flags.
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
		/// Gives an equality test, not an ordering: any difference returns 1, never -1.
		/// </summary>
		public int CompareTo(TriggerOutput obj)
		{
			// A null argument sorts after this one, returning 1.
			if (obj == null)
			{
				return 1;
			}
			else if (obj == this)
			{
				return 0;
			}
			else
			{
				if (is_file.CompareTo(obj.is_file) == 0)
				{
					if (is_folder.CompareTo(obj.is_folder) == 0)
					{
						if (created.CompareTo(obj.created) == 0)
						{
							if (modified.CompareTo(obj.modified) == 0)
							{
								if (renamed.CompareTo(obj.renamed) == 0)
								{
									if (deleted.CompareTo(obj.deleted) == 0)
									{
										// Throws if name or path is null on this instance.
										if (name.CompareTo(obj.name) == 0)
										{
											if (path.CompareTo(obj.path) == 0)
											{
												return 0;
											}
										}
									}
								}
							}
						}
					}
				}
				return 1;
			}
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
		/// Escaped because event is a C# keyword; serialized as "event".
		/// </summary>
		public List<string> @event { get; set; }
		public string type { get; set; }
		public string name { get; set; }
	}
}
