/*
 * Tests CConfigRevox without any running host. The first test saves settings with SaveToArray and
 * loads them back with LoadFromArray. Another checks that the fields OnSelectNode lists match
 * properties of the right type. A third shows which input LoadFromArray applies and which it
 * ignores, and the last checks the child and drag-and-drop members.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using de.oblavio_ha.config_framework;
using plugin_revox;
using Xunit;

namespace tests
{
	public class ConfigRevoxTests
	{
		/// <summary>
		/// Starts from known non-default values so a test can tell whether LoadFromArray overwrote
		/// them or kept them; a null argument is passed on as null instead of being encoded.
		/// </summary>
		static CConfigRevox load(string _xml)
		{
			CConfigRevox plugin = new CConfigRevox { IPAddress = "10.0.0.9", Port = "1", Inverse = true };
			plugin.LoadFromArray(_xml == null ? null : Encoding.UTF8.GetBytes(_xml));
			return plugin;
		}

		[Fact]
		public void SaveThenLoadGivesBackTheSettings()
		{
			byte[] data;
			new CConfigRevox { IPAddress = "127.0.0.1", Port = "5600", Inverse = true }.SaveToArray(out data);

			CConfigRevox loaded = new CConfigRevox();
			loaded.LoadFromArray(data);

			Assert.Equal("127.0.0.1", loaded.IPAddress);
			Assert.Equal("5600", loaded.Port);
			Assert.True(loaded.Inverse);
		}

		[Fact]
		public void SettingsPageBindsItsFieldsToProperties()
		{
			CGridFields fields = new CGridFields();
			new CConfigRevox().OnSelectNode(fields);

			Assert.Equal("/html/index.html", fields.HelpTopic);
			// Order matters here: the fields must appear as address, port, then inverse.
			Assert.Equal(new[] { "IPAddress", "Port", "Inverse" }, fields.Fields.Select(f => f.Property));
			foreach (CGridField field in fields.Fields) {
				var property = typeof(CConfigRevox).GetProperty(field.Property);
				Assert.NotNull(property);
				// Checkbox fields must map to bool properties and every other field to string, so
				// a renamed property or changed type fails here.
				Assert.Equal(field is CGridFieldCheckbox ? typeof(bool) : typeof(string), property.PropertyType);
			}
		}

		[Fact]
		public void LoadBranches()
		{
			// Missing attributes: address and port become null, inverse is reset to false.
			CConfigRevox plugin = load("<project><settings/><display/></project>");
			Assert.Null(plugin.IPAddress);
			Assert.Null(plugin.Port);
			Assert.False(plugin.Inverse);

			// A self-closing root, unreadable or cut-off data and no data keep what was there.
			foreach (string xml in new[] { "<project/>", "not xml", "<project><settings ipaddress=\"1.2.3.4\" port=\"9\"/>", null }) {
				// Each input gets a freshly preset object, so the asserts only pass if that load
				// left the presets untouched.
				plugin = load(xml);
				Assert.Equal("10.0.0.9", plugin.IPAddress);
				Assert.Equal("1", plugin.Port);
				Assert.True(plugin.Inverse);
			}
		}

		[Fact]
		public void RestOfThePluginSurfaceHasNoChildrenAndNoDrop()
		{
			CConfigRevox plugin = new CConfigRevox();
			List<CPluginErrorItem> errors = new List<CPluginErrorItem>();

			Assert.Null(plugin.GetChilds());
			Assert.Null(plugin.CreateChild());
			Assert.False(plugin.CanAddChilds() || plugin.CanDeleteChilds() || plugin.CanMoveChilds());
			Assert.True(plugin.Validate(ref errors));
			// A default destination, null payload and zero are enough to check that CanDrop
			// refuses.
			Assert.False(plugin.CanDrop(default(DragDropDestination), null, 0));
			Assert.Null(plugin.DropOverList(null));
		}
	}
}
