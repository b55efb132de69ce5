using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using de.oblavio_ha.config_framework;
using plugin_revox;

namespace config_example
{
	/// <summary>
	/// Does the configuration tool's part for CConfigRevox: loads a settings file, shows the
	/// settings page, applies edits through the bound property names and saves.
	/// Usage: ConfigExample.exe settings.xml [Property=value ...]
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1) {
				Console.WriteLine("usage: ConfigExample.exe <settings file> [Property=value ...]");
				return 1;
			}

			CConfigRevox plugin = new CConfigRevox();
			if (File.Exists(args[0]))
				plugin.LoadFromArray(File.ReadAllBytes(args[0]));

			CGridFields fields = new CGridFields();
			plugin.OnSelectNode(fields);
			Console.WriteLine("help: " + fields.HelpTopic);
			foreach (CGridField field in fields.Fields)
				Console.WriteLine("{0} ({1}) = {2}", field.Caption, field.Property,
					field.Object.GetType().GetProperty(field.Property).GetValue(field.Object));

			// The grid writes an edited value through the property name its field is bound to.
			for (int i = 1; i < args.Length; i++) {
				string[] edit = args[i].Split(new[] { '=' }, 2);
				var property = plugin.GetType().GetProperty(edit[0]);
				property.SetValue(plugin, Convert.ChangeType(edit[1], property.PropertyType));
			}

			List<CPluginErrorItem> errors = new List<CPluginErrorItem>();
			if (!plugin.Validate(ref errors)) {
				Console.WriteLine("invalid settings");
				return 1;
			}

			byte[] data;
			plugin.SaveToArray(out data);
			File.WriteAllBytes(args[0], data);
			Console.WriteLine(Encoding.UTF8.GetString(data));
			return 0;
		}
	}
}
