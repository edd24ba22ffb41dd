/*
 * Registers one shared object with the MicroStation COM application to receive view-redraw and
 * model-activation events. InstallHandlers defers the registration by half a second through a
 * one-shot timer. The _installing flag lets HandlersInstalled report true while that registration
 * is pending. Each redraw notifies the plugin instance, while the activation events only write
 * debug traces.
 */
using System.Diagnostics;
using System.Threading;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.Windowing;
using Bentley.DgnPlatformNET;


namespace plugin_3dm_microstation

{
    public class ViewChangeHandler : IViewUpdateEvents, IModelActivateEvents
    {
        /// <summary>
        /// True from InstallHandlers until the timer has fired, even when the registration was then
        /// skipped.
        /// </summary>
        static private bool _installing;
        private static System.Timers.Timer tmr;

        public static void InstallHandlers()
        {
            // crash fix - check handlers are installed on a timer
            _installing = true;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the registration runs
            // off the thread that called InstallHandlers.
            tmr = new System.Timers.Timer(500); // 500ms timer
            tmr.Elapsed += Tmr_Elapsed;
            tmr.Enabled = true; // Enable it
        }

        private static void Tmr_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Disabling first makes the timer act once; otherwise it would repeat the install
            // every 500 ms.
            tmr.Enabled = false; // stop the timer
            _InstallHandlers();
            tmr.Dispose(); // cleanup 
            tmr = null;
            _installing = false;
        }
        private static void _InstallHandlers()
        {
            // With no active model nothing is registered, and once _installing clears,
            // HandlersInstalled reads false, so a caller can try again.
            if (Utilities.ComApp.HasActiveModelReference)
            {
                // Removing any previous object first keeps a single registration, so events are
                // not delivered twice.
                RemoveHandlers();
                oEventHandlers = new ViewChangeHandler();
                Utilities.ComApp.AddModelActivateEventsHandler(oEventHandlers);
                Utilities.ComApp.AddViewUpdateEventsHandler(oEventHandlers);
            }
        }
        public static void RemoveHandlers()
        {
            if (oEventHandlers != null)
            {
                Utilities.ComApp.RemoveModelActivateEventsHandler(oEventHandlers);
                Utilities.ComApp.RemoveViewUpdateEventsHandler(oEventHandlers);
            }
            // Cleared even when already null, so a second call is a no-op.
            oEventHandlers = null;
        }
        public static bool HandlersInstalled
        {
            get { return (oEventHandlers != null) || _installing; }
        }

        public static ViewChangeHandler oEventHandlers;

        #region IViewUpdateEvents Members
        /// <summary>
        /// Runs after every redraw and forwards to updatedMSView without looking at the views,
        /// models or drawing mode passed in.
        /// </summary>
        void IViewUpdateEvents.AfterRedraw(ref View[] TheViews, ref ModelReference[] TheModels, MsdDrawingMode DrawMode)
        {
            // When a model is activated or closed, the views are reopened, there is probably one or more "AfterRedraw" event triggered
			PluginMicrostation.INSTANCE.updatedMSView();
        }       
        void IViewUpdateEvents.BeforeRedraw(ref View[] TheViews, ref ModelReference[] TheModels, MsdDrawingMode DrawMode)
        {
        }
        #endregion IViewUpdateEvents Members
        #region IModelActivateEvents Members

        // https://communities.bentley.com/communities/mdp/design_data_capture/f/design-data-capture-history1/197299/microstation-v8i-sharing-acs-synchronized-with-current-view-the-right-way/1203297
        void IModelActivateEvents.BeforeActivate(ModelReference TheModel)
        {
            string strDebug = "IModelActivateEvents_BeforeActivate: ";
            // The guard lets getDocument run only when an active model exists.
            if (Utilities.ComApp.HasActiveModelReference)
            {
                strDebug += " previous active " + PluginMicrostation.INSTANCE.getDocument().Name + ", ";
            }
            strDebug += " next active " + TheModel.Name + ", ";
            
            // Debug.WriteLine is compiled only into DEBUG builds, so these traces are absent from
            // release builds.
            Debug.WriteLine(strDebug);
        }
        void IModelActivateEvents.AfterActivate(ModelReference TheModel)
        {
            string strDebug = "IModelActivateEvents_AfterActivate: model " + TheModel.DesignFile.Name + " -- " + TheModel.Name;
            Debug.WriteLine(strDebug);
        }

        #endregion IModelActivateEvents Members
    }
}
