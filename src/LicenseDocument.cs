using System.IO;
using System.Xml;

namespace HardwareFingerprinting
{
	/// <summary>An XML document read by InfoSerializer. Names pass through XmlConvert.EncodeLocalName,
	/// so that a name which is a number is a valid XML name.</summary>
	internal sealed class LicenseDocument
	{
		private readonly XmlDocument document = new XmlDocument();

		internal LicenseDocument(Stream stream)
		{
			this.document.Load(stream);
		}

		internal LicenseDocument(string path)
		{
			this.document.Load(path);
		}

		internal LicenseNode GetRoot()
		{
			return new LicenseNode(this.document.DocumentElement);
		}
	}

	internal sealed class LicenseNode
	{
		private readonly XmlElement element;

		internal LicenseNode(XmlElement element)
		{
			this.element = element;
		}

		internal LicenseNode FindChild(string name)
		{
			XmlElement child = this.element[XmlConvert.EncodeLocalName(name)];
			return child == null ? null : new LicenseNode(child);
		}

		internal string GetAttribute(string name)
		{
			XmlAttribute attribute = this.element.Attributes[XmlConvert.EncodeLocalName(name)];
			return attribute == null ? null : attribute.Value;
		}
	}
}
