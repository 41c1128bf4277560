// Stand-in for the host platform's DICOM information unit: the useful field of view of the
// camera, which the platform takes from its configuration; this camera's is 520 x 400 mm.
namespace DicomInfoManageUnit
{
    public static class DcmFun
    {
        public static float getUFOVWidth()
        {
            return 520.0f;
        }

        public static float getUFOVHeight()
        {
            return 400.0f;
        }
    }
}
