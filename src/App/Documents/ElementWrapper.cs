using System.Diagnostics.CodeAnalysis;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace App.Documents
{
    /// <summary>
    /// Wrapper around an <see cref="OpenXmlElement"/>.
    /// </summary>
    internal sealed class ElementWrapper
    {
        /// <summary>
        /// The element is stored as given, and null is not rejected.
        /// </summary>
        public ElementWrapper(OpenXmlElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// The Open XML element.
        /// </summary>
        private OpenXmlElement element;

        /// <summary>
        /// Gets the Open XML element.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Reserved for future.")]
        public OpenXmlElement Element
        {
            // Returns the same instance that was passed to the constructor.
            get { return this.element; }
        }
    }
}
