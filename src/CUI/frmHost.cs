namespace plugin_3dm_microstation.CUI
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Holds the toolbar's icons, one under each ImageKey that ToolbarManager uses. The art is
	/// missing: each icon is a blank 16x16 placeholder.
	/// </summary>
	internal class frmHost : Form
	{
		internal ImageList imlToolbarIcons = new ImageList();

		internal frmHost()
		{
			string[] keys =
			{
				"SDK-Plugin-Toolbar-0-Power-Off-16",
				"SDK-Plugin-Toolbar-0-Power-On-16",
				"SDK-Plugin-Toolbar-1-Footprints-Disabled-16",
				"SDK-Plugin-Toolbar-1-Footprints-Enabled-16",
				"SDK-Plugin-Toolbar-2-PickLocation-16",
				"SDK-Plugin-Toolbar-3-SaveObjects-16",
				"SDK-Plugin-Toolbar-4-Overlays-16",
				"SDK-Plugin-Toolbar-5-HelpHome-16"
			};
			foreach (string key in keys)
			{
				Bitmap placeholder = new Bitmap(16, 16);
				Graphics.FromImage(placeholder).Clear(Color.LightGray);
				imlToolbarIcons.Images.Add(key, placeholder);
			}
		}
	}
}
