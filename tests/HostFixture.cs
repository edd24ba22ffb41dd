[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Windows.Forms;
	using Bentley.Interop.MicroStationDGN;
	using Bentley.MstnPlatformNET;
	using Bentley.MstnPlatformNET.InteropServices;
	using plugin_3dm_microstation;
	using plugin_3dm_microstation.CUI;
	using Xunit;
	using Xunit.Abstractions;
	using Xunit.Sdk;

	// The add-in loaded once by the host stand-in's loading code, with AppData in a folder of its own
	public class HostFixture
	{
		public readonly string AppData = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid().ToString("N"));
		public readonly string AddInPath = typeof(PluginMicrostation).Assembly.Location;

		public HostFixture()
		{
			Directory.CreateDirectory(AppData);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
			MicroStationHost.Load(AddInPath, new string[0]);
		}

		public string LogText()
		{
			string log = Path.Combine(AppData, "RenvaLio", "microstation_3dmc_log.txt");
			using (StreamReader reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				return reader.ReadToEnd();
			}
		}

		public static ToolStripItem Button(int index)
		{
			return ToolbarManager.tsi0.Owner.Items[index];
		}

		public static void Click(int index)
		{
			Button(index).PerformClick();
		}

		public static ModelReference Model
		{
			get { return Utilities.ComApp.ActiveModelReference; }
		}

		public static Element[] OnLevel(string level)
		{
			return Model.GetElements().Where(e => e.Level != null && e.Level.Name == level).ToArray();
		}

		public static Level LevelNamed(string name)
		{
			return Utilities.ComApp.ActiveDesignFile.Levels.FirstOrDefault(l => l.Name == name);
		}

		// The plugin draws from its timer thread
		public static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Thread.Sleep(100);
			}
			Assert.True(condition());
		}
	}

	// The jobs build on each other as a user's session does: they run in the order of their names
	public class ByName : ITestCaseOrderer
	{
		public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
		{
			return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
		}
	}
}
