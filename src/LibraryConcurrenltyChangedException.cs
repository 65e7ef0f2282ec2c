/*
 * Defines an exception signalling that the library changed while documentation was being
 * generated.
 */
using System;

namespace PELTELOR.ElreVia.DocExport
{
    public class LibraryConcurrenltyChangedException : ApplicationException
    {

        public LibraryConcurrenltyChangedException()
            : base()
		{

		}




       


        /// <summary>
        /// Replaces the base message with fixed text, since the only constructor passes no message.
        /// </summary>
        public override string Message
        {
			get
			{
				return "Library has been changed during documentation generation.";
			}
		}
    }
}
