/*
 * Holds a device plugin's connection settings (IP address and port) and a display-inversion flag,
 * exposes them as properties for the configuration grid, and turns them into an XML byte array and
 * back. SaveToArray writes a project root with settings and display children, and LoadFromArray
 * reads those same element and attribute names, so the two must stay in step. Most of the other
 * IPlugin members are empty or return null or false, so the plugin offers no children, links or
 * drop targets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using de.oblavio_ha.config_framework;

namespace plugin_revox
{
	public class CConfigRevox : IPlugin
	{

		/// <summary>
		/// These defaults stay in effect until LoadFromArray reads stored values.
		/// </summary>
		string myIPAddress = "192.168.1.50";
		string myPort = "5524";
		bool myInverse = false;

		public string IPAddress {
			get { return myIPAddress;}
			set { myIPAddress = value;}
		}

		public string Port
		{
			get { return myPort;}
			set { myPort = value;}
		}



		public bool Inverse
		{
			get { return myInverse; }
			set { myInverse = value; }
		}


		public CConfigRevox()
		{

		}


		#region IPlugin Member


		public void Init(string _defaultLang, XmlReader _configXml, CPluginImageManager _pim)
		{
			
		}

		public void LoadFromArray(byte[] _data)
		{
			if(_data != null) {
				// Data that fails to parse partway through must not leave the settings half loaded.
				string oldIPAddress = myIPAddress, oldPort = myPort;
				bool oldInverse = myInverse;
				try {
					XmlReader xmlReader = XmlReader.Create(new MemoryStream(_data));
					xmlReader.MoveToContent();
					string name, tmpStr;
					// An empty root element, such as an empty project element, is skipped entirely
					// and leaves every setting as it was.
					if(!xmlReader.IsEmptyElement) {
						while (xmlReader.Read()) {
							if (xmlReader.NodeType == XmlNodeType.Element) {
								name = xmlReader.Name;
								switch (name) {
									case "settings":
										// GetAttribute returns null for a missing attribute, so a
										// settings element without ipaddress or port sets that
										// property to null rather than keeping the old value.
										IPAddress = xmlReader.GetAttribute("ipaddress");
										Port = xmlReader.GetAttribute("port");
										break;
									case "display":
										tmpStr = xmlReader.GetAttribute("inverse");
										// TryParse writes false on failure, so a missing or
										// unrecognised value such as "yes" turns inversion off
										// instead of keeping the previous state.
										bool.TryParse(tmpStr, out myInverse);
										break;
								}
							}
						}
					}
					xmlReader.Close();
				}
				catch (Exception ex) {
					Console.WriteLine("LoadFromArray() " + ex.Message);
					// Restores all three values saved before parsing, so an exception thrown after
					// settings was read also undoes the new address and port.
					myIPAddress = oldIPAddress;
					myPort = oldPort;
					myInverse = oldInverse;
				}
			}
		}
		

		public void SaveToArray(out byte[] _data)
		{
			MemoryStream memStream = new MemoryStream();

			XmlWriter xmlWriter = XmlWriter.Create(memStream);
			try {
				xmlWriter.WriteStartElement("project");

				xmlWriter.WriteStartElement("settings");
				xmlWriter.WriteAttributeString("ipaddress", IPAddress);
				xmlWriter.WriteAttributeString("port", Port);
				xmlWriter.WriteEndElement();

				xmlWriter.WriteStartElement("display");
				// Boolean.ToString writes "True" or "False", and bool.TryParse in LoadFromArray
				// reads both back.
				xmlWriter.WriteAttributeString("inverse", myInverse.ToString());
				xmlWriter.WriteEndElement();
				
				xmlWriter.WriteEndElement();

				xmlWriter.Flush();
				xmlWriter.Close();

				// ToArray is called only after the writer is closed, so the array holds the
				// complete document.
				_data = memStream.ToArray();
			} catch (Exception ex) {
				Console.WriteLine("SaveToArray() " + ex.Message);
				// On failure the caller gets null instead of a partial document.
				_data = null;
			}

		}

		public void GetLinks(ref List<CPluginLink> _lst)
		{
			
		}

		public CPluginListItems GetChilds()
		{
			return null;
		}

		public void OnSelectChild(CPluginListItem _child, CGridFields cfg)
		{
			
		}

		public CPluginListItem CreateChild()
		{
			return null;
		}

		public bool DeleteChild(CPluginListItem _child)
		{
			return false;
		}

		public void OnItemChanged(CHsBase _item, ItemChangedTypes _type)
		{
    
		}

		public bool Validate(ref List<CPluginErrorItem> _lst)
		{
			return true;
		}

		public void Free()
		{
			
		}

		public void MoveChildUp(CPluginListItem _child)
		{
			
		}

		public void MoveChildDown(CPluginListItem _child)
		{
			
		}

		public void OnSelectNode(CGridFields _fields)
		{
			_fields.HelpTopic = "/html/index.html";

			// The last argument in each of these fields matches this class's property name
			// exactly: IPAddress, Port and Inverse.
			_fields.Fields.Add(new CGridFieldStandard(700, "IP-Adresse", "Hier die IP-Adresse des Revox-Gerätes eintragen. Beispiel: 192.168.0.100", this, "IPAddress"));
			_fields.Fields.Add(new CGridFieldStandard(701, "Port", "Hier den Port des Revox-Gerätes eintragen. Default = 5524", this, "Port"));
			_fields.Fields.Add(new CGridFieldCheckbox(702, "Display invertiert", "Standard = schwarzer Hintergrund, helle Schrift / invertiert = heller Hintergrund, schwarze Schrift", this, "Inverse"));


		}

		public void OnGridChanged()
		{

		}


		public bool CanAddChilds()
		{
			return false;
		}

		public bool CanDeleteChilds()
		{
			return false;
		}

		public bool CanMoveChilds()
		{
			return false;
		}

		public bool CanDrop(DragDropDestination _destination, CHsBase _item, int _fieldID)
		{
			return false;
		}

		public void DropOverGrid(CHsBase _item, int _fieldID)
		{
		}

		public CPluginListItem DropOverList(CHsBase _item)
		{
			return null;
		}

		#endregion
	}
}
