/*
 * Keeps a reactive object's public properties in an XML file inside a chosen folder. SetFolder
 * points the text-file helper at the path and loads any saved values. After the first folder is
 * set, every property change marks the object dirty and, after one quiet second, serializes and
 * writes it. Closing writes any pending change synchronously, then closes the helper. Loading
 * copies only members present in the file, so absent ones keep their defaults, and an unreadable
 * file is deleted.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using ReactiveUI;
using ReactiveUI;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Brivirel.Models.ToXML;

[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor | DynamicallyAccessedMemberTypes.PublicProperties)]
public class ToXMLBase : ReactiveObject, IToXMLBase
{
	/// <summary>
	/// Set only after the first load, so values copied in by that load do not trigger a write back.
	/// </summary>
	bool hasFirstFolder;
	string? Folder;
	readonly IFileTXTIO FileTXTManager;
	readonly XmlSerializer xml;
	Task<bool>? toXMLTask;
	/// <summary>
	/// Dirty flag shared by the change pipeline, the write loop and Closing.
	/// </summary>
	bool isChanged;

	/// <summary>
	/// The file is named after the concrete type minus "ToXML", e.g. PelreniaToXML saves to
	/// Pelrenia.xml in Folder.
	/// </summary>
	string FilePath => Path.Combine(Folder!, GetType().Name.Replace("ToXML", "") + ".xml");

	[MemberNotNullWhen(true, nameof(Folder))]
	public bool? HasFile => !string.IsNullOrWhiteSpace(Folder) ? File.Exists(FilePath) : null;
	/// <summary>
	/// Latest serialized snapshot. A running write loop rereads this field, so a newer snapshot is
	/// picked up on its next pass.
	/// </summary>
	string xmlTemp = string.Empty;

	public ToXMLBase(IFileTXTIO? fileTXTIO = null)
	{
		// An explicit helper wins, then the container's, otherwise construction throws.
		FileTXTManager = fileTXTIO ?? Locator.ConstantContainer.Resolve<IFileTXTIO>() ?? throw new ArgumentNullException(nameof(fileTXTIO));
		// Built for the runtime type, so a derived class's properties are serialized.
		xml = new XmlSerializer(GetType());
		// Do sets the flag before Throttle, so Closing still sees a change made inside the
		// one-second window.
		Changed.Where(x => hasFirstFolder).Do(_ => isChanged = true).Throttle(TimeSpan.FromMilliseconds(1000)).DistinctUntilChanged()
			.Subscribe(_ => WriteXML());
	}

	public void SetFolder(string folder)
	{
		// A null folder is ignored and the previous folder is kept.
		if (folder is null)
		{
			return;
		}
		Folder = folder;
		FileTXTManager.SetPathFile(FilePath);
		ReadXML();
		if (!hasFirstFolder)
		{
			hasFirstFolder = true;
		}
	}

	public void Closing()
	{
		if (isChanged)
		{
			WriteXML(false);
		}
		FileTXTManager.Closing();
	}

	void ReadXML()
	{
		if(string.IsNullOrWhiteSpace(FilePath) || !File.Exists(FilePath))
		{
			return;
		}
		if (!FileTXTManager.ReadTXT())
		{
			// A failed read other than a missing file deletes the file, so the next write
			// recreates it.
			if (FileTXTManager.eRead is not FileNotFoundException)
			{
				File.Delete(FilePath);
			}
			return;
		}
		string xmlText = FileTXTManager.TextResult!;
		if(string.IsNullOrWhiteSpace(xmlText))
		{
			return;
		}
		object XMLdata = Activator.CreateInstance(GetType())!;
		try
		{
			using (StringReader stringReader = new StringReader(xmlText))
			using (XmlReader xmlReader = XmlReader.Create(stringReader))
			{
				XMLdata = xml.Deserialize(xmlReader)!;
			}
			if (XMLdata is not null)
			{
				// For example, a file holding only element X copies X and leaves every other
				// property unchanged.
				OverwritePresentMembers(this, XMLdata, GetType(), xmlText);
				AfterReadXML();
			}
		}
		catch (Exception)
		{
			// Any parse or copy error deletes the file.
			if (File.Exists(FilePath))
			{
				File.Delete(FilePath);
			}
		}
	}

	protected virtual void AfterReadXML()
	{

	}
	/// <summary>
	/// Once a folder is set, these assignments also go through the change pipeline and get saved.
	/// </summary>
	public void RestoreDefaults()
	{
		object _default = Activator.CreateInstance(GetType())!;
		foreach (PropertyInfo _info in GetType().GetProperties())
		{
			if (_info.CanRead && _info.CanWrite)
			{
				_info.SetValue(this, _info.GetValue(_default));
			}
		}
	}

	static void OverwritePresentMembers(object target, object source, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] Type type, string xmlText)
	{
		HashSet<string> presentMemberNames = GetPresentMemberNames(xmlText);

		foreach (PropertyInfo _info in type.GetProperties())
		{
			if (_info.CanWrite && presentMemberNames.Contains(GetXmlMemberName(_info)))
			{
				_info.SetValue(target, _info.GetValue(source));
			}
		}
	}

	static HashSet<string> GetPresentMemberNames(string xmlText)
	{
		HashSet<string> presentMemberNames = new(StringComparer.Ordinal);

		try
		{
			XElement? root = XDocument.Parse(xmlText).Root;

			if (root is null)
			{
				return presentMemberNames;
			}

			// Members can be stored as child elements or as root attributes, so both are
			// collected.
			foreach (XElement child in root.Elements())
			{
				presentMemberNames.Add(child.Name.LocalName);
			}

			foreach (XAttribute attribute in root.Attributes())
			{
				if (!attribute.IsNamespaceDeclaration)
				{
					presentMemberNames.Add(attribute.Name.LocalName);
				}
			}
		}
		catch
		{
		}

		// If the XML fails to parse, the set is empty and nothing is copied.
		return presentMemberNames;
	}

	/// <summary>
	/// Explicit XmlElement, XmlAttribute and XmlArray names are checked in that order, falling back
	/// to the property name.
	/// </summary>
	static string GetXmlMemberName(PropertyInfo property)
	{
		XmlElementAttribute? elementAttribute = property.GetCustomAttribute<XmlElementAttribute>();
		if (elementAttribute is not null)
		{
			string? localName = elementAttribute.ElementName;
			if (localName is not null && localName.Length > 0)
			{
				return elementAttribute.ElementName;
			}
		}

		XmlAttributeAttribute? attributeAttribute = property.GetCustomAttribute<XmlAttributeAttribute>();
		if (attributeAttribute is not null)
		{
			string? localName = attributeAttribute.AttributeName;
			if (localName is not null && localName.Length > 0)
			{
				return attributeAttribute.AttributeName;
			}
		}

		XmlArrayAttribute? arrayAttribute = property.GetCustomAttribute<XmlArrayAttribute>();
		if (arrayAttribute is not null)
		{
			string? localName = arrayAttribute.ElementName;
			if (localName is not null && localName.Length > 0)
			{
				return arrayAttribute.ElementName;
			}
		}

		return property.Name;
	}

	async void WriteXML(bool isAsync = true)
	{
		if (string.IsNullOrWhiteSpace(Folder))
		{
			return;
		}
		if (!isChanged)
		{
			// Forces at least one pass of the write loop.
			isChanged = true;
		}
		using(StringWriter stringWriter = new StringWriter())
		using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { Indent = true }))
		{
			xml.Serialize(xmlWriter, this);
			xmlTemp = stringWriter.ToString();
		}
		// While a write is running, only xmlTemp is refreshed, and the running loop writes it on
		// its next pass.
		if (toXMLTask is null || toXMLTask.IsCompleted)
		{
			string? temp = null;
			while (isChanged)
			{
				isChanged = false;
				// Stops when the snapshot equals the one just written, e.g. a change that
				// reproduced identical XML.
				if (temp is not null && temp.CompareTo(xmlTemp) == 0)
				{
					return;
				}
				temp = xmlTemp[..];
				// The lambda reads xmlTemp when it runs, not temp.
				toXMLTask = new Task<bool>(() => FileTXTManager.WriteTXT(xmlTemp));
				toXMLTask.Start();
				if (isAsync)
				{
					_ = await toXMLTask;
				}
				else
				{
					// The synchronous path used by Closing blocks until the write finishes.
					toXMLTask.Wait();
					_ = toXMLTask.Result;
				}
			}
		}
	}
}

/// <summary>
/// The owner calls SetFolder once a folder is known and Closing at shutdown.
/// </summary>
public interface IToXMLBase
{
	void SetFolder(string folder);
	void Closing();
}
