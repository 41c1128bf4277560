// Stand-in for the DICOM library's tag type (fo-dicom is not served here): the tags the plug-in
// reads, each one instance, so they can key a dictionary.
namespace Dicom
{
    public sealed class DicomTag
    {
        public static readonly DicomTag PatientName = new DicomTag(0x0010, 0x0010);
        public static readonly DicomTag StudyID = new DicomTag(0x0020, 0x0010);
        public static readonly DicomTag SeriesDescription = new DicomTag(0x0008, 0x103E);
        public static readonly DicomTag BodyPartExamined = new DicomTag(0x0018, 0x0015);

        public ushort Group { get; }
        public ushort Element { get; }

        public DicomTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }
    }
}
