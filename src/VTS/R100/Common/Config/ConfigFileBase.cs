using System;
using System.Xml;
using System.IO;
using System.Text;
using Galsabex.Payments.Core;


namespace Galsabex.Payments.VTS.R100.Common.Config
{
	/// <summary>
	/// Base class for versioned xml config files.
	/// </summary>
	public abstract class ConfigFileBase
	{
		/// <summary>
		/// Xml node ref.
		/// </summary>
		private const string XmlVersion = "version";

		/// <summary>
		/// Xml node ref.
		/// </summary>
		private const string XmlConfig = "config";

		// -------------------------------------------------------------------------------------
		// Statics 
		
		/// <summary>
		/// Builds the application config filename.
		/// </summary>
		/// <returns></returns>
		public static string GetClientsConfigFilePath(string configName, string applicationName) 
		{
			string applicationBasePath = GetClientsConfigPath(applicationName);

			// For example, configName "PIP-N" gives the file name "PIP-N.config.xml.txt" inside
			// the application's config directory.
			string configFilePath = Path.Combine(applicationBasePath, 
				string.Format("{0}.config.xml.txt", configName));

			return configFilePath;
		}


		/// <summary>
		/// Builds the application config directory.
		/// </summary>
		/// <param name="applicationName"></param>
		/// <returns></returns>
		public static string GetClientsConfigPath(string applicationName) 
		{
			// A null, empty or whitespace-only name falls back to the shared "Default" location.
			if(applicationName == null || (applicationName != null && applicationName.Trim().Length <= 0))
			{
				applicationName = "Default"; // Backwards compatibility
			}

			return ComponentLocator.GetClientConfigurationLocation(ConfigUtils.MachineName, applicationName);
		}

		
		/// <summary>
		/// Navigates to a child node within a given node.
		/// </summary>
		/// <param name="node">The parent node.</param>
		/// <param name="name">The child node name.</param>
		/// <returns>The node, or null if not found.</returns>
		public static XmlNode FindNode(XmlNode node, string name) 
		{
			return node.SelectSingleNode(name);
		}

		
		// -------------------------------------------------------------------------------------
		// Member methods

        /// <summary>
        /// Writes this to the config file of the given application.
        /// </summary>
        /// <param name="applicationName"></param>
        public void ToXml(string applicationName) 
		{
			string filePath = GetClientsConfigFilePath(this.configName_, applicationName);

			string path = Path.GetDirectoryName(filePath);
			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

            // Disposing the writer closes the file, so it is released even when ToXmlInternal
            // throws.
            using(XmlTextWriter writer = new XmlTextWriter(filePath, Encoding.UTF8)) 
            {
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                ToXml(writer);
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes this to given xml writer.
        /// </summary>
        /// <param name="writer"></param>
        public void ToXml(XmlWriter writer) 
        {
            // Layout: a root element named after the config, holding a version element followed by
            // a config element with the subclass's settings. FromXml reads back the same shape.
            writer.WriteStartElement(this.configName_);
            writer.WriteElementString(XmlVersion, Convert.ToString(this.Version));
            
            writer.WriteStartElement(XmlConfig);
            
            this.ToXmlInternal(writer);

            writer.WriteEndElement(); // XmlConfig

            writer.WriteEndElement(); // configName_
        }


        /// <summary>
        /// CTOR.
        /// </summary>
        protected ConfigFileBase(string configName, Version version) 
		{
			this.configName_ = configName;
            version_ = version;
		}

		/// <summary>
		/// Populates this instance from xml.
		/// </summary>
		/// <param name="node"></param>
        protected void FromXml(XmlNode node) 
		{
			// Throws if the version element is missing, because versionNode is then null; an unparsable
			// version string also throws.
			XmlNode versionNode = FindNode(node, XmlVersion);
			this.loadedVersion_ = new Version(versionNode.InnerText);

			XmlNode configNode = FindNode(node, XmlConfig);

			// A missing config element passes null to FromXmlInternal, which overrides must
			// handle.
			this.FromXmlInternal(configNode);
		}

		/// <summary>
		/// Writes this to given xml writer.
		/// </summary>
		/// <param name="writer"></param>
		protected virtual void ToXmlInternal(XmlWriter writer) 
		{
		}

		/// <summary>
		/// Populates this from given xml node.
		/// </summary>
		/// <param name="node"></param>
		protected virtual void FromXmlInternal(XmlNode node) 
		{
		}

		/// <summary>
		/// Version of this object.
		/// </summary>
		public Version Version
		{
			get
			{
				return version_;
			}
		}
		
		/// <summary>
		/// Version of loaded data.
		/// </summary>
		public Version LoadedVersion
		{
			get
			{
				return this.loadedVersion_;
			}
		}

		private string configName_;

		private Version version_;

		private Version loadedVersion_;
    }
}
