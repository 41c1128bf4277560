// Stand-in for the host platform's wrapper around its native algorithm libraries. It knows the one
// algorithm this plug-in asks for, IntrinsicNonUniformity of QualityControlIndex, and computes it
// here: NEMA integral and differential uniformity of a flood, read from a .par file and its raw data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace AlgorithCSWrapper
{
    public struct St_AlgorithType
    {
        public String strDllName;
        public String strAlgorith;
        public String strParFileName;
        public int nFinshCode;

        public St_AlgorithType(String dllName, String algorith, String parFileName, int finshCode)
        {
            strDllName = dllName;
            strAlgorith = algorith;
            strParFileName = parFileName;
            nFinshCode = finshCode;
        }

        // The folder for a calculation's files, created when missing, ending with a separator.
        public static String GetParamPath()
        {
            String strPath = Path.Combine(Path.GetTempPath(), "NovelQCAlgorithm") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(strPath);
            return strPath;
        }
    }

    public static class AlgorithWrapper
    {
        private const int FinishCode = 0;
        private const int UnknownHandleCode = 1;
        private const int MissingFileCode = 2;
        private const int BadParameterCode = 3;
        private const int ShortDataCode = 4;

        private const int OutputCount = 2;

        // Each handle owns an unmanaged buffer for its output: differential, then integral uniformity.
        private class AlgorithInstance
        {
            public IntPtr pOutput = Marshal.AllocHGlobal(sizeof(float) * OutputCount);
            public int nOutputSize = 0;
        }

        private static readonly Dictionary<IntPtr, AlgorithInstance> s_instances = new Dictionary<IntPtr, AlgorithInstance>();
        private static int s_nLastHandle = 0;

        public static IntPtr InitAlgorith(String strAlgorith, String strParam, String strDllName)
        {
            if (strDllName != "QualityControlIndex" || strAlgorith != "IntrinsicNonUniformity")
            {
                return IntPtr.Zero;
            }

            IntPtr handle = new IntPtr(++s_nLastHandle);
            s_instances.Add(handle, new AlgorithInstance());
            return handle;
        }

        public static int Calculate(IntPtr handle, String strParFile, String strOutput, int nOption)
        {
            AlgorithInstance instance;
            if (!s_instances.TryGetValue(handle, out instance))
            {
                return UnknownHandleCode;
            }
            instance.nOutputSize = 0;

            if (!File.Exists(strParFile))
            {
                return MissingFileCode;
            }

            Dictionary<String, String> par = new Dictionary<String, String>();
            foreach (String strLine in File.ReadAllLines(strParFile))
            {
                int nSeparator = strLine.IndexOf(":=");
                if (nSeparator > 0)
                {
                    par[strLine.Substring(0, nSeparator).Trim()] = strLine.Substring(nSeparator + 2).Trim().TrimEnd(';').Trim();
                }
            }

            float[] fOutput;
            try
            {
                if (!File.Exists(par["RawFrameDataPath"]))
                {
                    return MissingFileCode;
                }

                fOutput = CalculateUniformity(File.ReadAllBytes(par["RawFrameDataPath"]),
                    int.Parse(par["RawFrameDataOffset"]), int.Parse(par["ImageXSize"]), int.Parse(par["ImageYSize"]),
                    float.Parse(par["PixelSizeX"], CultureInfo.CurrentCulture), float.Parse(par["PixelSizeY"], CultureInfo.CurrentCulture),
                    float.Parse(par["UFOVX"], CultureInfo.CurrentCulture), float.Parse(par["UFOVY"], CultureInfo.CurrentCulture),
                    int.Parse(par["OutputSelection"]));
            }
            catch (Exception ex) when (ex is KeyNotFoundException || ex is FormatException || ex is OverflowException)
            {
                return BadParameterCode;
            }

            if (fOutput == null)
            {
                return ShortDataCode;
            }

            Marshal.Copy(fOutput, 0, instance.pOutput, OutputCount);
            instance.nOutputSize = sizeof(float) * OutputCount;
            return FinishCode;
        }

        public static bool GetOutput(IntPtr handle, ref IntPtr pOutputBuffer, ref int nSizeInBytes)
        {
            AlgorithInstance instance;
            if (!s_instances.TryGetValue(handle, out instance))
            {
                return false;
            }

            pOutputBuffer = instance.pOutput;
            nSizeInBytes = instance.nOutputSize;
            return true;
        }

        public static bool UnloadAlgorith(IntPtr handle)
        {
            AlgorithInstance instance;
            if (!s_instances.TryGetValue(handle, out instance))
            {
                return false;
            }

            Marshal.FreeHGlobal(instance.pOutput);
            s_instances.Remove(handle);
            return true;
        }

        public static void UnloadDll()
        {
            foreach (AlgorithInstance instance in s_instances.Values)
            {
                Marshal.FreeHGlobal(instance.pOutput);
            }
            s_instances.Clear();
        }

        // Sums every whole frame of little-endian unsigned 16-bit pixels from the offset, smooths the
        // sum with the nine-point kernel and measures the field that nOutputSelection selects (0 the
        // CFOV, 1 the UFOV). Gives { differential, integral } uniformity in percent, or null when the
        // data hold no whole frame.
        private static float[] CalculateUniformity(byte[] data, int nOffset, int nXSize, int nYSize,
            float fPixelSizeX, float fPixelSizeY, float fUFOVX, float fUFOVY, int nOutputSelection)
        {
            long lFrameBytes = 2L * nXSize * nYSize;
            if (nXSize <= 0 || nYSize <= 0 || nOffset < 0 || data.Length - nOffset < lFrameBytes)
            {
                return null;
            }

            double[] sum = new double[nXSize * nYSize];
            for (long lFrame = nOffset; lFrame + lFrameBytes <= data.Length; lFrame += lFrameBytes)
            {
                for (int i = 0; i < sum.Length; i++)
                {
                    sum[i] += data[lFrame + 2 * i] | (data[lFrame + 2 * i + 1] << 8);
                }
            }

            // Weights 1 2 1 / 2 4 2 / 1 2 1; at the border only the neighbours that exist count.
            double[] smoothed = new double[sum.Length];
            for (int y = 0; y < nYSize; y++)
            {
                for (int x = 0; x < nXSize; x++)
                {
                    double dValue = 0.0, dWeight = 0.0;
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            if (x + dx >= 0 && x + dx < nXSize && y + dy >= 0 && y + dy < nYSize)
                            {
                                int nWeight = (2 - Math.Abs(dx)) * (2 - Math.Abs(dy));
                                dValue += nWeight * sum[(y + dy) * nXSize + x + dx];
                                dWeight += nWeight;
                            }
                        }
                    }
                    smoothed[y * nXSize + x] = dValue / dWeight;
                }
            }

            // The UFOV is centred on the image and kept inside it; the CFOV is its central 75%.
            int nFieldX = Math.Min(nXSize, (int)Math.Round(fUFOVX / fPixelSizeX));
            int nFieldY = Math.Min(nYSize, (int)Math.Round(fUFOVY / fPixelSizeY));
            if (nOutputSelection == 0)
            {
                nFieldX = (int)Math.Round(nFieldX * 0.75);
                nFieldY = (int)Math.Round(nFieldY * 0.75);
            }
            int nX0 = (nXSize - nFieldX) / 2;
            int nY0 = (nYSize - nFieldY) / 2;

            double dMax = double.MinValue, dMin = double.MaxValue, dDifferential = 0.0;
            for (int y = nY0; y < nY0 + nFieldY; y++)
            {
                for (int x = nX0; x < nX0 + nFieldX; x++)
                {
                    double dValue = smoothed[y * nXSize + x];
                    dMax = Math.Max(dMax, dValue);
                    dMin = Math.Min(dMin, dValue);

                    // The runs of five that start here, along the row and along the column.
                    if (x + 5 <= nX0 + nFieldX)
                    {
                        dDifferential = Math.Max(dDifferential, RunUniformity(smoothed, y * nXSize + x, 1));
                    }
                    if (y + 5 <= nY0 + nFieldY)
                    {
                        dDifferential = Math.Max(dDifferential, RunUniformity(smoothed, y * nXSize + x, nXSize));
                    }
                }
            }

            return new float[] { (float)dDifferential, (float)Uniformity(dMax, dMin) };
        }

        private static double RunUniformity(double[] image, int nStart, int nStep)
        {
            double dMax = double.MinValue, dMin = double.MaxValue;
            for (int i = 0; i < 5; i++)
            {
                dMax = Math.Max(dMax, image[nStart + i * nStep]);
                dMin = Math.Min(dMin, image[nStart + i * nStep]);
            }
            return Uniformity(dMax, dMin);
        }

        private static double Uniformity(double dMax, double dMin)
        {
            return dMax + dMin > 0.0 ? 100.0 * (dMax - dMin) / (dMax + dMin) : 0.0;
        }
    }
}
