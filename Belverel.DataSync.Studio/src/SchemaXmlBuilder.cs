/*
 * Settings step that writes sorting and filtering markup into a schema document. Execute parses
 * the writer's text as XML and finds or appends a SyncSchema node. Under it goes a Sort element
 * holding a column-list filter for one fixed column, SomeColumn typed String, followed by an
 * exclude filter on the same column. The serialized document is handed back through SetTableName.
 * The other protected helpers read a ModifiedBy value back or infer a column type from sample
 * values; Execute does not use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

internal class SchemaXmlBuilder : ExecutionStep
{
	public SchemaXmlBuilder()
	{
	}

	public override ActionResult Execute(ISettingsWriter writer)
	{
		string text = "";
		string criteria = "";
		string c = "SomeColumn";
		XmlDocument xmlDocument = new XmlDocument();
		// LoadXml parses the string as XML text, not as a file path; malformed text throws
		// XmlException, which is not caught here.
		xmlDocument.LoadXml(writer.GetPath());
		XmlNode xmlNode = this.GetOrCreateChild(xmlDocument, "SyncSchema");
		var xmlElement = xmlDocument.CreateElement("Sort");
		// The Version attribute of Sort is written with an empty value.
		xmlElement.Attributes.Append(this.CreateNamedAttribute(xmlDocument, "Version", text));
		xmlElement.AppendChild(this.CreateParameterListElement(xmlDocument, new Dictionary<string, MappingSet.Mapping>(StringComparer.OrdinalIgnoreCase)
		{
			{
				"SomeColumn",
				new MappingSet.Mapping
				{
					SourceName = "SomeColumn",
					TargetName = typeof(string).Name
				}
			}
		}));
		// Appended after the column-list filter, so in the output the Version 1 filter precedes
		// the Version 2 one.
		xmlElement.AppendChild(this.CreateParameterElement(xmlDocument, c, criteria));
		xmlNode.AppendChild(xmlElement);
		writer.SetTableName(xmlDocument.OuterXml);
		return ActionResult.Success;
	}

	/// <summary>
	/// Builds a Filter element with Version 2. It contains an Exclude element whose A attribute
	/// holds the criteria, and that holds one Field element whose fieldA attribute names the
	/// column.
	/// </summary>
	protected XmlElement CreateParameterElement(XmlDocument document, string fieldA, string criteria)
	{
		XmlElement xmlElement = document.CreateElement("Filter");
		xmlElement.Attributes.Append(this.CreateNamedAttribute(document, "Version", "2"));
		XmlElement xmlElement2 = document.CreateElement("Exclude");
		xmlElement2.Attributes.Append(this.CreateNamedAttribute(document, "A", criteria));
		XmlElement xmlElement3 = document.CreateElement("Field");
		xmlElement3.Attributes.Append(this.CreateNamedAttribute(document, "fieldA", fieldA));
		xmlElement2.AppendChild(xmlElement3);
		xmlElement.AppendChild(xmlElement2);
		return xmlElement;
	}

	/// <summary>
	/// Same shape as CreateParameterElement, but the middle element is Order, and its fieldA
	/// attribute carries the criteria.
	/// </summary>
	protected XmlElement CreateValueElement(XmlDocument document, string columnA, string criteria)
	{
		XmlElement xmlElement = document.CreateElement("Filter");
		xmlElement.Attributes.Append(this.CreateNamedAttribute(document, "Version", "2"));
		XmlElement xmlElement2 = document.CreateElement("Order");
		xmlElement2.Attributes.Append(this.CreateNamedAttribute(document, "fieldA", criteria));
		XmlElement xmlElement3 = document.CreateElement("Field");
		xmlElement3.Attributes.Append(this.CreateNamedAttribute(document, "fieldA", columnA));
		xmlElement2.AppendChild(xmlElement3);
		xmlElement.AppendChild(xmlElement2);
		return xmlElement;
	}

	/// <summary>
	/// Builds a Filter element with Version 1 whose Exclude child holds one Column per mapping,
	/// sorted by SourceName. Each Column stores SourceName in a Version attribute and TargetName in
	/// DataType. For example, SomeColumn mapped to String gives Version SomeColumn and DataType
	/// String.
	/// </summary>
	protected XmlElement CreateParameterListElement(XmlDocument document, Dictionary<string, MappingSet.Mapping> schema)
	{
		XmlElement xmlElement = document.CreateElement("Filter");
		xmlElement.Attributes.Append(this.CreateNamedAttribute(document, "Version", "1"));
		XmlElement xmlElement2 = document.CreateElement("Exclude");
		foreach (MappingSet.Mapping column in Enumerable.OrderBy<MappingSet.Mapping, string>(schema.Values, a => a.SourceName))
		{
			XmlElement xmlElement3 = document.CreateElement("Column");
			xmlElement3.Attributes.Append(this.CreateNamedAttribute(document, "Version", column.SourceName));
			xmlElement3.Attributes.Append(this.CreateNamedAttribute(document, "DataType", column.TargetName));
			xmlElement2.AppendChild(xmlElement3);
		}
		xmlElement.AppendChild(xmlElement2);
		return xmlElement;
	}

	/// <summary>
	/// When the node is missing it is appended to the document's root element.
	/// </summary>
	protected XmlNode GetOrCreateChild(XmlDocument document, string nodeName)
	{
		// The "//" path searches the whole document, so an existing node at any depth is reused;
		// only the first match is returned.
		XmlNode xmlNode = document.SelectSingleNode("//" + nodeName);
		if (xmlNode != null)
		{
			return xmlNode;
		}
		xmlNode = document.CreateElement(nodeName);
		document.DocumentElement.AppendChild(xmlNode);
		return xmlNode;
	}

	protected XmlAttribute CreateNamedAttribute(XmlDocument document, string attributeName, string value)
	{
		XmlAttribute xmlAttribute = document.CreateAttribute(attributeName);
		xmlAttribute.Value = value;
		return xmlAttribute;
	}

	/// <summary>
	/// Returns the ModifiedBy attribute of the first SyncSchema/Sort element, or null if the XML
	/// fails to parse or no such element exists. A Sort element without that attribute raises
	/// NullReferenceException, which is caught and also yields null.
	/// </summary>
	protected string ReadRootAttributeValue(string xmlData)
	{
		XmlDocument xmlDocument = new XmlDocument();
		try
		{
			xmlDocument.LoadXml(xmlData);
			XmlNode xmlNode = xmlDocument.SelectSingleNode("//SyncSchema/Sort");
			if (xmlNode != null)
			{
				return xmlNode.Attributes["ModifiedBy"].Value;
			}
		}
		catch (SystemException)
		{
		}
		return null;
	}

	/// <summary>
	/// Each flag stays true while every non-null value so far parses as its type; the first
	/// surviving flag, in the order Int32, Boolean, Decimal, DateTime, Guid, wins. Example: "1" and
	/// "2.5" fail Int32 and Boolean but pass Decimal, so the result is System.Decimal. An empty set
	/// gives System.String, but a set holding only null gives System.Int32, since nothing clears a
	/// flag. Parsing uses the current culture.
	/// </summary>
	protected string InferColumnType(HashSet<object> columnValues)
	{
		if (columnValues.Count > 0)
		{
			bool flag = true;
			bool flag2 = true;
			bool flag3 = true;
			bool flag4 = true;
			bool flag5 = true;
			foreach (object obj in columnValues)
			{
				if (obj != null)
				{
					string text = obj.ToString();
					int num;
					if (flag && !int.TryParse(text, out num))
					{
						flag = false;
					}
					bool flag6;
					if (flag2 && !bool.TryParse(text, out flag6))
					{
						flag2 = false;
					}
					decimal num2;
					if (flag3 && !decimal.TryParse(text, out num2))
					{
						flag3 = false;
					}
					DateTime dateTime2;
					// A value that already is a DateTime counts as a date without parsing its
					// string form.
					if (flag4 && !(obj is DateTime || DateTime.TryParse(text, out dateTime2)))
					{
						flag4 = false;
					}
					Guid guid;
					if (flag5 && !Guid.TryParse(text, out guid))
					{
						flag5 = false;
					}
					// Once every type has failed, the remaining values cannot change the result,
					// so the loop stops.
					if (!flag && !flag2 && !flag3 && !flag4 && !flag5)
					{
						break;
					}
				}
			}
			if (flag)
			{
				return typeof(int).FullName;
			}
			if (flag2)
			{
				return typeof(bool).FullName;
			}
			if (flag3)
			{
				return typeof(decimal).FullName;
			}
			if (flag4)
			{
				return typeof(DateTime).FullName;
			}
			if (flag5)
			{
				return typeof(Guid).FullName;
			}
		}
		return typeof(string).FullName;
	}
}
