// Stands in for AutoCAD: opens a drawing in the AutoCAD stand-in, loads XDATAo1.dll as NETLOAD does, makes the
// ribbon, then runs the commands typed on the console through the drawing's command line on the WPF thread.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace XDATAo1.Host
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Document doc = Application.DocumentManager.Add("Drawing1.dwg");
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                for (int i = 0; i < 3; i++)
                {
                    Entity entity = new Entity();
                    entity.GeometricExtents = new Extents3d(new Point3d(i * 10, 0, 0), new Point3d(i * 10 + 5, 5, 0));
                    tr.AddNewlyCreatedDBObject(entity, true);
                }
                tr.Commit();
            }

            // The DLL is loaded before the first prompt, not by a typed NETLOAD command.
            IExtensionApplication plugin = LoadPlugin(Path.Combine(AppContext.BaseDirectory, "XDATAo1.dll"));
            plugin.Initialize();
            RibbonServices.CreateRibbonPaletteSet();

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            dispatcher.UnhandledException += (sender, e) =>
            {
                Console.WriteLine(e.Exception);
                e.Handled = true;
            };

            Thread commandLine = new Thread(() =>
            {
                while (true)
                {
                    Console.Write("\nCommand: ");
                    string command = Console.ReadLine();
                    if (command == null || command.Trim().Equals("QUIT", StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }
                    if (command.Trim().Length == 0)
                    {
                        continue;
                    }
                    try
                    {
                        dispatcher.Invoke(() => doc.SendStringToExecute(command.Trim() + " ", true, false, false));
                    }
                    catch (System.Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
                // Terminate runs on QUIT or end of input, where AutoCAD calls it on shutdown.
                dispatcher.Invoke(plugin.Terminate);
                dispatcher.InvokeShutdown();
            });
            commandLine.IsBackground = true;
            commandLine.Start();
            Dispatcher.Run();
        }

        // NETLOAD: the assembly's IExtensionApplication.
        private static IExtensionApplication LoadPlugin(string path)
        {
            foreach (Type type in Assembly.LoadFrom(path).GetTypes())
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    return (IExtensionApplication)Activator.CreateInstance(type);
                }
            }
            throw new InvalidOperationException(path + " has no IExtensionApplication");
        }
    }
}
