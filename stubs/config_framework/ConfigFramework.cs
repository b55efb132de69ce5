// STAND-IN for the configuration tool's framework, the host program that loads the configuration
// plug-in. It is not that framework: it holds only the types CConfigRevox.cs and the example use,
// with only the members they call, so the plug-in compiles and runs here.
using System.Collections.Generic;
using System.Xml;

namespace de.oblavio_ha.config_framework
{
	/// <summary>
	/// What the configuration tool calls on a plug-in.
	/// </summary>
	public interface IPlugin
	{
		void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _pim);
		void LoadFromArray(byte[] _data);
		void SaveToArray(out byte[] _data);
		void GetLinks(ref List<CPluginLink> _lst);
		CPluginListItems GetChilds();
		void OnSelectChild(CPluginListItem _child, CGridFields cfg);
		CPluginListItem CreateChild();
		bool DeleteChild(CPluginListItem _child);
		void OnItemChanged(CHsBase _item, ItemChangedTypes _type);
		bool Validate(ref List<CPluginErrorItem> _lst);
		void Free();
		void MoveChildUp(CPluginListItem _child);
		void MoveChildDown(CPluginListItem _child);
		void OnSelectNode(CGridFields _fields);
		void OnGridChanged();
		bool CanAddChilds();
		bool CanDeleteChilds();
		bool CanMoveChilds();
		bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID);
		void DropOverGrid(CHsBase _item, int _fieldID);
		CPluginListItem DropOverList(CHsBase _item);
	}

	public class CPluginImageManager { }

	public class CPluginLink { }

	public class CPluginListItem { }

	public class CPluginListItems { }

	public class CPluginErrorItem { }

	public class CHsBase { }

	public enum ItemChangedTypes { }

	public enum DragDropDestination { }

	/// <summary>
	/// The settings page of a node: its help topic and the fields the tool's grid shows.
	/// </summary>
	public class CGridFields
	{
		public string HelpTopic;
		public List<CGridField> Fields = new List<CGridField>();
	}

	/// <summary>
	/// A grid field, bound to the property named _property of the object _obj.
	/// </summary>
	public abstract class CGridField
	{
		public readonly int ID;
		public readonly string Caption;
		public readonly string HelpText;
		public readonly object Object;
		public readonly string Property;

		protected CGridField(int _id, string _caption, string _helpText, object _obj, string _property)
		{
			ID = _id;
			Caption = _caption;
			HelpText = _helpText;
			Object = _obj;
			Property = _property;
		}
	}

	/// <summary>
	/// A text field.
	/// </summary>
	public class CGridFieldStandard : CGridField
	{
		public CGridFieldStandard(int _id, string _caption, string _helpText, object _obj, string _property)
			: base(_id, _caption, _helpText, _obj, _property) { }
	}

	/// <summary>
	/// A check box, bound to a bool property.
	/// </summary>
	public class CGridFieldCheckbox : CGridField
	{
		public CGridFieldCheckbox(int _id, string _caption, string _helpText, object _obj, string _property)
			: base(_id, _caption, _helpText, _obj, _property) { }
	}
}
