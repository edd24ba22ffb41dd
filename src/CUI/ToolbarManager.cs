/*
 * Builds a floating, fixed-size MicroStation toolbar of six buttons and keeps the buttons in
 * static fields so their icons and enabled state can change later. BuildToolbar creates the strip,
 * wires each button's Click to a private handler that forwards to a plugin command, and docks the
 * strip. Only the power and help buttons start enabled. SetToolbarActive later switches the power
 * icon on, sets the footprints icon from its flag and enables the other four. BuildToolbar has to
 * run first, because SetToolbarActive writes through the fields it fills.
 */
using Bentley.UI.Controls.WinForms;
using System;
using System.Windows.Forms;
using Bentley.Windowing;
using Bentley.MstnPlatformNET;
using System.Drawing;


namespace plugin_3dm_microstation.CUI
{
    class ToolbarManager
    {
        /// <summary>
        /// BuildToolbar fills these in the order 0, 1, 2, 4, 3, 5, so on the strip the overlays
        /// button (tsi4) sits before the add-to-layer button (tsi3); the field number follows the
        /// icon key, not the position.
        /// </summary>
        static internal ToolStripItem tsi0;
        static internal ToolStripItem tsi1;
        static internal ToolStripItem tsi2;
        static internal ToolStripItem tsi3;
        static internal ToolStripItem tsi4;
        static internal ToolStripItem tsi5;

        internal static void BuildToolbar()
        {
            // Build Control
            ToolBoxToolStrip control = new ToolBoxToolStrip();
            control.Name = "RenvaLio";
            control.Text = "RenvaLio 3dm";
            control.Visible = true;
            // Icons are chosen by ImageKey on each item, so every key used below and in
            // SetToolbarActive must name an image in this list.
            control.ImageList = (new frmHost()).imlToolbarIcons;

            // Add button on/off
            tsi0 = control.Items.Add("");
            tsi0.ToolTipText = "Open the 3D Mappling Viewer";
            tsi0.ImageKey = "SDK-Plugin-Toolbar-0-Power-Off-16";
            tsi0.Click += new EventHandler(RenvaLioPlugin_click);
            tsi0.Enabled = true;

            // Add button 1
            tsi1 = control.Items.Add("");
            tsi1.ToolTipText = "Show or hide the footprints";
            tsi1.ImageKey = "SDK-Plugin-Toolbar-1-Footprints-Disabled-16";
            tsi1.Click += new EventHandler(RenvaLioFootprints_click);
            // Stays disabled until SetToolbarActive enables it along with buttons 2, 3 and 4.
            tsi1.Enabled = false;

            // Add button 2
            tsi2 = control.Items.Add("");
            tsi2.ToolTipText = "Pick location";
            tsi2.ImageKey = "SDK-Plugin-Toolbar-2-PickLocation-16";
            tsi2.Click += new EventHandler(RenvaLioPickLocation_click);
            tsi2.Enabled = false;

            // Add button 4
            tsi4 = control.Items.Add("");
            tsi4.ToolTipText = "Add overlays";
            tsi4.ImageKey = "SDK-Plugin-Toolbar-4-Overlays-16";
            tsi4.Click += new EventHandler(RenvaLioOverlays_click);
            tsi4.Enabled = false;

            // Add button 3
            tsi3 = control.Items.Add("");
            tsi3.ToolTipText = "Add to layer";
            tsi3.ImageKey = "SDK-Plugin-Toolbar-3-SaveObjects-16";
            tsi3.Click += new EventHandler(RenvaLioMeasurements_click);
            tsi3.Enabled = false;

            // Add button 5
            tsi5 = control.Items.Add("");
            tsi5.ToolTipText = "Open the help pages";
            tsi5.ImageKey = "SDK-Plugin-Toolbar-5-HelpHome-16";
            tsi5.Click += new EventHandler(RenvaLioHelp_click);
            tsi5.Enabled = true;


            // Add the toolbar control to MicroStation
            WindowContent toolboxDockedWindow = WindowManager.GetForMicroStation().DockToolbar(control, "RenvaLio", "RenvaLio 3dm", DockLocation.Floating);

            // Adjust size: consider toolbar is floating dialog
            toolboxDockedWindow.Closeable = false;
            // Starts from the space the toolbar strictly needs and pads it by 60 wide and 40 high;
            // for a required 200 by 30 the form becomes 260 by 70.
            Size toolboxSize = toolboxDockedWindow.GetMinimumSize(MinimumSizeType.RequiredSpace);
            toolboxSize.Height = toolboxSize.Height + 40;
            toolboxSize.Width = toolboxSize.Width + 60;
            
            toolboxDockedWindow.FloatingHostForm.Size = toolboxSize;
            // Setting both maximum and minimum to the current size pins the form, so the user
            // cannot resize it, and the fixed tool-window border below matches that.
            toolboxDockedWindow.FloatingHostForm.MaximumSize = toolboxDockedWindow.FloatingHostForm.Size;
            toolboxDockedWindow.FloatingHostForm.MinimumSize = toolboxDockedWindow.FloatingHostForm.Size;
            toolboxDockedWindow.FloatingHostForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
        }
        /// <summary>
        /// Each click handler ignores the sender and event data and calls the matching command with
        /// an empty string argument.
        /// </summary>
        private static void RenvaLioPlugin_click(object sender, EventArgs e)
        {
            ButtonPlugin.RenvaLioPluginCommand("");
        }
        private static void RenvaLioFootprints_click(object sender, EventArgs e)
        {
            ButtonFootprints.RenvaLioFootprintsCommand("");
        }
        private static void RenvaLioPickLocation_click(object sender, EventArgs e)
        {
            ToolPickLocation.RenvaLioPickLocationCommand("");
        }
        private static void RenvaLioMeasurements_click(object sender, EventArgs e)
        {
            ButtonMeasurements.RenvaLioMeasurementsCommand("");
        }
        private static void RenvaLioOverlays_click(object sender, EventArgs e)
        {
            ButtonOverlays.RenvaLioOverlaysCommand("");
        }
        private static void RenvaLioHelp_click(object sender, EventArgs e)
        {
            ButtonHelp.RenvaLioHelpCommand("");
        }

        /// <summary>
        /// Works in one direction only: nothing here disables the buttons again or restores the
        /// power-off icon, while the footprints icon follows the flag on every call. If
        /// BuildToolbar has not run, the fields are null and the first assignment throws
        /// NullReferenceException.
        /// </summary>
        internal static void SetToolbarActive(bool footprintsActive)
        {
            tsi0.ImageKey = "SDK-Plugin-Toolbar-0-Power-On-16";
            if (footprintsActive) 
                tsi1.ImageKey = "SDK-Plugin-Toolbar-1-Footprints-Enabled-16"; 
            else
                tsi1.ImageKey = "SDK-Plugin-Toolbar-1-Footprints-Disabled-16";
            tsi1.Enabled = true;
            tsi2.Enabled = true;
            tsi3.Enabled = true;
            tsi4.Enabled = true;
        }
    }
}
