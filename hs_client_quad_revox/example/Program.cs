/*
 * Hosts a CQuadRevox tile in a WPF window the way the panel client would. It reads the device
 * address from the project XML and publishes the canvas through the static environment. It then
 * feeds the tile its design and project data before calling run. Key presses toggle the config
 * state or broadcast volume commands, and closing the window clears and halts the tile.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using hs_client_framework;
using hs_client_quad_revox;

namespace quad_example
{
    /// <summary>
    /// Does the panel client's part for CQuadRevox (Windows only: WPF). Keys: C switches the config
    /// state, Up and Down send the broadcast REVOX with ip|VOLUME_UP or ip|VOLUME_DOWN.
    /// Usage: QuadExample.exe [project.xml]
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string projectFile = args.Length > 0 ? args[0] : Path.Combine(dir, "project.xml");
            XmlDocument project = new XmlDocument();
            project.Load(projectFile);
            // The address is the ipaddress attribute of a settings element anywhere in the
            // project, and each broadcast below prefixes it.
            string ip = project.SelectSingleNode("//settings/@ipaddress").Value;

            Canvas canvas = new Canvas { Width = 506, Height = 360, Background = Brushes.Black };
            Window window = new Window { Title = "Revox", Content = canvas, SizeToContent = SizeToContent.WidthAndHeight };
            CQuadEnvironment._item = new CQuadEnvironment { mainCanvas = canvas };

            CQuadRevox quad = new CQuadRevox();
            quad.init(1, "Revox");
            quad.onDesignData(File.ReadAllBytes(Path.Combine(dir, "design.xml")));
            quad.onProjectData(File.ReadAllBytes(projectFile));
            quad.run(canvas);

            bool configState = false;
            // show needs a shown window
            window.ContentRendered += (s, e) => quad.show(0);
            window.KeyDown += (s, e) =>
            {
                // The assignment flips configState before the call, so the first C press passes
                // true and the second passes false.
                if (e.Key == Key.C)
                    quad.onSetConfigState(configState = !configState);
                else if (e.Key == Key.Up)
                    quad.onBroadcast("REVOX", ip + "|VOLUME_UP");
                else if (e.Key == Key.Down)
                    quad.onBroadcast("REVOX", ip + "|VOLUME_DOWN");
            };
            window.Closing += (s, e) =>
            {
                quad.clear();
                quad.onHaltPlugin();
            };
            // Run blocks until the window closes.
            new Application().Run(window);
        }
    }
}
