// Stand-in for the host platform's image object: an NM instance with its frames, detectors and
// DICOM tag values, as the host builds it from an acquisition.
using System;
using System.Collections.Generic;

using Dicom;

namespace NovelImageObjectNS
{
    public class NovelFrame
    {
        private Array m_pixelData;

        // The nine NM frame vectors: energy window, detector, phase, rotation, R-R interval, time
        // slot, slice, angular view, time slice.
        internal int[] FrameVectors { get; }

        public NovelFrame(int[] frameVectors, Array pixelData)
        {
            FrameVectors = frameVectors;
            m_pixelData = pixelData;
        }

        // Null when the pixels are not of type T.
        public T[] GetPixelData<T>()
        {
            return m_pixelData as T[];
        }
    }

    public class NMDetectorItem
    {
    }

    public class NMDetectorModule
    {
        public List<NMDetectorItem> listDetectorInfoSQ { get; } = new List<NMDetectorItem>();
    }

    public class NovelInstance
    {
        public ushort Width { get; }
        public ushort Height { get; }

        // Row spacing first, then column spacing, in mm.
        public double[] PixelSpacing { get; }

        public NMDetectorModule nMDetectorModule { get; } = new NMDetectorModule();

        public List<NovelFrame> Frames { get; } = new List<NovelFrame>();

        public Dictionary<DicomTag, Object> DicomTagValues { get; } = new Dictionary<DicomTag, Object>();

        public NovelInstance(ushort width, ushort height, double rowSpacing, double columnSpacing)
        {
            Width = width;
            Height = height;
            PixelSpacing = new double[] { rowSpacing, columnSpacing };
        }

        public int GetFrameCount()
        {
            return Frames.Count;
        }

        // Gives the frames, in order, whose vectors match the nine values; -1 matches any value.
        public List<NovelFrame> GetFrame_NM(int nEnergyWindow, int nDetector, int nPhase, int nRotation,
            int nRRInterval, int nTimeSlot, int nSlice, int nAngularView, int nTimeSlice)
        {
            int[] wanted = { nEnergyWindow, nDetector, nPhase, nRotation, nRRInterval, nTimeSlot, nSlice, nAngularView, nTimeSlice };

            return Frames.FindAll(frame =>
            {
                for (int i = 0; i < wanted.Length; i++)
                {
                    if (wanted[i] != -1 && wanted[i] != frame.FrameVectors[i])
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        public T GetDICOMTagValue<T>(DicomTag tag, T defaultValue)
        {
            Object value;
            if (DicomTagValues.TryGetValue(tag, out value) && value is T)
            {
                return (T)value;
            }
            return defaultValue;
        }
    }
}
