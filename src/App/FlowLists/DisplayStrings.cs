namespace App.FlowLists
{
    internal static class DisplayStrings
    {
        /// <summary>
        /// File name of the default style resource dictionary.
        /// </summary>
        public static string DefaultName { get { return "DocxStyles.xaml"; } }
    } // DisplayStrings
}  //  App.FlowLists
