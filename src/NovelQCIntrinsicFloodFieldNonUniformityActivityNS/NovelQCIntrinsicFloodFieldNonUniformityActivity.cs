/*
 * Runs the intrinsic flood-field non-uniformity QC as a two-step activity whose UI is a separate
 * panel. Step 0 waits for exactly two inputs, caches their images and binds them to the detector-1
 * and detector-2 processing units; step 1 runs Calculate for each detector the panel has selected
 * and tells the panel to refresh. A ReCalc command restarts step 1 instead of reaching the panel,
 * and Uninit frees both native handles before unloading the algorithm DLL.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Windows.Controls;

using NovelProtocolInterface;

using NovelGeneralFactoryNS;
using NovelGeneralCreatorNS;
using NovelGeneralActivity;

using NovelImageObjectNS;

using System.Diagnostics;
using System.Windows;
using ShareLibraryWPF;
using NovelQCGeneralControl;

using DicomInfoManageUnit;

namespace NovelQCIntrinsicFloodFieldNonUniformityActivityNS
{
    //实现具体的某个模块功能的类，该类实例直接操作数据对象，但界面由另外生成的UI类实例负责体现
    //该类从NovelGeneralActivity继承
    public class NovelQCIntrinsicFloodFieldNonUniformityActivity : NovelGeneralActivity.NovelGeneralActivity
    {
        /// IFFNUProcessUnit为计算处理单元
        private IFFNUProcessUnit m_iffnuFirstDetProcessUnit = new IFFNUProcessUnit();          //第一个探头的计算单元
        /// <summary>
        /// Bound to input 1 with detector number 2 in step 0.
        /// </summary>
        private IFFNUProcessUnit m_iffnuSecondDetProcessUnit = new IFFNUProcessUnit();        //第二个探头的计算单元

        public IFFNUProcessUnit Det1IFFNUProcessUnit { get { return m_iffnuFirstDetProcessUnit; } }
        public IFFNUProcessUnit Det2IFFNUProcessUnit { get { return m_iffnuSecondDetProcessUnit; } }

        /// <summary>
        /// Input images in Inputers order; index 0 goes to detector 1 and index 1 to detector 2.
        /// </summary>
        private List<NovelImageObjectNS.NovelInstance> m_oriImageInstList = new List<NovelInstance>();

        public List<NovelInstance> OriImageInstList { get { return m_oriImageInstList; } }


        /// ActivityCommandDefine 步骤间的命令
        [StructLayout(LayoutKind.Sequential)]
        internal class ActivityCommandDefine
        {
            /// <summary>
            /// Command IDs passed on to the panel's UpdatePanel, except ReCalc, which
            /// OnCustomPanelCommand handles itself.
            /// </summary>
            public const String UpdateImage = "Update_Image";

            public const String UpdateDet1QCResult = "Update_Det1QCResult";
            public const String UpdateDet2QCResult = "Update_Det2QCResult";

            public const String UpdateQCResult = "Update_QCResult";

            public const String ReCalc_Command = "ReCalc";
        };

        /// <summary>
        /// Must match the class name that NovelGFCreator.CreateObject accepts.
        /// </summary>
        public override string ActivityName => "NovelQCIntrinsicFloodFieldNonUniformityActivity";

        public NovelQCIntrinsicFloodFieldNonUniformityActivity()
        {
            // Two steps, LoadImage then Calc, matching cases 0 and 1 in DataProcessingStep.
            _activityProcessingStep.Add(new ActivityProcessingStep("LoadImage"));
            _activityProcessingStep.Add(new ActivityProcessingStep("Calc"));
        }


        public override int Init()
        {
            // The panel and units are wired only when the base Init returns 0; any other code is
            // passed back unchanged.
            int nInitRet = base.Init();
            if (nInitRet == 0)
            {
                _ActivityDisplayWidget = new NovelQCIFFNUPanel();
                _ActivityDisplayWidget.Activity = this;

                m_iffnuFirstDetProcessUnit.Activity = this;
                m_iffnuSecondDetProcessUnit.Activity = this;
            }

            return nInitRet;
        }


        public override void Uninit()
        {
            if (m_iffnuFirstDetProcessUnit != null)
                m_iffnuFirstDetProcessUnit.Release();


            if (m_iffnuSecondDetProcessUnit != null)
                m_iffnuSecondDetProcessUnit.Release();

            // Called after both handles are released, so no unit still uses the loaded DLL.
            AlgorithCSWrapper.AlgorithWrapper.UnloadDll();
        }


        protected override int DataProcessingStep()
        {
            //开始执行
            switch (_currentProcessingStepIndex)
            {
                //等待采图数据输入
                case 0:
                    //判断数据如果数据输入进来了，就会往下执行，需要两个探头的数据
                    if (this.Inputers.Count != 2)
                    {
                        // With any input count other than two nothing is set up, but
                        // base.DataProcessingStep still runs below.
                        break;
                    }

                    // The list is filled only while its size differs from the input count, so
                    // later passes reuse the cached images.
                    if (m_oriImageInstList.Count != Inputers.Count)
                    {
                        for (int i = 0; i < Inputers.Count; i++)
                        {
                            // A DataBody that is not a NovelInstance is stored as null, and
                            // Calculate for that detector then returns false in PrepareParam.
                            NovelImageObjectNS.NovelInstance inst = ((INovelActivityDataPipesInterface)Inputers[i]).DataSource.DataBody as NovelImageObjectNS.NovelInstance;

                            m_oriImageInstList.Add(inst);
                        }
                    }

                    m_iffnuFirstDetProcessUnit.SetInputData(m_oriImageInstList[0],1);
                    m_iffnuSecondDetProcessUnit.SetInputData(m_oriImageInstList[1], 2);

                    OnCustomPanelCommand(ActivityCommandDefine.UpdateImage, null);
                    break;

                //执行计算
                case 1:
                    // Step 1 needs the panel to know which detectors are selected; without it
                    // nothing is calculated.
                    NovelQCIFFNUPanel panel = _ActivityDisplayWidget as NovelQCIFFNUPanel;
                    if (panel == null)
                    {
                        break;
                    }

                    if (panel.IsFirstDetSelected())
                    {
                        // The result of Calculate is ignored; the update is sent anyway, so the
                        // panel shows whatever the results object holds.
                        m_iffnuFirstDetProcessUnit.Calculate();
                        OnCustomPanelCommand(ActivityCommandDefine.UpdateDet1QCResult, null);
                    }

                    if (panel.IsSecondDetSelected())
                    {
                        m_iffnuSecondDetProcessUnit.Calculate();
                        OnCustomPanelCommand(ActivityCommandDefine.UpdateDet2QCResult, null);
                    }
                    break;

                default:
                    break;
            }

            // Called in every case, including when a step did no work.
            return base.DataProcessingStep();
        }

        public override int OnCustomPanelCommand(string strCommandID, object value)
        {
            //重新计算命令
            if (strCommandID == ActivityCommandDefine.ReCalc_Command)
            {
                // Reruns the Calc step without reloading the images cached in step 0.
                RestartStep(1);
            }


            if (strCommandID != ActivityCommandDefine.ReCalc_Command)
            {
                // Every other command, including those sent from DataProcessingStep, is forwarded
                // to the panel.
                _ActivityDisplayWidget.UpdatePanel(strCommandID);
            }

            return base.OnCustomPanelCommand(strCommandID, value);
        }
    }


}
