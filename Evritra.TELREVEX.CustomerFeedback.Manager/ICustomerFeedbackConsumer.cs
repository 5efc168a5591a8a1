using System.Collections.Generic;

namespace Evritra.TELREVEX.CustomerFeedback.Manager
{
    /// <summary>
    /// Implemented by consumer assemblies. The class name must equal the last dot segment of the
    /// assembly name.
    /// </summary>
    public interface ICustomerFeedbackConsumer
    {
        /// <summary>
        /// A WebException ends the upload run and leaves this entry for retry. Any other exception
        /// causes the entry to be skipped.
        /// </summary>
        void Upload( Dictionary<string, string> eventData );
    }
}
