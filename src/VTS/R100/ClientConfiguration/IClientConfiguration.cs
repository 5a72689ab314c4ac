/*
 * Contract for fetching an application's configuration text for a named client;
 * ClientConfigurationReader implements it over one framed TCP exchange.
 */
namespace Galsabex.Payments.VTS.R100.ClientConfiguration
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.IO;
    using System.Xml.Xsl;

    public interface IClientConfiguration
    {
        string ReadApplicationConfig(string client, string application);
    }
}
