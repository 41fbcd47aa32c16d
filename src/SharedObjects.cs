/*
 * Named objects with a string id that persist their public read/write properties as XML attributes
 * through reflection, plus a collection that keys them by id and keeps their names unique
 * regardless of case. Loading goes through ReturnNewXmlObject once per element, then
 * InitCollection. CopyName duplicates an item by writing it to an XML string and reading that
 * string back into a new instance, so only what WriteXml emits is copied.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using System.Linq;
using System.Xml;
using System.Drawing;


namespace ZenriVel.DotNetShared
{
	public abstract class SharedObjectBase
	{
		protected SharedObjectBase(string newid)
		{
			// A null or empty id is replaced by a new GUID string.
			id = String.IsNullOrEmpty(newid) ? Guid.NewGuid().ToString() : newid;
		}

		public string id { get; private set; }
		public string Name { get; set; }



		/// <summary>
		/// For each public read/write property, reads the attribute with exactly the property's
		/// name; a missing or empty attribute leaves the property unchanged, which is also how null
		/// values written by WriteXml come back. Numbers and dates are parsed with the current
		/// culture. Enum names must match one of the enum's names, and Colors are hex ARGB as
		/// WriteXml writes them. Any other type is assigned the raw string. Subclasses' child data
		/// is read afterwards by ReadXmlCollections.
		/// </summary>
		public void ReadXmlAttributes(XmlReader reader)
		{

			foreach (PropertyInfo prop in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{

				if (prop.CanRead && prop.CanWrite)
				{
					string att = reader.GetAttribute(prop.Name);
					if (!String.IsNullOrEmpty(att))
					{

						if (prop.PropertyType.IsEnum)
						{
							prop.SetValue(this, Enum.Parse(prop.PropertyType, att), null);
						}
						else if (prop.PropertyType == typeof(byte))
						{
							prop.SetValue(this, Convert.ToByte(att), null);
						}
						else if (prop.PropertyType == typeof(int))
						{
							prop.SetValue(this, Convert.ToInt32(att), null);
						}
						else if (prop.PropertyType == typeof(decimal))
						{
							prop.SetValue(this, Convert.ToDecimal(att), null);
						}
						else if (prop.PropertyType == typeof(double))
						{
							prop.SetValue(this, Convert.ToDouble(att), null);
						}
						else if (prop.PropertyType == typeof(float))
						{
							prop.SetValue(this, Convert.ToSingle(att), null);
						}
						else if (prop.PropertyType == typeof(bool))
						{
							prop.SetValue(this, Convert.ToBoolean(att), null);
						}
						else if (prop.PropertyType == typeof(DateTime))
						{
							prop.SetValue(this, Convert.ToDateTime(att), null);
						}
						else if (prop.PropertyType == typeof(Color))
						{
							// For example "FF0000FF" parses to -16776961, which is opaque blue.
							prop.SetValue(this, Color.FromArgb(Convert.ToInt32(att, 16)), null);
						}
						else
						{
							prop.SetValue(this, att, null);
						}
					}
				}
			}

			ReadXmlCollections(reader);
		}

		public void WriteXml(XmlWriter writer, string XmlTag)
		{
			writer.WriteStartElement(XmlTag);
			writer.WriteAttributeString("id", id);

			foreach (PropertyInfo prop in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (prop.CanRead && prop.CanWrite)
				{
					// Properties marked XmlIgnore are not written.
					if (!prop.GetCustomAttributes(false).Any(a => a is XmlIgnoreAttribute))
					{
						if (prop.GetValue(this, null) == null)
						{
							writer.WriteAttributeString(prop.Name, string.Empty);
						}
						else if (prop.PropertyType == typeof(Color))
						{
							writer.WriteAttributeString(prop.Name, ((Color)prop.GetValue(this, null)).ToArgb().ToString("X"));
						}
						else
						{
							writer.WriteAttributeString(prop.Name, prop.GetValue(this, null).ToString());
						}
					}

				}
			}
			// Child elements must be written before the element is closed.
			WriteXmlCollections(writer);
			writer.WriteEndElement();
		}
		/// <summary>
		/// Hook for subclasses to write child elements inside their own element.
		/// </summary>
		public virtual void WriteXmlCollections(XmlWriter writer)
		{
		}

		public virtual void ReadXmlCollections(XmlReader reader)
		{
		}

		/// <summary>
		/// Called after an item has been loaded or copied into a collection.
		/// </summary>
		public virtual void Init()
		{

		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Items are keyed by id. Names are unique when compared case-insensitively, but only Add,
	/// Rename and CreateUniqueName enforce this.
	/// </summary>
	public class SharedObjectCollection<T>: ISharedObjectCollection where T : SharedObjectBase, new()
	{
		private readonly Dictionary<string, T> dic = new Dictionary<string, T>();


		public string Add(T newItem)
		{
			if (String.IsNullOrEmpty(newItem.Name))
			{
				// A repeated id makes the dictionary throw even when the name is new.
				throw new Exception("Add failed. Cannot add an item with no name");
			}

			if (FindByName(newItem.Name) != null)
			{
				throw new Exception("Add failed. There is a already an item with name: " + newItem.Name);
			}

			dic.Add(newItem.id, newItem);
			return newItem.id;
		}

		public int Count
		{
			get { return dic.Count; }
		}
		public List<string> NameList()
		{
			var nameList = new List<string>();
			foreach (KeyValuePair<string, T> kvp in dic)
			{
				nameList.Add(kvp.Value.Name);
			}
			return nameList;
		}

		public List<string> IdList()
		{
			return dic.Keys.ToList();
		}

		public List<T> ObjecList()
		{
			return dic.Values.ToList();
		}


		/// <summary>
		/// A linear scan, case-insensitive under the current culture; a null itemName throws.
		/// </summary>
		public T FindByName(string itemName)
		{
			foreach (KeyValuePair<string, T> kvp in dic)
			{
				if (itemName.Equals(kvp.Value.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					return kvp.Value;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Appends a counter that starts at 2: if "Lamp" is taken it tries "Lamp(2)", then
		/// "Lamp(3)", returning the first free name.
		/// </summary>
		public string CreateUniqueName(string baseName)
		{
			var p = FindByName(baseName);
			if (p == null)
			{
				return baseName;
			}
			int x = 1;
			string newName = string.Empty;
			while (p != null)
			{
				x++;
				newName = baseName + "(" + x + ")";
				p = FindByName(newName);
			}
			return newName;
		}

		public T FindById(string id)
		{
			T value;
			if (!String.IsNullOrEmpty(id) && dic.TryGetValue(id, out value))
				return value;

			return default(T);
		}

		/// <summary>
		/// The id is tried first; the name is only used when no item has that id.
		/// </summary>
		public T FindByIdOrName(string id, string itemName)
		{
			var item = FindById(id);
			if (item == null)
			{
				item = FindByName(itemName);
			}
			return item;
		}

		public void RemoveName(string itemName)
		{
			var item = FindByName(itemName);
			if (item == null)
			{
				throw new Exception("Delete failed. Can not find an item with name: " + itemName);
			}
			dic.Remove(item.id);
		}

		/// <summary>
		/// T's simple type name serves as the element name for both writing and finding items.
		/// </summary>
		public string XmlTag
		{
			get { return typeof(T).Name; }
		}

		public T CopyName(string itemName, string newName)
		{
			var curItem = FindByName(itemName);
			if (curItem == null)
			{
				throw new Exception("Copy failed. Cannot find: " + itemName);
			}
			string blankModel;
			using (var blankStringWriter = new StringWriter())
			{
				using (var blankWriter = XmlWriter.Create(blankStringWriter))
				{
					blankWriter.WriteStartDocument();
					curItem.WriteXml(blankWriter, XmlTag);
					blankWriter.WriteEndDocument();
				}
				blankModel = blankStringWriter.ToString();
			}

			// Stays default if no element with the tag is found.
			T newItem = default(T);

			using (var blankReader = new StringReader(blankModel))
			using (var modelReader = XmlReader.Create(blankReader))
			{
				while (modelReader.Read())
				{
					if (modelReader.IsStartElement(XmlTag))
					{
						newItem = new T();
						newItem.ReadXmlAttributes(modelReader);
						// The new name is set before Add so that the uniqueness check applies to
						// it; Add throws if it is empty or taken.
						newItem.Name = newName;
						Add(newItem);
						newItem.Init();
						break;
					}
				}
			}
			return newItem;

		}

		public void Rename(string itemName, string newName)
		{
			if (String.IsNullOrEmpty(newName))
			{
				throw new Exception("Rename failed. New name cannot be blank.");
			}

			// The new name is checked before the item is located, so changing only the case
			// ("lamp" to "Lamp") fails because the item itself matches.
			if (FindByName(newName) != null)
			{
				throw new Exception("Rename failed. There is a already an item with name: " + newName);
			}

			var curItem = FindByName(itemName);
			if (curItem == null)
			{
				throw new Exception("Rename failed. Cannot find item with name: " + itemName);
			}
			curItem.Name = newName;
		}

		public void ClearCollection()
		{
			dic.Clear();
		}

		/// <summary>
		/// Needs T to have a constructor that takes one string. A missing id attribute makes
		/// dic.Add throw, because the raw attribute is used as the key. Name uniqueness is not
		/// checked here.
		/// </summary>
		public T ReturnNewXmlObject(XmlReader reader)
		{
			reader.MoveToContent();
			var newId = reader.GetAttribute("id");
			var newObject = (T)Activator.CreateInstance(typeof(T), new object[] { newId });
			newObject.ReadXmlAttributes(reader);
			dic.Add(newId, newObject);
			return newObject;
		}

		public void ReadXmlObject(XmlReader reader)
		{
			ReturnNewXmlObject(reader);
		}

		/// <summary>
		/// Writes one element per item; the caller supplies any enclosing element.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			foreach (KeyValuePair<string, T> kvp in dic)
			{
				kvp.Value.WriteXml(writer, XmlTag);
			}
		}

		public void InitCollection()
		{
			foreach (KeyValuePair<string, T> kvp in dic)
			{
				kvp.Value.Init();
			}
		}

	}
}
