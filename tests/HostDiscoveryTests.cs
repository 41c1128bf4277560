/*
 * Checks two things the way a host would see them: that the plug-in can be found and created, and
 * that the process unit fails cleanly without input. The first test finds DllMain by its type name
 * and calls CreateGFCreator through reflection. It then expects exactly one listed class, creates
 * that activity and checks its name before calling Uninit. The second test calls Calculate on a
 * fresh unit and expects false.
 */
using System;

using Xunit;

using NovelGeneralCreatorNS;
using NovelProtocolInterface;
using NovelQCIntrinsicFloodFieldNonUniformityActivityNS;

// The algorithm library is one per process, and Uninit unloads it for every activity.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NovelQCIntrinsicFloodFieldNonUniformityActivityTests
{
    public class HostDiscoveryTests
    {
        [Fact]
        public void HostCreatesTheListedActivityAndNothingElse()
        {
            // As the host does: DllMain by its name, then the creator it gives.
            Object dllMain = typeof(NovelGFCreator).Assembly.CreateInstance("NovelGeneralFactoryNS.DllMain");
            INovelGeneralCreator creator = (INovelGeneralCreator)dllMain.GetType().GetMethod("CreateGFCreator").Invoke(dllMain, null);

            Assert.Equal(new[] { "NovelQCIntrinsicFloodFieldNonUniformityActivity" }, creator.GFClassList);

            INovelActivity activity = Assert.IsAssignableFrom<INovelActivity>(creator.CreateObject(creator.GFClassList[0]));
            Assert.Equal("NovelQCIntrinsicFloodFieldNonUniformityActivity", activity.ActivityName);
            activity.Uninit();

            // This call comes after the listed activity was created and uninitialised, so it also
            // shows the creator still answers afterwards. A name not in the list gives null rather
            // than an exception.
            Assert.Null(creator.CreateObject("NovelQCUnknownActivity"));
        }
    }

    public class IFFNUProcessUnitTests
    {
        [Fact]
        public void CalculateFailsWithoutAnInputImage()
        {
            IFFNUProcessUnit unit = new IFFNUProcessUnit();

            Assert.False(unit.Calculate());

            unit.Release();
        }
    }
}
