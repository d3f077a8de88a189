/*
 * Stores an arbitrary object on a FrameworkContentElement through its Tag property by wrapping it
 * in a ConversionTag holder, so a payload can be attached and read back later.
 */
namespace DocumentBorders
{
    using System.Windows;

    #region Class ConversionTag

    internal sealed class ConversionTag
    {
        private object payload;

        public ConversionTag()
        {
        }

        public object GetPayload()
        {
            return this.payload;
        }

        public void SetPayload(object value)
        {
            this.payload = value;
        }

        public static void AttachPayload(FrameworkContentElement control, object context)
        {
            ConversionTag existing = control.Tag as ConversionTag;
            // An existing holder is reused, so repeated calls replace the payload rather than
            // nesting wrappers.
            if (existing != null)
            {
                existing.SetPayload(context);
            }
            else
            {
                ConversionTag tag = new ConversionTag();
                tag.SetPayload(context);
                // Any Tag value that is not a ConversionTag is overwritten here.
                control.Tag = tag;
            }
        }

        public static object ReadPayload(FrameworkContentElement control)
        {
            ConversionTag existing = control.Tag as ConversionTag;
            // A Tag that is empty or holds some other type yields null, so a foreign Tag is never
            // returned as a payload.
            if (existing == null)
            {
                return null;
            }

            return existing.GetPayload();
        }
    }
    #endregion
}
