// Stand-in for MicroStation (a CAD host): its .NET platform API (add-ins, the interop application,
// model references, properties, toolbars and docking), written from the add-in's calls.
namespace Bentley.MstnPlatformNET
{
	using System;

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddInAttribute : Attribute
	{
		public string MdlTaskID { get; set; }
	}

	public abstract class AddIn
	{
		public delegate void ReloadEventHandler(AddIn sender, ReloadEventArgs eventArgs);
		public delegate void UnloadedEventHandler(AddIn sender, UnloadedEventArgs eventArgs);

		public class ReloadEventArgs : EventArgs
		{
		}

		public class UnloadedEventArgs : EventArgs
		{
		}

		public event ReloadEventHandler ReloadEvent;
		public event UnloadedEventHandler UnloadedEvent;

		protected AddIn(IntPtr mdlDesc)
		{
		}

		protected internal abstract int Run(string[] commandLine);

		internal void raiseReload()
		{
			if (ReloadEvent != null)
			{
				ReloadEvent(this, new ReloadEventArgs());
			}
		}

		internal void raiseUnloaded()
		{
			if (UnloadedEvent != null)
			{
				UnloadedEvent(this, new UnloadedEventArgs());
			}
		}
	}
}

namespace Bentley.MstnPlatformNET.InteropServices
{
	public static class Utilities
	{
		/// <summary>
		/// This stub builds one Application of its own the first time the class is used, unlike
		/// MicroStation, where ComApp gives the running session's application object.
		/// </summary>
		public static Bentley.Interop.MicroStationDGN.Application ComApp { get; } = new Bentley.Interop.MicroStationDGN.Application();
	}
}

namespace Bentley.DgnPlatformNET
{
	using System;

	public class DgnModelRef
	{
		public static DgnModelRef GetModelRef(IntPtr modelRefP)
		{
			return new DgnModelRef();
		}
	}
}

namespace Bentley.Properties
{
	public static class PropertyManager
	{
		// The stand-in's master units are degrees: metres along the equator
		public static double MasterUnitsToMeters(double masterUnits, Bentley.DgnPlatformNET.DgnModelRef modelRef)
		{
			return masterUnits * 111319.49;
		}
	}
}

namespace Bentley.UI.Controls.WinForms
{
	public class ToolBoxToolStrip : System.Windows.Forms.ToolStrip
	{
	}
}

namespace Bentley.Windowing
{
	using System.Drawing;
	using System.Windows.Forms;

	public enum DockLocation
	{
		Floating
	}

	public enum MinimumSizeType
	{
		RequiredSpace
	}

	public class WindowContent
	{
		private readonly Control content;

		internal WindowContent(Control content, Form host)
		{
			this.content = content;
			FloatingHostForm = host;
		}

		public bool Closeable
		{
			get { return FloatingHostForm.ControlBox; }
			set { FloatingHostForm.ControlBox = value; }
		}

		public Form FloatingHostForm { get; private set; }

		public Size GetMinimumSize(MinimumSizeType type)
		{
			return content.PreferredSize;
		}
	}

	public class WindowManager
	{
		private static readonly WindowManager microStation = new WindowManager();

		public static WindowManager GetForMicroStation()
		{
			return microStation;
		}

		// Every location floats here: the control is put on a form of its own, shown beside the
		// host's window where there is one
		public WindowContent DockToolbar(Control control, string name, string title, DockLocation location)
		{
			Form form = new Form { Name = name, Text = title, ShowInTaskbar = false };
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			Form window = Bentley.MstnPlatformNET.MicroStationHost.Window;
			if (window != null)
			{
				form.Owner = window;
				form.StartPosition = FormStartPosition.Manual;
				form.Location = new Point(window.Right + 8, window.Top);
			}
			form.Show();
			return new WindowContent(control, form);
		}
	}
}
