namespace App.FlowLists
{
    internal static class DisplayStrings
    {
        /// <summary>
        /// Word's automatic colour value.
        /// </summary>
        public static string AutoColor { get { return "auto"; } }
    } // DisplayStrings
}  //  App.FlowLists
