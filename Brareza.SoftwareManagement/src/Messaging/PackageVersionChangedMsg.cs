using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.Messaging;

namespace Brareza.SoftwareManagement.Messaging
{
	/// <summary>
	/// This message is sent when a software package is updated with a new version of a software component.
	/// </summary>
	[Guid("D8E123E3-DE12-4248-8C1C-508B77713112")]
	public class PackageVersionChangedMsg: NSMessage
	{
		#region Constructor

		/// <summary>
		/// Constructs a new <see cref="PackageVersionChangedMsg"/>.
		/// </summary>
		public PackageVersionChangedMsg(): base(NSMessagePriority.MedHigh)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="PackageVersionChangedMsg"/>.
		/// </summary>
		/// <param name="packageGuid">The guid of the corresponding package.</param>
		public PackageVersionChangedMsg(Guid packageGuid): base(NSMessagePriority.MedHigh)
		{
			// The Guid is the only payload; the parameterless constructor leaves it as Guid.Empty
			// until it is read from XML.
			this.PackageGuid = packageGuid;
		}
		#endregion Constructor

		#region Public Properties

		/// <summary>
		/// The guid of the corresponding package.
		/// </summary>
		public Guid PackageGuid { get; set; }

		#endregion Public Properties
		
		#region Support Methods

		/// <summary>
		/// Add the information specific to this message to the xml.
		/// </summary>
		/// <param name="xmlBuilder"></param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			// Build the base xml message
			base.OnToXml (xmlBuilder);

			// The "B" format writes the Guid with braces, for example "{d8e123e3-...}", and the
			// Guid constructor in OnFromXml accepts that form.
			xmlBuilder.WriteElementString("packageGuid", this.PackageGuid.ToString("B"));
		}

		/// <summary>
		/// Initializes the message from the xml element
		/// </summary>
		/// <param name="messageNode"></param>
		protected override void OnFromXml(XmlElement messageNode)
		{
			base.OnFromXml(messageNode);

			// A missing element leaves PackageGuid unchanged, while malformed text makes the Guid
			// constructor throw.
			XmlNode xmlNode = messageNode.SelectSingleNode("packageGuid");
			if(xmlNode != null)
			{
				this.PackageGuid = new Guid(xmlNode.InnerText);
			}
		}
		#endregion Support Methods

	}
}
