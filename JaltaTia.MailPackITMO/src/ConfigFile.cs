/*
 * Holds flat string settings in a Hashtable and persists them as an XML file with one root element
 * and one child element per key. Load reads the text inside each element into the table, keeping
 * the first value seen for a key and adding to whatever the table already holds. Save rewrites the
 * whole file from the current keys. The typed getters parse the stored strings and return the
 * caller's default when a value is missing or unparsable.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace JaltaTia.MailPackITMO
{
	public class ConfigFile
	{

		/// <summary>
		/// Keys are element names and values are their raw text content.
		/// </summary>
		private Hashtable ht = new Hashtable();

		public ConfigFile()
		{}
		
		public bool Load(string filename)
		{
			FileStream fs = null;
			try
			{
				//Open the XmlTextReader object on the filename
				fs = new FileStream(filename,FileMode.Open,FileAccess.Read);
				XmlTextReader text = new XmlTextReader(fs);
				// A null resolver means DTDs and external references are not fetched while
				// reading.
				text.XmlResolver = null;
				
				string name = string.Empty;

				// Tracks the most recent start element, and a text node beneath it becomes that
				// key's value. For example, <Enabled>1</Enabled> stores Enabled="1". An empty
				// element such as <X/> has no text node, so it is not stored.
				while (text.Read()) 
				{
					switch (text.NodeType) 
					{
						case XmlNodeType.Element: 
							
							//Get the node name
							name = text.Name;
							break;

						case XmlNodeType.EndElement:
							name = string.Empty;
							break;

						case XmlNodeType.Text:
							
							//Add the element
							if(name != string.Empty  && !ht.ContainsKey(name))
								ht.Add(name,text.Value);
							break;

						case XmlNodeType.Attribute:
							break;
					}
				}
				text.Close();
				fs.Close();
			}
			catch(Exception)
			{
				if(fs != null)
					fs.Close();
				// Any read or parse failure returns false, and keys read before the error stay in
				// the table.
				return false;
			}
			return true;
		}

		public void Save(string filename)
		{
			XmlWriterSettings ws = new XmlWriterSettings();
			ws.CheckCharacters = true;
			ws.Indent = true;
			// Creating the writer overwrites the file. Key order follows the Hashtable's
			// enumeration.
			XmlWriter writer = XmlWriter.Create(filename, ws);
			writer.WriteStartElement("JaltaTia");
			foreach(string key in ht.Keys)
			{
				writer.WriteElementString(key,(string)ht[key]);
			}
			writer.WriteEndElement();
			writer.Close();
		}

		public void AddElement(string name, string val)
		{
			//Add the element or replace its value
			if(!ht.ContainsKey(name))
				ht.Add(name,val);
			else
				ht[name] = val;
		}

		public string GetElement(string name, string defaul)
		{
			if(ht.ContainsKey(name))
				return (string)ht[name];
			else
				return defaul;
		}

		public int GetElementInt(string name, int defaul)
		{
			string number = GetElement(name,string.Empty);

			// A missing, empty or unparsable value returns the default; for example, "abc" gives
			// defaul.
			if(number == string.Empty)
				return defaul;
			
			try 
			{
				return int.Parse(number);
			}
			catch 
			{ 
				return defaul;
			}
		}

		public float GetElementFloat(string name, float defaul)
		{
			string number = GetElement(name,string.Empty);

			if(number == string.Empty)
				return defaul;

			try 
			{
				return float.Parse(number);
			}
			catch 
			{ 
				return defaul;
			}
		}

		public bool ContainsElement(string name)
		{
			return ht.ContainsKey(name);
		}

		public void Clear()
		{
			ht.Clear();
		}
	}

}
