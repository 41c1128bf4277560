// Stand-in for the host platform's protocol interfaces: the activity as the host holds it, its
// display widget and the inputs that the host connects to it.
using System;
using System.Collections.Generic;

namespace NovelProtocolInterface
{
    public interface INovelActivity
    {
        string ActivityName { get; }

        // The connected inputs, in the order the host connected them.
        List<INovelActivityDataPipesInterface> Inputers { get; }

        // The widget the host shows; set by the activity's Init.
        INovelActivityDisplayWidget ActivityDisplayWidget { get; }

        int Init();

        void Uninit();

        // Runs the steps in order from the current one to the last.
        int RunProcessingSteps();
    }

    public interface INovelActivityDisplayWidget
    {
        INovelActivity Activity { get; set; }

        string Title { get; set; }

        void Show(bool bShow);

        void UpdatePanel(string updateContent = "");
    }

    public interface INovelActivityDataPipesInterface
    {
        NovelActivityData DataSource { get; }
    }

    public class NovelActivityData
    {
        public Object DataBody { get; set; }
    }

    // The plain input that the host connects to an activity.
    public class NovelActivityDataPipe : INovelActivityDataPipesInterface
    {
        public NovelActivityData DataSource { get; } = new NovelActivityData();
    }
}
