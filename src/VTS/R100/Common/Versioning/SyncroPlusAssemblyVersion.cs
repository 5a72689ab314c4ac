/*
 * Wraps an Assembly and reports its name, its version number and the label from its informational
 * version attribute; the label is read once, at construction. The static factories build instances
 * either for the calling assembly or for each assembly it references directly. Referenced
 * assemblies whose names begin with system, mscorlib or microsoft, in any case, are left out, and
 * any that fail to load are skipped. FullVersion joins the version number and the label, and
 * ToString returns FullVersion.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Galsabex.Payments.VTS.R100.Common.Versioning
{
    /// <summary>
    /// IAssemblyVersion implementation for the Galsabex VTS Client.
    /// </summary>
    public class SyncroPlusAssemblyVersion : IAssemblyVersion
    {
        private Assembly assembly_;

        private string informationalVersion_;

        public SyncroPlusAssemblyVersion(Assembly assembly)
        {
            this.assembly_ = assembly;

            this.LoadMetadata();
        }

        public static IAssemblyVersion GetExecutingVersion()
        {
            // GetCallingAssembly gives the assembly of the method that called GetExecutingVersion,
            // not this class's own assembly, so each caller gets its own version.
            return new SyncroPlusAssemblyVersion(System.Reflection.Assembly.GetCallingAssembly());
        }

        public static IAssemblyVersion[] GetReferencedVersions()
        {
            // The references listed are those of the caller's assembly only; references of those
            // references are not followed, so only direct references appear.
            Assembly assembly = System.Reflection.Assembly.GetCallingAssembly();

            //Iteratre through any referenced assemblies
            AssemblyName[] referenced = assembly.GetReferencedAssemblies();

            List<AssemblyName> included = new List<AssemblyName>();

            foreach (AssemblyName name in referenced)
            {
                //Filter out certain subassemblies
                if (!SyncroPlusAssemblyVersion.IsAssemblyExcluded(name))
                {
                    included.Add(name);
                }
            }

            Assembly loaded;

            List<IAssemblyVersion> versions = new List<IAssemblyVersion>();

            foreach (AssemblyName name in included)
            {
                try
                {
                    // Assembly.Load can throw when a reference cannot be found or loaded; such an
                    // entry is dropped, so the result can be shorter than the filtered list.
                    loaded = Assembly.Load(name);

                    versions.Add(new SyncroPlusAssemblyVersion(loaded));
                }
                catch
                {
                    //Ignore
                }
            }

            return versions.ToArray();
        }

        public override string ToString()
        {
            return this.FullVersion;
        }

        private static bool IsAssemblyExcluded(AssemblyName name)
        {
            // Matching is by prefix on the lower-cased simple name, so e.g. System.Xml, mscorlib
            // and Microsoft.CSharp are all excluded, as is any other name that starts with those
            // letters.
            string lower = name.Name.ToLower();

            bool isExcluded = false;

            //By design we do not report on assemblies that have a versioning scheme that has been adpoted by Galsabex as deviating from the main framework
            if (lower.StartsWith("system") || lower.StartsWith("mscorlib") || lower.StartsWith("microsoft"))
            {
                isExcluded = true;
            }

            return isExcluded;
        }

        private void LoadMetadata()
        {
            // Starting from an empty string means an assembly without an informational version
            // attribute gives an empty Label and a FullVersion with no suffix.
            this.informationalVersion_ = String.Empty;

            Object[] attributes = this.assembly_.GetCustomAttributes(false);

            foreach (Object attribute in attributes)
            {
                if (attribute is System.Reflection.AssemblyInformationalVersionAttribute)
                {
                    AssemblyInformationalVersionAttribute version = (AssemblyInformationalVersionAttribute)attribute;

                    this.informationalVersion_ = version.InformationalVersion;
                }
            }
        }

        #region IAssemblyVersion Members

        /// <summary>
        /// The assembly name  for this entry.
        /// </summary>
        public string Name
        {
            get
            {
                return this.assembly_.GetName().Name;
            }
        }

        /// <summary>
        /// Returns the assembly's version withe the label appended if defined.
        /// </summary>
        public string FullVersion
        {
            get
            {
                string version = assembly_.GetName().Version.ToString();

                if (!String.IsNullOrEmpty(informationalVersion_))
                {
                    version += String.Format(" ({0})", this.informationalVersion_);
                }

                return version;
            }
        }

        public string Label
        {
            get
            {
                return this.informationalVersion_;
            }
        }

        public Version Version
        {
            get
            {
                return this.assembly_.GetName().Version;
            }
        }

        #endregion
    }
}
