using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Engine;
using Newtonsoft.Json;

namespace PELTELOR.ElreVia.DocExport
{
    /// <summary>
    /// Command-line option that requests a documentation export. It is optional, cannot be given
    /// more than once and is not an alias of another option.
    /// </summary>
    [TypeGuid("{0A5081E7-96E4-4154-8764-EDA157A1DD5B}")]
    public class DocExportCommandLineOption : ICommandLineOptionDescription
    {
        /// <summary>
        /// Shared with the event listener, which reads the option value under this name.
        /// </summary>
        internal const string CMDLINE_NAME = "docexport";

        #region ICommandLineOptionDescription Members

        /// <summary>
        /// Allow multiple specifications?
        /// Note: option name must be unique. Alias of own option is denied.
        /// </summary>
        public bool Unique {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Name of command line option
        /// </summary>
        public string CmdName {
            get
            {
                return CMDLINE_NAME;
            }
        }

        /// <summary>
        /// Description of command line option
        /// </summary>
        public string CmdDescription {
            get
            {
                return Resources.DocExportOutputOption_Description;
            }
        }

        /// <summary>
        /// Is option required?
        /// </summary>
        public bool Mandatory {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// option alias
        /// </summary>
        public string AliasFor {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Default value of command line option.
        /// </summary>
        public string DefaultValue {
            get
            {
                return String.Empty;
            }
        }
        #endregion

        #region ICommandLineOption Members

        /// <summary>
        /// Any value is accepted here; the listener splits it into a library path and an optional
        /// output file.
        /// </summary>
        public void Check(string value)
        {
            // nothing to check here
        }
        #endregion
    }
}
