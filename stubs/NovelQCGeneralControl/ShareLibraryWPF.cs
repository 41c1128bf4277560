// Stand-in for the host platform's shared WPF library: its look for a panel, and the pairing of a
// DICOM tag with the table key its value goes to.
using System;
using System.Windows.Controls;

namespace ShareLibraryWPF
{
    public static class StyleChange
    {
        public static void TextTextBlock(Control control)
        {
            control.FontSize = 14;
        }
    }

    public class DicomTagParamPair
    {
        public Dicom.DicomTag tag;
        public String param;
    }
}
