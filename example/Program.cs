// Example host: does the platform's part for the plug-in and no more. It loads the plug-in from
// its own folder, creates the activity, connects two raw floods as the heads' images, shows the
// activity's panel, runs its steps and releases it when the window closes.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;

using NovelGeneralCreatorNS;
using NovelImageObjectNS;
using NovelProtocolInterface;

namespace NovelQCIFFNUHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("usage: NovelQCIFFNUHost det1.raw det2.raw width height pixelSpacingMm");
                return 1;
            }

            ushort width = ushort.Parse(args[2]);
            ushort height = ushort.Parse(args[3]);
            double spacing = double.Parse(args[4], CultureInfo.InvariantCulture);

            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NovelQCIntrinsicFloodFieldNonUniformityActivity.dll"));
            Object dllMain = plugin.CreateInstance("NovelGeneralFactoryNS.DllMain");
            INovelGeneralCreator creator = (INovelGeneralCreator)dllMain.GetType().GetMethod("CreateGFCreator").Invoke(dllMain, null);
            INovelActivity activity = (INovelActivity)creator.CreateObject(creator.GFClassList[0]);

            if (activity.Init() != 0)
            {
                return 1;
            }

            for (int i = 0; i < 2; i++)
            {
                NovelActivityDataPipe input = new NovelActivityDataPipe();
                input.DataSource.DataBody = ReadFlood(args[i], width, height, spacing);
                activity.Inputers.Add(input);
            }

            Window window = new Window { Title = activity.ActivityName, Content = activity.ActivityDisplayWidget, Width = 1200, Height = 800 };
            window.Loaded += (sender, e) => activity.RunProcessingSteps();
            window.Closed += (sender, e) => activity.Uninit();
            return new Application().Run(window);
        }

        // One detector, one frame of little-endian unsigned 16-bit pixels.
        private static NovelInstance ReadFlood(String strPath, ushort width, ushort height, double spacing)
        {
            ushort[] pixels = new ushort[width * height];
            Buffer.BlockCopy(File.ReadAllBytes(strPath), 0, pixels, 0, pixels.Length * 2);

            NovelInstance instance = new NovelInstance(width, height, spacing, spacing);
            instance.nMDetectorModule.listDetectorInfoSQ.Add(new NMDetectorItem());
            instance.Frames.Add(new NovelFrame(new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 }, pixels));
            return instance;
        }
    }
}
