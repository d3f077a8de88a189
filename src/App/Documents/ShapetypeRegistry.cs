#pragma warning disable 1591
using App.Shapes;

namespace App.Documents
{
    /// <summary>
    /// Registry of VML shapetypes by id
    /// </summary>
    internal sealed class ShapetypeRegistry
    {
        private System.Collections.Generic.Dictionary<string, DocumentFormat.OpenXml.Vml.Shapetype> shapetypes;
        private double zoom;

        public ShapetypeRegistry()
        {
            shapetypes = new System.Collections.Generic.Dictionary<string, DocumentFormat.OpenXml.Vml.Shapetype>();
            this.Zoom = 0;
        }

        /// <summary>
        /// Gets or sets the zoom
        /// </summary>
        public double Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }

        /// <summary>
        /// Adds shapetypes in an origin element
        /// </summary>
        /// <param name="element">First parameter</param>
        /// <param name="registry">Second parameter</param>
        public static void RegisterShapetypes(DocumentFormat.OpenXml.OpenXmlElement element, ShapetypeRegistry registry)
        {
            DocumentFormat.OpenXml.Vml.Shapetype shapetype;

            foreach (DocumentFormat.OpenXml.OpenXmlElement child in element.Elements())
            {
                shapetype = child as DocumentFormat.OpenXml.Vml.Shapetype;
                if (shapetype != null)
                    registry.AddShapetype(shapetype);
            }
        }

        public DocumentFormat.OpenXml.Vml.Shapetype FindShapetype(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            if (id[0] == '#')
                id = id.Substring(1); // Removes the leading # sign

            if (shapetypes.ContainsKey(id))
                return shapetypes[id];

            return null;
        }

        /// <summary>
        /// Returns the shapetype referenced by an element
        /// </summary>
        /// <param name="element">First parameter</param>
        /// <returns>Shapetype</returns>
        public DocumentFormat.OpenXml.Vml.Shapetype FindReferencedShapetype(DocumentFormat.OpenXml.OpenXmlElement element)
        {
            string id = (string)ShapeUtilities.GetSimpleTypeProperty(element, ResourceStrings.GetString(1420355912));

            return this.FindShapetype(id);
        }

        /// <summary>
        /// Adds a complete shape type and returns success
        /// </summary>
        /// <param name="shapetype">First parameter</param>
        /// <returns>Success</returns>
        public bool AddShapetype(DocumentFormat.OpenXml.Vml.Shapetype shapetype)
        {
            string id;

            if (shapetype == null)
                return false;

            id = shapetype.Id;

            if (string.IsNullOrEmpty(id))
                return false;

            shapetypes[id] = shapetype;
            return true;
        }
    }
}
