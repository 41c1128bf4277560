// Stand-in for the host platform's creator interface: the host asks a plug-in's DllMain for it,
// reads the class names it can create and creates the activity by one of them.
using System;

namespace NovelGeneralCreatorNS
{
    public interface INovelGeneralCreator
    {
        string[] GFClassList { get; set; }

        Object CreateObject(string strClassName);
    }
}
