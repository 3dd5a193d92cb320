using System;

namespace PAdESClientSideSigner.Exceptions
{
    /// <summary>
    /// A PAdES aláírás hibája, a felhasználónak szóló üzenettel.
    /// </summary>
    public class InvoiceCreatorPadesException : Exception
    {
        /// <summary>
        /// The message is meant to be shown to the user as it is.
        /// </summary>
        public InvoiceCreatorPadesException(string message) : base(message)
        {
        }
    }
}
