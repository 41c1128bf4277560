/*
 * Provides the plugin entry point that hands out a creator, the creator that builds the
 * flood-field non-uniformity activity by class name, and the per-detector unit that runs the
 * calculation through a native algorithm. Calculate on IFFNUProcessUnit stamps the QC time, fills
 * IFFNUParam from the input image, and writes two .par files from a template: the CFOV file with
 * output selection 0 and the UFOV file with 1. It then dumps the detector's frames as raw 16-bit
 * data and runs the algorithm once per .par file, copying two floats from each run into
 * IFFNUResultsParam. SetInputData must come before Calculate, and Release frees the handle the
 * constructor loads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Windows.Controls;

using NovelGeneralFactoryNS;
using NovelProtocolInterface;
using NovelGeneralCreatorNS;
using NovelGeneralActivity;

using NovelImageObjectNS;


using System.IO;
using System.Diagnostics;
using System.Windows;
using ShareLibraryWPF;
using NovelQCGeneralControl;

using AlgorithCSWrapper;
using DicomInfoManageUnit;
using System.Security.Cryptography;
using NovelPathHelper;


namespace NovelGeneralFactoryNS
{
    //动态加载使用的工厂类
    public class DllMain
    {
        // 类需要动态创建的时候，会通过这个接口来创建类的实例
        public NovelGeneralCreatorNS.INovelGeneralCreator CreateGFCreator()
        {
            // A new creator is built on every call, so callers do not share one instance.
            return new NovelQCIntrinsicFloodFieldNonUniformityActivityNS.NovelGFCreator();
        }

    }
}


namespace NovelQCIntrinsicFloodFieldNonUniformityActivityNS
{
    /// <summary>
    /// Values written into the .par files; PrepareParam overwrites every field before each run, so
    /// the defaults here only show the expected units and sizes.
    /// </summary>
    public class IFFNUParam
    {
        /// <summary>
        /// PrepareParam sets this to the timestamped Input.dat path that SaveInputDataFile then
        /// fills.
        /// </summary>
        public String strRawFrameDataPath = "";       //探测器感兴趣区图像数据路径
        public int nRawFrameDataOffset = 0;               //探测器原始图像数据偏移量


        public int nImageXSize = 2048;                     //探测器感兴趣区图像矩阵宽度，需要与实际数据相配
        public int nImageYSize = 2048;                     //探测器感兴趣区图像矩阵高度，需要与实际数据相配

        public float fPixelSizeX = 1.0f;                    //探测器感兴趣区图像采样间隔X值
        public float fPixelSizeY = 1.0f;                    //探测器感兴趣区图像采样间隔Y值

        public float fUFOVX = 520.0f;                    //即要分析区域宽度
        public float fUFOVY = 400.0f;                    //即要分析区域高度

        /// <summary>
        /// 0 when writing the CFOV file and 1 when writing the UFOV file, as set in PrepareParam.
        /// </summary>
        public int nOutputSelection = 0;      //指定要分析的视野

    }

    /// <summary>
    /// Filled by IFFNUProcessUnit.Calculate; each DU/IU pair comes from output elements 0 and 1 of
    /// one native run.
    /// </summary>
    public class IFFNUResultsParam
    {
        /// <summary>
        /// Set to the current time at the start of every Calculate, even when the run later fails.
        /// </summary>
        public DateTime dtQC;
        public DateTime dtAcq;
        /// <summary>
        /// Overwritten by SetInputData with the detector number the unit was given.
        /// </summary>
        public int nDetectorSn = 1;                //序号 从1开始

        public String strIsotope = "";

        public float fCFOV_DU = 0.0f;
        public float fCFOV_IU = 0.0f;
        public float fUFOV_DU = 0.0f;
        public float fUFOV_IU = 0.0f;
    }

    internal class IFFNUParam_InputFile
    {
        /// <summary>
        /// Keys searched for in each template line; their order must match Iffnu_Setting, because
        /// the index found is cast straight to that enum.
        /// </summary>
        public static readonly String[] Iffnu_Setting_String =
        {
            "RawFrameDataPath:= ",         //0
            "RawFrameDataOffset:= ",         //1
            "ImageXSize:= ",         //2
            "ImageYSize:= ",         //3
            "PixelSizeX:= ",         //4
            "PixelSizeY:= ",         //5
            "UFOVX:= ",         //6
            "UFOVY:= ",         //7
            "OutputSelection:= "         //8
        };

        /// <summary>
        /// Iffnu_Total_Number equals the key count (9) and has no case in the switch.
        /// </summary>
        private enum Iffnu_Setting
        {
            Iffnu_RawFrameDataPath = 0,
            Iffnu_RawFrameDataOffset,
            Iffnu_ImageXSize,
            Iffnu_ImageYSize,
            Iffnu_PixelSizeX,
            Iffnu_PixelSizeY,
            Iffnu_UFOVX,
            Iffnu_UFOVY,
            Iffnu_OutputSelection,
            Iffnu_Total_Number
        };

        /// <summary>
        /// Copies the template line by line into strFilePath, replacing any line that contains a
        /// key with that key, the value from param and ";\n". Returns false after showing a message
        /// box if the template is missing or any read or write throws.
        /// </summary>
        public static Boolean SaveIffnu_InputFile(String strFilePath, IFFNUParam param)
        {
            String strTemplatePath = AlgorithmHelper.AlgorithmNEMA_TemplatesPath + "\\IntrinsicNonUniformity_Template.par";

            if (!File.Exists(strTemplatePath))
            {
                MessageBox.Show("固有泛源非均匀性模板参数文件不存在");

                return false;
            }


            try
            {

                //打开编辑模板文件
                using (StreamReader sr = new StreamReader(strTemplatePath, System.Text.Encoding.Default))
                {

                    //打开编辑新建的文件
                    using (StreamWriter sw = new StreamWriter(strFilePath))
                    {
                        String strLine = "";
                        while (!sr.EndOfStream)
                        {
                            Boolean bWritten = false;
                            strLine = sr.ReadLine();
                            // Only spaces are trimmed. Because Contains is used below, other text
                            // on a matched line, such as a trailing comment, is dropped in the
                            // output.
                            String strRef = strLine.Trim(' ');

                            // The first key contained in the line wins. For example, "
                            // ImageXSize:= 2048;" matches index 2 and is written as "ImageXSize:=
                            // 1024;" when nImageXSize is 1024.
                            int nIndex = Array.FindIndex(Iffnu_Setting_String, 0, str => strRef.Contains(str));

                            if (-1 != nIndex)
                            {
                                bWritten = true;

                                // The key is written with its trailing space, so the value follows
                                // ":= " exactly as in the key table.
                                sw.Write(Iffnu_Setting_String[nIndex]);
                                switch ((Iffnu_Setting)nIndex)
                                {
                                    case Iffnu_Setting.Iffnu_RawFrameDataPath:
                                        sw.Write(param.strRawFrameDataPath);
                                        break;
                                    case Iffnu_Setting.Iffnu_RawFrameDataOffset:
                                        sw.Write(param.nRawFrameDataOffset);
                                        break;
                                    case Iffnu_Setting.Iffnu_ImageXSize:
                                        sw.Write(param.nImageXSize);
                                        break;
                                    case Iffnu_Setting.Iffnu_ImageYSize:
                                        sw.Write(param.nImageYSize);
                                        break;
                                    case Iffnu_Setting.Iffnu_PixelSizeX:
                                        // Four decimals, e.g. 1.0f becomes "1.0000"; String.Format
                                        // without a provider uses the current culture's decimal
                                        // separator.
                                        sw.Write(String.Format("{0:F4}", param.fPixelSizeX));
                                        break;
                                    case Iffnu_Setting.Iffnu_PixelSizeY:
                                        sw.Write(String.Format("{0:F4}", param.fPixelSizeY));
                                        break;
                                    case Iffnu_Setting.Iffnu_UFOVX:
                                        // Two decimals, e.g. 520.0f becomes "520.00".
                                        sw.Write(String.Format("{0:F2}", param.fUFOVX));
                                        break;
                                    case Iffnu_Setting.Iffnu_UFOVY:
                                        sw.Write(String.Format("{0:F2}", param.fUFOVY));
                                        break;
                                    case Iffnu_Setting.Iffnu_OutputSelection:
                                        sw.Write(param.nOutputSelection);
                                        break;
                                    default:
                                        break;
                                }
                                // Rewritten lines end with "\n" alone, while copied lines below
                                // use WriteLine and so Environment.NewLine.
                                sw.Write(";\n");
                            }

                            //其他不进行替换的字段原样写回文件
                            if (!bWritten)
                            {
                                sw.WriteLine(strLine);
                            }
                        }

                        sw.Flush();
                        sw.Close();

                        sr.Close();

                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failure to create strFilePath, ends up here and
                // returns false.
                MessageBox.Show(String.Format("固有泛源非均匀性参数文件读写异常，{0:S}", ex.Message));

                return false;
            }

            return true;

        }
    }


    /// <summary>
    /// One instance per detector; it owns a native algorithm handle from construction until
    /// Release.
    /// </summary>
    public class IFFNUProcessUnit
    {
        public INovelActivity Activity { get; set; }

        /// <summary>
        /// Selects which detector's frames SaveInputDataFile writes, unless the image holds only
        /// one detector.
        /// </summary>
        private int m_nDetNum = 1;            //探头序号 从1开始 

        private NovelImageObjectNS.NovelInstance m_instInput = null;

        private IFFNUParam m_iffnuParam = new IFFNUParam();

        private IFFNUResultsParam m_iffnuResults = new IFFNUResultsParam();

        public IFFNUResultsParam IffnuResults { get { return m_iffnuResults; } }

        /// <summary>
        /// Handle returned by InitAlgorith; passed to every Calculate and GetOutput call and zeroed
        /// by Release.
        /// </summary>
        private IntPtr m_Algorithm = IntPtr.Zero;

        /// <summary>
        /// strAlgorith and strDllName go to InitAlgorith, and nFinshCode is the return code that
        /// counts as success in both Calculate methods.
        /// </summary>
        private AlgorithCSWrapper.St_AlgorithType st_AlgorithType = new AlgorithCSWrapper.St_AlgorithType("QualityControlIndex", 
            "IntrinsicNonUniformity", "IntrinsicNonUniformity.par", 0);

        public IFFNUProcessUnit()
        {
            Debug.WriteLine("IFFNUProcessUnit Begin");

            // Loaded in the constructor, so the activity's two units hold separate handles.
            m_Algorithm = AlgorithWrapper.InitAlgorith(st_AlgorithType.strAlgorith, "", st_AlgorithType.strDllName);

            Debug.WriteLine("IFFNUProcessUnit end");

        }

        public void Release()
        {
            AlgorithWrapper.UnloadAlgorith(m_Algorithm);
            m_Algorithm = IntPtr.Zero;
        }

        /// <summary>
        /// Also copies nDetNum into the results so the panel can show which detector they belong
        /// to.
        /// </summary>
        public void SetInputData(NovelInstance instInput, int nDetNum)
        {
            m_instInput = instInput;
            m_nDetNum = nDetNum;
            m_iffnuResults.nDetectorSn = nDetNum;
        }

        /// <summary>
        /// Steps run in order and the first failure returns false. The &amp;&amp; below skips the
        /// UFOV run when CFOV fails, leaving the UFOV values from any earlier run in place.
        /// </summary>
        public Boolean Calculate()
        {
            String strCFOVParFilePath = "";
            String strUFOVParFilePath = "";

            m_iffnuResults.dtQC = DateTime.Now;

            // Must come before SaveInputDataFile, which writes to the strRawFrameDataPath that
            // PrepareParam sets here.
            if (!PrepareParam(ref m_iffnuParam, ref strCFOVParFilePath, ref strUFOVParFilePath))
                return false;

            //保存Dat参数文件
            if (!SaveInputDataFile(m_iffnuParam.strRawFrameDataPath, m_instInput))
                return false;


            return CalculateCFOV(strCFOVParFilePath) && CalculateUFOV(strUFOVParFilePath);
        }


        /// <summary>
        /// Runs the algorithm on the CFOV .par file and stores output floats 0 and 1 as DU and IU.
        /// Returns false with the results unchanged if the return code is not nFinshCode or the
        /// output is not exactly two floats.
        /// </summary>
        private Boolean CalculateCFOV(String strParFilePath)
        {
            //开始执行
            // Each run overwrites the shared output buffer, so the results must be copied before
            // the next call.
            int nRetCode = AlgorithWrapper.Calculate(m_Algorithm, strParFilePath, "", 0);

            if (nRetCode != st_AlgorithType.nFinshCode)
            {
                return false;
            }

            int nDataCount = 2;         //输出数据个数
            IntPtr pOutputBuffer = IntPtr.Zero;

            float[] fOutputData = new float[nDataCount];

            // 4 bytes per float times 2 gives the 8-byte size GetOutput must report.
            int nCnt = Marshal.SizeOf(fOutputData[0]) * nDataCount;

            int nSize = 0;
            // Supplies a pointer to the native output and its size in bytes.
            AlgorithWrapper.GetOutput(m_Algorithm, ref pOutputBuffer, ref nSize);

            Boolean bRet = false;
            if (nSize == nCnt)
            {
                Marshal.Copy(pOutputBuffer, fOutputData, 0, nDataCount);

                m_iffnuResults.fCFOV_DU = fOutputData[0];
                m_iffnuResults.fCFOV_IU = fOutputData[1];

                bRet = true;
            }

            return bRet;
        }


        /// <summary>
        /// Same steps as CalculateCFOV, run on the UFOV .par file, storing the pair in the UFOV
        /// fields.
        /// </summary>
        private Boolean CalculateUFOV(String strParFilePath)
        {
            //开始执行
            int nRetCode = AlgorithWrapper.Calculate(m_Algorithm, strParFilePath, "", 0);

            if (nRetCode != st_AlgorithType.nFinshCode)
            {
                return false;
            }

            int nDataCount = 2;         //输出数据个数
            IntPtr pOutputBuffer = IntPtr.Zero;

            float[] fOutputData = new float[nDataCount];

            int nCnt = Marshal.SizeOf(fOutputData[0]) * nDataCount;

            int nSize = 0;
            AlgorithWrapper.GetOutput(m_Algorithm, ref pOutputBuffer, ref nSize);

            Boolean bRet = false;
            if (nSize == nCnt)
            {
                Marshal.Copy(pOutputBuffer, fOutputData, 0, nDataCount);

                m_iffnuResults.fUFOV_DU = fOutputData[0];
                m_iffnuResults.fUFOV_IU = fOutputData[1];

                bRet = true;
            }

            return bRet;
        }




        /// <summary>
        /// Builds the data and parameter file names from a millisecond timestamp, so repeated runs
        /// get fresh files. Fails when no input image is set or a .par file cannot be written.
        /// </summary>
        public bool PrepareParam(ref IFFNUParam param, ref String strCFOVParFilePath, ref String strUFOVParFilePath)
        {
            if (m_instInput == null)
            {
                return false;
            }

            //创建存储计算相关的数据文件的目录
            String strDataPath = St_AlgorithType.GetParamPath();

            // A 17-digit timestamp down to milliseconds. Input.dat, CFOV.par and UFOV.par share
            // it, so one run's files belong together.
            String strTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");

            // Plain concatenation adds no separator, so the directory string from GetParamPath is
            // used exactly as returned.
            String strInputDataFile = strDataPath + strTimeStamp + "Input.dat";

            param.strRawFrameDataPath = strInputDataFile;

            param.nRawFrameDataOffset = 0;
            param.nImageXSize = m_instInput.Width;
            param.nImageYSize = m_instInput.Height;
            // Index 1 goes to X and index 0 to Y, following the DICOM order of row spacing then
            // column spacing.
            param.fPixelSizeX = Convert.ToSingle(m_instInput.PixelSpacing[1]);
            param.fPixelSizeY = Convert.ToSingle(m_instInput.PixelSpacing[0]);
            param.fUFOVX =  DcmFun.getUFOVWidth();
            param.fUFOVY =    DcmFun.getUFOVHeight();
            param.nOutputSelection = 0;
          
            //参数文件
            strUFOVParFilePath = strDataPath + strTimeStamp + "UFOV.par";
            strCFOVParFilePath = strDataPath + strTimeStamp + "CFOV.par";

            //先写CFOV对应的文件
            if (!IFFNUParam_InputFile.SaveIffnu_InputFile(strCFOVParFilePath, param))
                return false;

            // Only nOutputSelection differs in the UFOV file; param keeps the value 1 afterwards.
            param.nOutputSelection = 1;
            if (!IFFNUParam_InputFile.SaveIffnu_InputFile(strUFOVParFilePath, param))
                return false;


            return true;
        }

        /// <summary>
        /// Writes the first frames-per-detector frames of one detector as consecutive UInt16
        /// values, frame i filling elements i*W*H to (i+1)*W*H-1. Returns false on an empty path,
        /// no frames, or a frame without pixel data.
        /// </summary>
        private Boolean SaveInputDataFile(String strFilePath, NovelImageObjectNS.NovelInstance inst)
        {
            if (strFilePath.Length == 0)
            {
                return false;
            }

            List<NMDetectorItem> listDetectorInfoSQ = inst.nMDetectorModule.listDetectorInfoSQ;

          
            int nDetectorSN = m_nDetNum;  //这里指定的探测器是从1开始的
            // With a single detector entry, frames are always taken from detector 1, whatever
            // number the unit was given.
            if (1 == listDetectorInfoSQ.Count)
            {
                nDetectorSN = 1;
            }

            ushort wWidth = inst.Width;
            ushort wHeight = inst.Height;
            // Integer division, e.g. 128 frames across 2 detectors gives 64 frames per detector.
            long lFrameNumber = inst.GetFrameCount() / listDetectorInfoSQ.Count;

            // For example, 256*256*64 gives 4,194,304 values; Convert.ToInt32 throws if the
            // product exceeds int.MaxValue.
            int nDataCnt = Convert.ToInt32(wWidth * wHeight * lFrameNumber);

            List<NovelFrame> novelFramelist = inst.GetFrame_NM(-1, nDetectorSN, -1, -1, -1, -1, -1, -1, -1);

            if ((null == novelFramelist) || 0 == novelFramelist.Count)
            {
                return false;
            }

            UInt16[] arrData = new UInt16[nDataCnt];

            for (int i = 0; i < lFrameNumber; i++)
            {
                UInt16[] arrFrame = novelFramelist[i].GetPixelData<UInt16>();

                if (null == arrFrame)
                {
                    return false;
                }

                for (int j = 0; j < wWidth * wHeight; j++)
                {
                    arrData[i * wWidth * wHeight + j] = arrFrame[j];
                }
            }

            // If a file already exists at the path, it is left as it is and the method still
            // returns true.
            if (!File.Exists(strFilePath))
            {
                   using (BinaryWriter bw = new BinaryWriter(File.Open(strFilePath, FileMode.Create)))
                   {
                       // Two bytes per UInt16; BlockCopy keeps the machine's in-memory byte order.
                       Byte[] bytes = new Byte[nDataCnt * 2];
                       Buffer.BlockCopy(arrData, 0, bytes, 0, bytes.Length);

                       bw.Write(bytes);
                    
                 }
            }


            return true;
        }


    }

    //固有均匀性测试 处理单元
    internal class IFFUNProcessUnit
    {
        public INovelActivity Activity { get; set; }
    }


    /// 核医学图像QC操作对象工厂
    public class NovelGFCreator : INovelGeneralCreator
    {
        //获取支持创建的对象列表，此处是必备的，外部会根据它的值去调用CreateObject生成相应的类实例
        public string[] GFClassList { get { return SupportClassNames; } set { } }

        //创建类实例
        public Object CreateObject(string strClassName)
        {
            // Returns null for any name not handled below.
            object objRet = null;
            switch (strClassName)
            {
                // Must match the entry in SupportClassNames and the activity's ActivityName.
                case "NovelQCIntrinsicFloodFieldNonUniformityActivity":
                    objRet = new NovelQCIntrinsicFloodFieldNonUniformityActivity();
                    break;
                default:
                    break;
            }

            return objRet;
        }

        //INovelGeneralCreator附加的内部功能
        //该工厂支持创建的类名列表
        private string[] SupportClassNames = new string[]
        {
            "NovelQCIntrinsicFloodFieldNonUniformityActivity"
        };
    }
}
