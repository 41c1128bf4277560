// Stand-in for the host platform's activity base class: the step machine that runs an activity's
// processing steps in order.
using System;
using System.Collections.Generic;

using NovelProtocolInterface;

namespace NovelGeneralActivity
{
    public class ActivityProcessingStep
    {
        public ActivityProcessingStep(String strStepName)
        {
            StepName = strStepName;
        }

        public String StepName { get; }
    }

    public class NovelGeneralActivity : INovelActivity
    {
        protected List<ActivityProcessingStep> _activityProcessingStep = new List<ActivityProcessingStep>();

        protected int _currentProcessingStepIndex = 0;

        protected INovelActivityDisplayWidget _ActivityDisplayWidget = null;

        public virtual string ActivityName => "";

        public List<INovelActivityDataPipesInterface> Inputers { get; } = new List<INovelActivityDataPipesInterface>();

        public INovelActivityDisplayWidget ActivityDisplayWidget { get { return _ActivityDisplayWidget; } }

        // 0 is success.
        public virtual int Init()
        {
            _currentProcessingStepIndex = 0;
            return 0;
        }

        public virtual void Uninit()
        {
        }

        public int RunProcessingSteps()
        {
            int nRet = 0;
            while (_currentProcessingStepIndex < _activityProcessingStep.Count)
            {
                nRet = DataProcessingStep();
            }
            return nRet;
        }

        // Ends the current step and moves to the next.
        protected virtual int DataProcessingStep()
        {
            _currentProcessingStepIndex++;
            return 0;
        }

        public virtual int OnCustomPanelCommand(string strCommandID, object value)
        {
            return 0;
        }

        // Runs the steps again from the given one.
        protected void RestartStep(int nStepIndex)
        {
            _currentProcessingStepIndex = nStepIndex;
            RunProcessingSteps();
        }
    }
}
