/*
 * Per-detector panel that shows the acquired image and a table of QC values loaded from a template
 * file, with itself as data context for its bindings. UpdateResultsWidget writes one detector's
 * results into named table rows. The FOV checkbox handlers switch between the plain rows and the
 * TC_ rows, and the calculate checkbox asks the activity to rerun its calculation step.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using NovelProtocolInterface;
using NovelImageObjectNS;

using DicomInfoManageUnit;

using NovelQCGeneralControl;

namespace NovelQCIntrinsicFloodFieldNonUniformityActivityNS
{
    /// <summary>
    /// NovelQCIFFNUDet.xaml 的交互逻辑
    /// </summary>
    public partial class NovelQCIFFNUDet : UserControl
    {
        /// <summary>
        /// Used by CalcDetCheckBox_Click; clicks do nothing unless this is a NovelGeneralActivity.
        /// </summary>
        public INovelActivity Activity { get; set; }


        private String detectorName = "";

        /// <summary>
        /// Raises no change notification. The image title is built from it in the constructor, when
        /// it is still empty, and again on Loaded, so it must be set before the control loads.
        /// </summary>
        public String DetectorName
        {
            get
            {
                return detectorName;
            }
            set
            {
                detectorName = value;
            }
        }



        public Boolean CalcDetector { get; set; } = true;

        public Boolean bIsUniformity
        {
            get; set;
        } = true;

        public String UniformityName
        {
            get; set;
        } = "均匀性校正";

        public IFFNUProcessUnit CurrentProcessUnit { get; set; }

        public NovelQCIFFNUDet()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;

            QCValueTable.QCValueTableDisplayName = "固有泛源非均匀性的QC结果";
            // A relative path, resolved against the process's current working directory.
            QCValueTable.LoadTableDataTemplateFile("..\\Config\\QCConfig\\IFFNU\\IFFNUValue.xml");

            // DetectorName is still "" here, so the title holds only the suffix until
            // UserControl_Loaded rebuilds it.
            QCImagePanel.ImageViewTitle = DetectorName + "采集到的图像";

            ShareLibraryWPF.StyleChange.TextTextBlock(this);
        }

        /// <summary>
        /// Sends ReCalc, which makes the activity restart its calculation step for the detectors
        /// currently selected.
        /// </summary>
        private void CalcDetCheckBox_Click(object sender, RoutedEventArgs e)
        {


            NovelGeneralActivity.NovelGeneralActivity activity = Activity as NovelGeneralActivity.NovelGeneralActivity;

            if (activity != null)
            {
                activity.OnCustomPanelCommand(NovelQCIntrinsicFloodFieldNonUniformityActivity.ActivityCommandDefine.ReCalc_Command, null);
            }
        }



        private void UniformityCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            QCImagePanel.ImageViewTitle = DetectorName + "采集到的图像";
        }

        /// <summary>
        /// Values go to rows by key. Non-uniformity values show two decimals, e.g. 3.456 as "3.46",
        /// and the QC time uses the current culture's default format.
        /// </summary>
        public void UpdateResultsWidget(IFFNUResultsParam results)
        {
            String strDetectorName = "探测器" + results.nDetectorSn.ToString();

            QCValueTable.SetValueData("DetectorName", strDetectorName);
            QCValueTable.SetValueData("IsotopeName", results.strIsotope);

            QCValueTable.SetValueData("QCTime", results.dtQC.ToString());

            QCValueTable.SetValueData("CFOV_INONU", results.fCFOV_IU.ToString("0.00"));
            QCValueTable.SetValueData("CFOV_DNONU", results.fCFOV_DU.ToString("0.00"));

            QCValueTable.SetValueData("UFOV_INONU", results.fUFOV_IU.ToString("0.00"));
            QCValueTable.SetValueData("UFOV_DNONU", results.fUFOV_DU.ToString("0.00"));
        }

        /// <summary>
        /// Shows the plain CFOV/UFOV rows and hides the TC_ rows; FalseFovChecked_Checked does the
        /// reverse.
        /// </summary>
        private void TrueFovChecked_Checked(object sender, RoutedEventArgs e)
        {
          HideFalseFovRows(true);
          HideTrueFovRows(false);
        }

        private void FalseFovChecked_Checked(object sender, RoutedEventArgs e)
        {
            HideFalseFovRows(false);
            HideTrueFovRows(true);
        }

        private void HideTrueFovRows(bool bHide)
        {
            QCValueTable.HideValueData("UFOV_INONU", bHide);
            QCValueTable.HideValueData("UFOV_DNONU", bHide);
            QCValueTable.HideValueData("CFOV_INONU", bHide);
            QCValueTable.HideValueData("CFOV_DNONU", bHide);
        }
        private void HideFalseFovRows(bool bHide)
        {
            QCValueTable.HideValueData("TC_UFOV_INONU", bHide);
            QCValueTable.HideValueData("TC_UFOV_DNONU", bHide);
            QCValueTable.HideValueData("TC_CFOV_INONU", bHide);
            QCValueTable.HideValueData("TC_CFOV_DNONU", bHide);
        }
    }
}
