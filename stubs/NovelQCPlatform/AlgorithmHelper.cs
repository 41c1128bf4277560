// Stand-in for the host platform's path helper: the NEMA algorithm templates lie in
// ..\Config\AlgorithmNEMA beside the host's folder, where the plug-in's build puts them.
using System;
using System.IO;

namespace NovelPathHelper
{
    public static class AlgorithmHelper
    {
        public static String AlgorithmNEMA_TemplatesPath
        {
            get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Config", "AlgorithmNEMA")); }
        }
    }
}
