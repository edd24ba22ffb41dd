// Stand-in for MicroStation (a CAD host): its program, doing MicroStation's part for an add-in and no
// more. It loads the add-in assembly named on its command line, creates each class marked [AddIn]
// through its private (IntPtr) constructor, calls Run, shows its window with the view and runs the
// message loop; when that window closes, the add-in's UnloadedEvent is raised. A click in the view
// is a data point for the current command.
namespace Bentley.MstnPlatformNET
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;
	using Bentley.MstnPlatformNET.InteropServices;
	using View = Bentley.Interop.MicroStationDGN.View;

	public static class MicroStationHost
	{
		private static readonly Dictionary<string, List<AddIn>> loaded = new Dictionary<string, List<AddIn>>();

		public static Form Window { get; private set; }

		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: MicroStation.exe ADDIN.dll [arguments]");
				return 2;
			}
			Window = createWindow(Utilities.ComApp.ActiveDesignFile.Views[0]);
			Window.Show();
			Load(args[0], args);
			Window.FormClosed += (sender, e) => Unload(args[0]);
			System.Windows.Forms.Application.Run(Window);
			return 0;
		}

		// Loading an add-in that is loaded already raises its ReloadEvent instead
		public static List<AddIn> Load(string path, string[] commandLine)
		{
			path = Path.GetFullPath(path);
			List<AddIn> addIns;
			if (loaded.TryGetValue(path, out addIns))
			{
				addIns.ForEach(addIn => addIn.raiseReload());
				return addIns;
			}
			addIns = new List<AddIn>();
			foreach (Type type in Assembly.LoadFrom(path).GetTypes())
			{
				if (type.IsDefined(typeof(AddInAttribute), false))
				{
					AddIn addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
					addIns.Add(addIn);
					addIn.Run(commandLine);
				}
			}
			loaded[path] = addIns;
			return addIns;
		}

		public static void Unload(string path)
		{
			path = Path.GetFullPath(path);
			List<AddIn> addIns;
			if (loaded.TryGetValue(path, out addIns))
			{
				loaded.Remove(path);
				addIns.ForEach(addIn => addIn.raiseUnloaded());
			}
		}

		private static Form createWindow(View view)
		{
			Form window = new Form { Text = "MicroStation stand-in - " + Utilities.ComApp.ActiveDesignFile.Name };
			Panel viewWindow = new Panel { Dock = DockStyle.Fill, BackColor = System.Drawing.Color.White };
			window.ClientSize = new System.Drawing.Size(view.width, view.height);
			window.Controls.Add(viewWindow);
			viewWindow.Resize += (sender, e) =>
			{
				view.width = Math.Max(1, viewWindow.ClientSize.Width);
				view.height = Math.Max(1, viewWindow.ClientSize.Height);
			};
			viewWindow.MouseClick += (sender, e) => Utilities.ComApp.CadInputQueue.SendDataPoint(view.pointAtPixel(e.X, e.Y));
			return window;
		}
	}
}
