/*
 * Hosts two identical per-detector panels for an intrinsic flood-field non-uniformity QC activity
 * and keeps them in step with the activity. Assigning Activity passes it to both child panels and
 * binds each panel to its detector's process unit. The activity then drives refreshes through
 * UpdatePanel command strings, which load images, fill the acquisition table, stamp QC results or
 * redraw one detector's results. Detector one always maps to index 0 and detector two to index 1
 * in every list used here.
 */
using NovelImageInterface;
using NovelProtocolInterface;
using ShareLibraryWPF;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NovelQCIntrinsicFloodFieldNonUniformityActivityNS
{
    /// <summary>
    /// Interaction logic for NovelQCIFFNUPanel.xaml
    /// </summary>
    public partial class NovelQCIFFNUPanel : UserControl, INovelActivityDisplayWidget
    {
        private INovelActivity _activity = null;

        public NovelQCIFFNUPanel()
        {
            InitializeComponent();
            this.QCIFFNUDet1Panel.DetectorName = "探测器1";
            this.QCIFFNUDet2Panel.DetectorName = "探测器2";
            // Only detector one's two FOV radio buttons are placed in a shared group, so checking
            // one of them unchecks the other.
            this.QCIFFNUDet1Panel.FalseFovChecked.GroupName = "FovChecked";
            this.QCIFFNUDet1Panel.TrueFovChecked.GroupName = "FovChecked";

            // Both detectors start with the true FOV option checked.
            this.QCIFFNUDet2Panel.TrueFovChecked.IsChecked = true;
            this.QCIFFNUDet1Panel.TrueFovChecked.IsChecked = true;

            StyleChange.TextTextBlock(this);
        }

        public INovelActivity Activity
        {
            get => _activity;
            // The child panels get the activity before the process units are bound, so they hold
            // the same activity the units come from.
            set
            {
                _activity = value;
                QCIFFNUDet1Panel.Activity = _activity;
                QCIFFNUDet2Panel.Activity = _activity;

                UpdateProcessUnit();
            }
        }

        public string Title { get; set; }

        public void Show(bool bShow)
        {
            // Off the UI thread the change is queued with BeginInvoke, so it applies later rather
            // than before Show returns.
            if (System.Threading.Thread.CurrentThread != Dispatcher.Thread)
            {
                if (bShow == true)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Visibility = Visibility.Visible;
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Visibility = Visibility.Collapsed;
                    }));
                }
            }
            else
            {
                if (bShow == true)
                {
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// An empty or unrecognised command falls through to default and changes nothing.
        /// </summary>
        public void UpdatePanel(string updateContent = "")
        {
            switch (updateContent)
            {
                case NovelQCIntrinsicFloodFieldNonUniformityActivity.ActivityCommandDefine.UpdateImage:
                    LoadImage();
                    UpdateAcqParamTable();
                    break;
                case NovelQCIntrinsicFloodFieldNonUniformityActivity.ActivityCommandDefine.UpdateQCResult:
                    UpdateQCResult();
                    break;
                case NovelQCIntrinsicFloodFieldNonUniformityActivity.ActivityCommandDefine.UpdateDet1QCResult:
                    UpdateDet1QCResults();
                    break;
                case NovelQCIntrinsicFloodFieldNonUniformityActivity.ActivityCommandDefine.UpdateDet2QCResult:
                    UpdateDet2QCResults();
                    break;
                default:
                    break;
            }
        }

        private void LoadImage()
        {
            // Any other activity type, or null, leaves the image views untouched.
            if (!(Activity is NovelQCIntrinsicFloodFieldNonUniformityActivity activity))
            {
                return;
            }

            INovelGeneralImageViewController[] imageViewControllers =
            {
                QCIFFNUDet1Panel.QCImagePanel.ImageViewController,
                QCIFFNUDet2Panel.QCImagePanel.ImageViewController
            };

            for (int i = 0; i < imageViewControllers.Count(); i++)
            {
                // Each view is cleared even when no image exists for it, so a list holding one
                // image leaves detector two empty.
                imageViewControllers[i].ClearImageContainers();
                // Image i goes to detector i, so a list of three images shows only the first two.
                if (i < activity.OriImageInstList.Count)
                {
                    imageViewControllers[i].AddImageContainer(activity.OriImageInstList[i]);
                }
            }
        }

        private void UpdateAcqParamTable()
        {
            if (!(Activity is NovelQCIntrinsicFloodFieldNonUniformityActivity activity))
            {
                return;
            }

            NovelQCIFFNUDet[] qciffnuDets =
            {
                QCIFFNUDet1Panel,QCIFFNUDet2Panel
            };

            for (int i = 0; i < qciffnuDets.Count(); i++)
            {
                // Each pair maps a DICOM tag to the table row it fills; the array is rebuilt for
                // each detector.
                DicomTagParamPair[] tagParamPairs = new DicomTagParamPair[]
                {
                    new DicomTagParamPair() {tag = Dicom.DicomTag.PatientName, param = "PatientName"},
                    new DicomTagParamPair() {tag = Dicom.DicomTag.StudyID, param = "StudyName"},
                    new DicomTagParamPair() {tag = Dicom.DicomTag.SeriesDescription, param = "SeriesName"},
                    new DicomTagParamPair() {tag = Dicom.DicomTag.BodyPartExamined, param = "BodyPart"},
                };

                foreach (var tagParamPair in tagParamPairs)
                {
                    if (i < activity.OriImageInstList.Count)
                    {
                        // A missing tag yields the empty-string default, which is still written,
                        // clearing that row.
                        string value = activity.OriImageInstList[i].GetDICOMTagValue<string>(tagParamPair.tag, "");
                        if (value != null)
                        {
                            qciffnuDets[i].QCValueTable.SetValueData(tagParamPair.param, value);
                        }
                    }
                }
            }
        }

        private void UpdateQCResult()
        {
            if (!(Activity is NovelQCIntrinsicFloodFieldNonUniformityActivity activity))
            {
                return;
            }

            NovelQCIFFNUDet[] qciffnuDets = { QCIFFNUDet1Panel, QCIFFNUDet2Panel };

            for (int i = 0; i < qciffnuDets.Count(); i++)
            {
                // Each table gets a label built from its one-based index, plus the current local
                // time in the culture's default format.
                qciffnuDets[i].QCValueTable.SetValueData("DetectorName", "探测器" + (i + 1));
                qciffnuDets[i].QCValueTable.SetValueData("QCTime", DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Relies on CurrentProcessUnit having been assigned through the Activity setter, and
        /// redraws only detector one's results widget.
        /// </summary>
        private void UpdateDet1QCResults()
        {
            IFFNUResultsParam param = QCIFFNUDet1Panel.CurrentProcessUnit.IffnuResults;
            QCIFFNUDet1Panel.UpdateResultsWidget(param);
        }

        private void UpdateDet2QCResults()
        {
            IFFNUResultsParam param = QCIFFNUDet2Panel.CurrentProcessUnit.IffnuResults;
            QCIFFNUDet2Panel.UpdateResultsWidget(param);
        }

        /// <summary>
        /// Reports detector one's CalcDetector flag, which says whether that detector takes part in
        /// the calculation.
        /// </summary>
        public bool IsFirstDetSelected()
        {
            return QCIFFNUDet1Panel.CalcDetector;
        }

        public bool IsSecondDetSelected()
        {
            return QCIFFNUDet2Panel.CalcDetector;
        }

        private void UpdateProcessUnit()
        {
            // With a non-matching activity the panels keep whatever process units they had before.
            if (!(Activity is NovelQCIntrinsicFloodFieldNonUniformityActivity iffnuActivity))
            {
                return;
            }

            QCIFFNUDet1Panel.CurrentProcessUnit = iffnuActivity.Det1IFFNUProcessUnit;
            QCIFFNUDet2Panel.CurrentProcessUnit = iffnuActivity.Det2IFFNUProcessUnit;
        }
    }
}
