using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.TV.Scheduling;
using Microsoft.MediaCenter.UI;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using DorteRo.SystemTool;
using GarriRix.Code;
using System.Resources;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using Timer = Microsoft.MediaCenter.UI.Timer;
using PropertyChangedEventHandler = Microsoft.MediaCenter.UI.PropertyChangedEventHandler;

namespace DorteRo.SystemTool
{
    class ProgramInformation
    {
        public static String GetVersion()
        {
            return FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
        }
        public static String GetVersion(String filePath)
        {
            return FileVersionInfo.GetVersionInfo(filePath).FileVersion.ToString();
        }
    }
}

namespace GarriRix
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager resourceManager = new ResourceManager("GarriRix.Resources", typeof(Resources).Assembly);
                    resourceMan = resourceManager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static UnmanagedMemoryStream ammo_bounce => ResourceManager.GetStream("ammo_bounce", resourceCulture);

        internal static Bitmap AVM_logo2 => (Bitmap)ResourceManager.GetObject("AVM_logo2", resourceCulture);

        internal static byte[] Default => (byte[])ResourceManager.GetObject("Default", resourceCulture);

        internal static byte[] Default3 => (byte[])ResourceManager.GetObject("Default3", resourceCulture);

        internal static byte[] DefaultAuto => (byte[])ResourceManager.GetObject("DefaultAuto", resourceCulture);

        internal static Bitmap fcs_slc_2 => (Bitmap)ResourceManager.GetObject("fcs_slc_2", resourceCulture);

        internal static Bitmap fcs_uslc_2 => (Bitmap)ResourceManager.GetObject("fcs_uslc_2", resourceCulture);

        internal static Bitmap ICON => (Bitmap)ResourceManager.GetObject("ICON", resourceCulture);

        internal static Bitmap NEWUI_bg => (Bitmap)ResourceManager.GetObject("NEWUI_bg", resourceCulture);

        internal static Bitmap NEWUI_bk01 => (Bitmap)ResourceManager.GetObject("NEWUI_bk01", resourceCulture);

        internal static Bitmap NEWUI_bk02 => (Bitmap)ResourceManager.GetObject("NEWUI_bk02", resourceCulture);

        internal static Bitmap NEWUI_bt01 => (Bitmap)ResourceManager.GetObject("NEWUI_bt01", resourceCulture);

        internal static Bitmap NEWUI_bt02 => (Bitmap)ResourceManager.GetObject("NEWUI_bt02", resourceCulture);

        internal static byte[] NEWUI_Default => (byte[])ResourceManager.GetObject("NEWUI_Default", resourceCulture);

        internal static Bitmap NEWUI_FullScreen => (Bitmap)ResourceManager.GetObject("NEWUI_FullScreen", resourceCulture);

        internal static byte[] NEWUI_FullWindow => (byte[])ResourceManager.GetObject("NEWUI_FullWindow", resourceCulture);

        internal static Bitmap NEWUI_logo => (Bitmap)ResourceManager.GetObject("NEWUI_logo", resourceCulture);

        internal static byte[] NEWUI_SourceButtons => (byte[])ResourceManager.GetObject("NEWUI_SourceButtons", resourceCulture);

        internal static Bitmap NEWUI_zoom => (Bitmap)ResourceManager.GetObject("NEWUI_zoom", resourceCulture);

        internal static Bitmap OkGo_2 => (Bitmap)ResourceManager.GetObject("OkGo_2", resourceCulture);

        internal static byte[] SourceButtons => (byte[])ResourceManager.GetObject("SourceButtons", resourceCulture);

        internal static byte[] SourceButtons3 => (byte[])ResourceManager.GetObject("SourceButtons3", resourceCulture);

        internal static byte[] SourceButtonsAuto => (byte[])ResourceManager.GetObject("SourceButtonsAuto", resourceCulture);

        internal static Bitmap ufcs_slc_2 => (Bitmap)ResourceManager.GetObject("ufcs_slc_2", resourceCulture);

        internal static Bitmap ufcs_uslc_2 => (Bitmap)ResourceManager.GetObject("ufcs_uslc_2", resourceCulture);
    }

    public class Root : IAddInModule, IAddInEntryPoint
    {
        public static AVerGraphAPI averGraphAPI = null;
        public static MediaCenterEnvironment myMCEnv = null;
        public static MediaExperience myExperience = null;

        private const int HWND_BROADCAST = 0xffff;
        private const int WM_SYSCOMMAND = 0x0112;//窗口操作消息
        private const int SC_MINIMIZE = 0x0000F020;//最小化
        private const int SC_MAXIMIZE = 0xf030;//最大
        private const int SC_RESTORE = 0xf120;//还原
        private const int WM_KEYDOWN = 0x100;//键盘消息
        private const int WM_KEYUP = 0x101;

        private const int VK_ESCAPE = 0x1B;
        private const int VK_BACK = 0x08;
        private const int VK_MEDIA_STOP = 0xB2;
        private const int VK_CONTROL = 0x11; //CTRL key code
        private const int VK_PLAY = 0xFA;
        private const int T_KEY = 0x54;
        [DllImport("USER32.DLL")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("USER32.DLL")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("USER32.DLL")]
        public static extern int PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        [DllImport("USER32.DLL")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        [DllImport("USER32.DLL")]
        static extern bool GetClientRect(IntPtr hWnd, out Rect pRect);
        [DllImport("USER32.DLL")]
        static extern bool GetWindowRect(IntPtr hWnd, out Rect lpRect);
        private int appInfoDictCnt = 0;
        private int entInfoDictCnt = 0;

        private ICollection<ScheduleEvent> myScheduleEvents = null;

        // Method called by the platform to initialize this add-in
        public void Initialize(Dictionary<String, Object> appInfo,
           Dictionary<String, Object> entryPointInfo)
        {
            // Remember the sizes of the application and entry point info dictionaries
            appInfoDictCnt = appInfo.Count;
            entInfoDictCnt = entryPointInfo.Count;
            myHwnd = FindWindow("eHome Render Window", null);
        }

        // Method called by the platform to clean up state for this add-in
        public void Uninitialize()
        {

            // Called after platform calls CloseApplication()
            // Perform any cleanup
            if (re_enter)
            {
                // do not do any thing if this media center plugin is an re-entered one.
                return;
            }

            if (ui_timer != null)
            {
                ui_timer.Stop();
                ui_timer.Tick -= new EventHandler(UiTimerEventHandler);
                ui_timer.Dispose();
            }
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            if (averGraphAPI != null)
            {
                if (AVerGraphAPI.bNeedStopWhileExit)
                {
                    averGraphAPI.stop();
                    averGraphAPI.setVideoWindow(myHwnd, 0, 0, 0, 0);
                }
                if (!AVerGraphAPI.bNeedDestroyBeforeExit)
                {
                    averGraphAPI.stop();
                    averGraphAPI.restoreWMCPosition();
                }
                averGraphAPI = null;
            }
        }

        // Method called by the platform to select this add-in for use by the user.
        public void Launch(AddInHost host)
        {
            Root.host = host;        // Save for later use
            s_session = new HistoryOrientedPageSession();

            IntPtr prePWND = FindWindow(null, "Gaming Plug-IN");
            if (!IntPtr.Zero.Equals(prePWND))
            {
                re_enter = true;
                host.MediaCenterEnvironment.Dialog("Plug-in is already running, please press OK now to close this video, then press Back button several times to navigate back.", "Warning", DialogButtons.Ok, 12, true);
                exitPlugIn();
                return;
            }

            checkRuningForm = new EmptyForm();
            checkRuningForm.Show();

            host.PropertyChanged += new PropertyChangedEventHandler(hostPropertyChangedEventHandler);
            myMCEnv = host.MediaCenterEnvironment;
            myMCEnv.PropertyChanged += new PropertyChangedEventHandler(myMCEnv_PropertyChanged);
            myExperience = host.MediaCenterEnvironment.MediaExperience;


            // check if media center is recording
            try
            {
                if (MediaCenter.isRecording())
                {
                    myMCEnv.Dialog("Media Center is currently recording, Plug-in will stop.", "Warning", DialogButtons.Ok, 10, true);
                    exitPlugIn();
                    return;
                }
            }
            catch (Exception)
            {
                myMCEnv.Dialog("Please setup Media Center first.", "Warning", DialogButtons.Ok, 10, true);
                exitPlugIn();
                return;
            }

            //check if media center have any tv schedule now
            ICollection<ScheduleEvent> schedules = null;
            try
            {
                schedules = MediaCenter.GetSchedule(DateTime.Now.Subtract(new TimeSpan(24, 0, 0)), DateTime.Now.AddDays(1));
            }
            catch (Exception ex)
            {
                if (ex.Message.StartsWith("TV is not configured"))
                {
                    myMCEnv.Dialog("TV is not configured, Please setup TV signal first.", "Warning", DialogButtons.Ok, 10, true);
                }
                else
                {
                    myMCEnv.Dialog("Media Center is now in schedule event, Plug-in will stop.", "Warning", DialogButtons.Ok, 10, true);
                }
                exitPlugIn();
                return;
            }

            if (schedules != null)
            {
                foreach (ScheduleEvent schedule in schedules)
                {
                    DialogResult dr = myMCEnv.Dialog(
                "Media Center is going to record TV at " + schedule.StartTime.ToLocalTime().ToString() + ", it may stop Plug-in, Continue?", "Warning", DialogButtons.Yes | DialogButtons.No, 10, true);
                    if (dr != DialogResult.Yes)
                    {
                        exitPlugIn();
                        return;
                    }
                }
            }

            MediaCenter.monitorScheduleEvent();

            if (!MediaCenter.stopMediaCenter())
            {
                return;
            }

            if( !StartVideo() )
            {
                return;
            }

            // Navigate to the dortero plugin index page.
            s_session.GoToPage("resx://GarriRix/GarriRix.Resources/NEWUI_Default");
            GoneToPage = true;
            ui_timer = new Timer();
            ui_timer.Interval = 500; //setting timer longer to do a time stop task, for avoiding tv recording occurred.
            ui_timer.Tick += new EventHandler(UiTimerEventHandler);
            ui_timer.Start();

            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }

        private bool StartVideo()
        {
            try
            {
                averGraphAPI = new AVerGraphAPI();
                averGraphAPI.buildATVGraph();
                int num = averGraphAPI.getVideoSourceCount();
                for (int i = 0; i < num; i++)
                {
                    long sourceType;
                    averGraphAPI.getVideoSourceName(i, out sourceType);
                }
                ProcessSpecialCase();
                averGraphAPI.setRoutePin(0, currentVideoSource, true);
                try
                {
                    averGraphAPI.InstallMouseHook();
                    averGraphAPI.InstallKeyboardHook();
                }
                catch (Exception)
                {
                }
                averGraphAPI.setViewPart(false);
                averGraphAPI.run();
            }
            catch (Exception ex)
            {
                if (ex.Message.Equals("ERROR_NO_ENABLED_DORTERO_DEVICE"))
                {
                    myMCEnv.Dialog("Current used card is not DorteRo TV Tuner Card, Plug-in will stop.", "Warning", DialogButtons.Ok, 10, true);
                }
                else if (ex.Message.Equals("AVERGRAPH_E_SNAPSHOT"))
                {
                    myMCEnv.Dialog("Can't find DorteRo Snapshot filter, Plug-in will stop.", "Warning", DialogButtons.Ok, 10, true);
                }
                else if (ex.Message.Equals("ERROR_DEVICE_NOT_READY"))
                {
                    myMCEnv.Dialog("Can't find DorteRo TV Tuner Card, Plug-in will stop.", "Warning", DialogButtons.Ok, 10, true);
                }
                else if (ex.Message.Equals("Can't run graph"))
                {
                    if (MediaCenter.isEhrecvrRunning() == true)
                    {
                        DialogResult rst = myMCEnv.Dialog("Media Center Receiver Service might occupy the device. Would you like to stop it and restart plug-in?", "Warning", DialogButtons.Yes | DialogButtons.No, 10, true);
                        if (rst == DialogResult.Yes)
                        {
                            Process.Start((Environment.GetEnvironmentVariable("ProgramData")) + @"\DorteRo\DorteRo Media Center Plug-ins\StopEhrecvr.exe");
                            try
                            {
                                Thread.Sleep(1000);
                            }
                            catch(Exception)
                            {

                            }
 
                        }
                    }
                    else
                    {
                        myMCEnv.Dialog("Device can't run. Please check if other program occupied the device.", "Warning", DialogButtons.Ok, 10, true);
                    }
                }
                else
                {
                    myMCEnv.Dialog("Current used card is not DorteRo TV Tuner Card, Plug-in will stop.", "Warning", DialogButtons.Ok, 10, true);
                }
                exitPlugIn();
                return false;
            }

            return true;
        }

        private void ProcessSpecialCase()
        {
            if (averGraphAPI.getDevPath().ToUpper().Contains("VEN_1A0A&DEV_6200"))
            {
                AVerGraphAPI.bNeedDestroyBeforeExit = true;
            }
            if (averGraphAPI.getDevPath().ToUpper().Contains("VID_07CA&PID_0830"))
            {
                AVerGraphAPI.bNeedStopWhileExit = true;
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        private bool chkMcFullScreen(IntPtr vmcRenderWHandle)
        {
            Rect windowRect = new Rect();
            Rect clientRect = new Rect();
            GetWindowRect(vmcRenderWHandle, out windowRect);
            GetClientRect(vmcRenderWHandle, out clientRect);
            if( (windowRect.left==0)&&(windowRect.top==0)&&(windowRect.right==clientRect.right))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void myMCEnv_PropertyChanged(IPropertyObject sender, string property)
        {
        }

        public void hostPropertyChangedEventHandler(IPropertyObject sender, string property)
        {
            property.Contains("MediaExperience");
        }

        protected void OnScheduleEventStateChanged(object sender, ScheduleEventChangedEventArgs e)
        {
            for (int i = 0; i < e.Changes.Length; i++)
            {
                if (e.Changes[i].NewState == ScheduleEventStates.Airing || e.Changes[i].NewState == ScheduleEventStates.Recording)
                {

                    myMCEnv.Dialog("Media Center TV recording will start, Plug-in will stop now.", "Warning", DialogButtons.Ok, 10, true);
                    exitPlugIn();
                    return;
                }
            }
        }
        private void OnCaptureComplete(object sender, EventArgs e)
        {
        }
        static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Resume)
            {
                return;
            }
            else if (e.Mode == PowerModes.Suspend)
            {
                exitPlugIn();
            }
        }
        public static double WMCVersion
        {
            /*  1. Vista SP1 without KB2346759  1.0  CurrentVersion1  0
                2. Vista SP1 with KB2346759     2.0  CurrentVersion2  0
                3. Vista SP2                    3.0  CurrentVersion3  0
                4. Win7 RTM                     4.0  CurrentVersion4  0
                5. Win7 SP1                     5.0  CurrentVersion5  0
                6. ?                            6.0  CurrentVersion6  1      2.5MB      1.00 - 1.07 b12     BDA TV / TV Tuner
                7. Win8 RTM                     6.2  CurrentVersion6  1      1.6MB      1.09 b13            BDA TV / TV Tuner
             */
            get
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center", false);
                if (key != null)
                {
                    object o = key.GetValue("Ident");
                    if( o != null)
                    {
                        double fVer = 5.0;
                        try
                        {
                            fVer = double.Parse(o.ToString(), CultureInfo.InvariantCulture);
                        }
                        catch
                        {

                        }
                        return fVer;
                    }
                }
                return 5.0;   // if can't determine the WMC Version, we still use WMC 5.0 that can solve almost of all problems.
            }
        }
        public static void exitPlugIn()
        {

            exitPlugInThreadHandle();
            try
            {
                // Perform any cleanup
                if (averGraphAPI != null)
                {
                    averGraphAPI.UnInstallKeyboardHook();
                    averGraphAPI.UnInstallMouseHook();
                    averGraphAPI.setMute(true);
                    averGraphAPI.setVideoWindow(myHwnd, 0, 0, 0, 0);
                    if (AVerGraphAPI.bNeedStopWhileExit)
                    {
                        averGraphAPI.stop();
                        averGraphAPI.destroy();
                    }
                    if (AVerGraphAPI.bNeedDestroyBeforeExit)
                    {
                        averGraphAPI.stop();
                        averGraphAPI.setRoutePin(0, 0, true);
                        averGraphAPI.destroy();
                    }
                }
                if (checkRuningForm != null)
                {
                    checkRuningForm.Dispose();
                    checkRuningForm = null;
                }
            }
            catch (Exception)
            {
            }
        }

        private static void exitPlugInThreadHandle()
        {
            try
            {
                double wmcVersion = WMCVersion;
                if (wmcVersion <= 5.0)
                {
                    for (int i = 0; i < 5; ++i)   //By default, 《windows media plug-in》will display 5 pages after plug-in cloose
                    {
                        s_session.BackPage();
                    }
                    host.ApplicationContext.CloseApplication();
                }
                else
                {
                    if (host != null)
                    {
                        for (int i = 0; i < 5; ++i)   //By default, 《windows media plug-in》will display 5 pages after plug-in cloose
                        {
                            s_session.BackPage();
                        }
                        if (GoneToPage)
                            host.ApplicationContext.CloseApplication();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private static AddInHost host;
        private static int secs = 0;
        private static IntPtr myHwnd = IntPtr.Zero;
        private static Boolean re_enter = false;
        private static Boolean GoneToPage = false;

        public MediaTransport myTransp;

        public static HistoryOrientedPageSession s_session;

        private static Timer ui_timer = null;

        public static int currentVideoSource = 1;
        private int vmc_cur_video_src_idx = 0;
        private Boolean vmc_was_playing = false;
        private Boolean vmc_was_fullscreen = false;
        private int cur_video_src_cnt = 0;
        TVCardId cur_tvcid;
        public static Boolean m_bEnterFullScreen = false;
        private static EmptyForm checkRuningForm = null;

        protected int m_width;
        protected int m_height;
        private void UiTimerEventHandler(object sender, EventArgs e)
        {
            if (e == null)
            {
                return;
            }

            int canvas_width, canvas_height;
            AVerGraphAPI.GetWindowSize(out canvas_width, out canvas_height);
            if( (m_width!=canvas_width)||(m_height!=canvas_height))
            {
                m_width = canvas_width;
                m_height = canvas_height;
                if (AVerTVCinfo.instance != null)
                {
                    AVerTVCinfo.instance.ViewPortLeftPosition = null;
                }
            }

            secs = secs + 1;
            try
            {
                if (!host.ApplicationContext.IsForegroundApplication)  // we can't obtain this property from under sub_window yet.
                {
                    if (averGraphAPI != null)
                    {
                        averGraphAPI.UnInstallKeyboardHook();
                        averGraphAPI.UnInstallMouseHook();
                        averGraphAPI.setMute(true);
                        averGraphAPI.setVideoWindow(myHwnd, 0, 0, 0, 0);
                        averGraphAPI.destroy();
                        averGraphAPI = null;
                    }
                    exitPlugIn();
                    return;
                }
                else
                {
                    //do real ui update timer job
                    if (averGraphAPI == null)
                    {
                        ui_timer.Stop();
                        exitPlugIn();
                        return;
                    }
                }
                MediaCenter.stopMediaCenter();
                try
                {
                    myScheduleEvents = MediaCenter.GetSchedule(System.DateTime.Now.Subtract(new TimeSpan(0, 0, 60)), System.DateTime.Now.AddSeconds(60));
                }catch(Exception)
                {
	            }
                if( (myScheduleEvents!=null)&&(myScheduleEvents.Count>0))
                {
                    myMCEnv.Dialog("Media Center is currently recording, Plug-in will stop.", "Warning", DialogButtons.Ok, 10, true);
                    exitPlugIn();
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
