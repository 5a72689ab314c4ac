/*
 * Exposes an assembly's name, full version text, label and System.Version value.
 */
namespace Galsabex.Payments.VTS.R100.Common.Versioning
{
	using System;
	using System.Windows.Forms;

	public interface IAssemblyVersion
	{
		string Name { get; }
		string FullVersion { get; }
		string Label { get; }
		Version Version { get; }
	}

}
