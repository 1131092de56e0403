/*
 * Overlays a borderless, see-through form carrying a video panel on top of another top-level
 * window found by its class name, and switches the capture source, view size and pause state for
 * that overlay. GarriRix_View runs the one-time setup: it measures the other window, sizes the
 * panel to its client area, builds the filter list and capture object, creates a 250 ms timer and
 * then selects the initial source through ViewMini. ViewIt decodes one integer into a view size
 * and a source index, attaches the panel and starts or stops the timer. Each timer pass either
 * replaces the other window's full-screen state with a stretched placement or resizes the panel to
 * follow its client area. The key handler undoes that stretch and switches back to the size 0
 * mode. All of these share the static rectangles, the timer flags and the window handles.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GarriRix.View {
    public class Sticker : System.Windows.Forms.Form {
        /// <summary>
        /// Sequential layout lets this marshal as the native RECT that GetWindowRect and
        /// GetClientRect fill; field order must not change.
        /// </summary>
        [Serializable]
        [StructLayout( LayoutKind.Sequential )]
        public struct RECT {
            //Position of the left edge of the rectangle
            public int left;
            //Position of the top edge of the rectangle
            public int top;
            //Position of the right edge of the rectangle
            public int right;
            //Position of the bottom edge of the rectangle
            public int bottom;

            public RECT( int left, int top, int right, int bottom ) {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
        }

        /// <summary>
        /// Used only as a member of WINDOWPLACEMENT, so its layout must match the native POINT.
        /// </summary>
        [Serializable]
        [StructLayout( LayoutKind.Sequential )]
        public struct POINT {
            public int x;
            public int y;

            public POINT( int x, int y ) {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Field order and widths mirror the native placement record; length has to hold the
        /// structure size before it is passed to the placement calls.
        /// </summary>
        [Serializable]
        [StructLayout( LayoutKind.Sequential )]
        public struct WINDOWPLACEMENT {
            public uint length;
            public uint flags;
            public uint showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        // ShowWindow() Commands
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_RESTORE = 9;

        // HWND_X Variables
        private const int HWND_TOP = 0;
        private const int HWND_TOPMOST = -1;

        // WM_X Messages
        private const int WM_PAINT = 0xf;
        /// <summary>
        /// Sent to the other window with SC_RESTORE or SC_MAXIMIZE to change its state without
        /// moving it directly.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_USER = 0x0400; // WM_USER: User-defined,
                                            // private to apps that share
                                            // the window messages. WM_USER to 0x7FFF is available.
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;

        // WM_SYSCOMMAND Parameters
        private const int SC_SIZE = 0xF000;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_RESTORE = 0xF120;
        private const int SC_CLOSE = 0xF060;

        // WM_KEYx Parameters
            // VK_x Variables
            private const int rect_timer_interval = 250; // 250 milliseconds

            private const int VK_SHIFT = 0x010;
            private const int VK_CONTROL = 0x011;
            private const int VK_BACK = 0x008;
            private const int VK_MENU = 0x012; // ALT key
            private const int VK_ESCAPE = 0x001b;
            private const int VK_LEFT = 0x025;
            private const int VK_UP = 0x026;
            private const int VK_RIGHT = 0x027;
            private const int VK_DOWN = 0x028;

            private const int VK_ADD = 0x006B; // Numpad Plus
            private const int VK_SUBTRACT = 0x006D; // Numpad Minus

            private const int VK_F4 = 0x0073; // F4 Key
            private const int VK_F9 = 0x0078; // F9 Key
            private const int VK_F10 = 0x0079; // F10 Key

            /// <summary>
            /// These three codes are forwarded to the other window as key-up messages by the volume
            /// cases in my_KeyDown.
            /// </summary>
            private const int VK_VOLUME_MUTE = 0x00AD; // Volume Mute Key
            private const int VK_VOLUME_DOWN = 0x00AE; // Volume Down Key
            private const int VK_VOLUME_UP = 0x00AF; // Volume Up Key

        /// <summary>
        /// Created once in GarriRix_View; ViewSize, ViewIt, DoRefresh and the power methods
        /// dereference it, so they need that setup to have succeeded.
        /// </summary>
        public GarriRix.Dsx.Cap myCap;
        private GarriRix.Dsx.Filters filters;

        /// <summary>
        /// Chooses which audio-source mapping ViewIt applies; card ids other than M116 and A16D
        /// leave the audio source alone.
        /// </summary>
        private TVCardId cur_tvcid;

        /// <summary>
        /// After a switch this holds the decoded source index, e.g. ViewIt = 203 leaves 3, or the
        /// raw negative value after a pause.
        /// </summary>
        private int view_it = -1; // -1 = not initialized
        /// <summary>
        /// 0, 1 or 2, always written together with myCap.ViewSize so the two agree.
        /// </summary>
        private int view_size;
        /// <summary>
        /// Set only by a pause: -(value + 200), so ViewIt = -202 stores 2.
        /// </summary>
        private int view_size_paused;
        private bool view_paused;
        /// <summary>
        /// Picks the horizontal margin and extra height used when the timer stretches the other
        /// window.
        /// </summary>
        private bool mce_is_wide;
        private bool vmc_full_scrn;
        /// <summary>
        /// True while the timer's stretched placement is in force; my_KeyDown uses it to know the
        /// original rectangle must be put back.
        /// </summary>
        private bool alt_full_scrn;
        private System.Windows.Forms.Panel panelVideo;

        /// <summary>
        /// Set after InitializeComponent; ViewIt's non-paused bands only switch sources, attach the
        /// panel and record view_it when this is true.
        /// </summary>
        private bool form_ready;
        private IntPtr myWHandle = IntPtr.Zero;
        private IntPtr pvWHandle = IntPtr.Zero;
        private IntPtr vmcRenderWHandle = IntPtr.Zero;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer rect_timer;
        /// <summary>
        /// Gate read by RectTimerEventHandler; cleared while paused and briefly while a volume key
        /// is forwarded.
        /// </summary>
        private volatile bool rect_timer_go;
        /// <summary>
        /// Reentrancy guard, so a pass that starts while another is still running returns at once.
        /// </summary>
        private volatile bool rect_timer_ing;
        /// <summary>
        /// Counts every handler call, including those the gate or guard turn away.
        /// </summary>
        private ulong rect_timer_accu;
        private System.Drawing.Size cap_frame_size;
        /// <summary>
        /// Frame rate scaled by 1000 and truncated, e.g. 29.97 becomes 29970.
        /// </summary>
        private int cap_frame_rate;
        private bool Is_Pal;

        /// <summary>
        /// These statics are shared by every instance; GarriRix_View and chkMcFullScreen overwrite
        /// them.
        /// </summary>
        static bool vmcFullScreenOrig;
        static RECT vmcRectBoundOrig;
        /// <summary>
        /// Width divided by height of the other window's windowed bounds, e.g. 1024 x 768 gives
        /// 1.333; used to derive the stretched height.
        /// </summary>
        static double vmcRectBoundOrigRatio;
        static RECT vmcRectBoundBackup;
        static RECT vmcRectBound;
        static RECT vmcRectClient;
        /// <summary>
        /// Kept one pixel smaller than the client rectangle in each dimension, and copied to the
        /// panel size.
        /// </summary>
        Size vmcClientSize;

        /// <summary>
        /// Win32 returns IntPtr.Zero when no window matches, and that handle is then used by every
        /// later call.
        /// </summary>
        [DllImport( "USER32.DLL" )]
        public static extern IntPtr FindWindow( string lpClassName,
                                                string lpWindowName );

        [DllImport("USER32.DLL")]
        public static extern IntPtr GetTopWindow( IntPtr hWnd );

        [DllImport("USER32.DLL")]
        public static extern bool GetClientRect( IntPtr hWnd, out RECT lpRect );

        [DllImport("USER32.DLL")]
        public static extern bool GetWindowRect( IntPtr hWnd, out RECT lpRect );

        [DllImport( "user32.dll" )]
        private static extern bool SetWindowPlacement( IntPtr hWnd,
                                                       [In] ref WINDOWPLACEMENT lpwndpl );
        [DllImport( "user32.dll" )]
        private static extern bool GetWindowPlacement( IntPtr hWnd,
                                                       out WINDOWPLACEMENT lpwndpl );

        [DllImport("USER32.DLL")]
        public static extern bool MoveWindow( IntPtr hWnd, int X, int Y,
                                              int nWidth, int nHeight,
                                              bool bRepaint );

        /// <summary>
        /// Every call here passes uFlags 0, so position, size and z-order are all applied.
        /// </summary>
        [DllImport("USER32.DLL")]
        public static extern bool SetWindowPos(
               IntPtr hWnd, // window handle
               IntPtr hWndInsertAfter, // placement-order handle
               int X, // horizontal position
               int Y, // vertical position
               int cx, // width
               int cy, // height
               uint uFlags ); // window-positioning options

        [DllImport( "USER32.DLL" )]
        public static extern bool SetForegroundWindow( IntPtr hWnd );

        [DllImport( "USER32.DLL" )]
        public static extern bool UpdateWindow( IntPtr hWnd );

        /// <summary>
        /// SendMessage returns only after the target window has processed the message, so the code
        /// after it sees the result.
        /// </summary>
        [DllImport("USER32.DLL")]
        public static extern int SendMessage( IntPtr hWnd, uint Msg,
                                              int wParam, int lParam );

        /// <summary>
        /// While true, the timer pass does not take focus back from the other window.
        /// </summary>
        volatile bool sema_keyfocus_yield;

        /// <summary>
        /// Win32 client rectangles start at 0,0, so the client's right edge is its width; the
        /// window counts as full screen when its outer bounds start at 0,0 and are no wider than
        /// the client. Example: outer 0,0,1920,1080 with client width 1920 gives true, while a
        /// framed window at 0,0 with outer right 1936 gives false. It also overwrites vmcRectBound,
        /// vmcRectClient and vmc_full_scrn.
        /// </summary>
        private bool chkMcFullScreen() {
            GetWindowRect( vmcRenderWHandle, out vmcRectBound );
            GetClientRect( vmcRenderWHandle, out vmcRectClient );
            vmc_full_scrn = vmcRectBound.left == 0 &&
                            vmcRectBound.top == 0 &&
                            vmcRectBound.right == vmcRectClient.right;
            return vmc_full_scrn;
        }

        int vmc_TV_signal_routed_to;
        bool garririx_view_initialized;
        bool garririx_view_initializing;

        /// <summary>
        /// Returns 1 when setup already finished or is in progress, -2 when the filter list cannot
        /// be built, and 0 on success; capture-object failures are thrown. src indexes the video
        /// sources, got_aver_idx the input devices, and tvcid is cast to TVCardId.
        /// </summary>
        public int GarriRix_View( int src, bool iswide,
                              int got_aver_idx, int tvcid ) {
            if ( garririx_view_initialized )
                return 1;
            if ( garririx_view_initializing )
                return 1;
            // Set before any work so that a nested call during setup returns 1; the failure paths
            // below clear it before leaving.
            garririx_view_initializing = true;
            vmc_TV_signal_routed_to = src;
            mce_is_wide = iswide;
            cur_tvcid = (TVCardId)tvcid;

            if ( !form_ready ) {
                InitializeComponent();
                form_ready = true;
            }

            vmcRenderWHandle = FindWindow("eHome Render Window", null);

            // A maximized window is restored first so that the bounds and ratio read next describe
            // its windowed size; it is maximized again at the end.
            vmcFullScreenOrig = chkMcFullScreen();
            if ( vmcFullScreenOrig )
                SendMessage( vmcRenderWHandle, WM_SYSCOMMAND, SC_RESTORE, 0 );

            GetWindowRect( vmcRenderWHandle, out vmcRectBoundOrig );
            vmcRectBoundOrigRatio =
                ( (double)vmcRectBoundOrig.right -
                  (double)vmcRectBoundOrig.left ) /
                ( (double)vmcRectBoundOrig.bottom -
                  (double)vmcRectBoundOrig.top );

            GetClientRect( vmcRenderWHandle, out vmcRectClient );

            // A zero-width stored size makes the first call resize the panel; a 1280 x 720 client
            // gives a 1279 x 719 panel.
            if ( vmcClientSize.Width != vmcRectClient.right ) {
                vmcClientSize.Width  = vmcRectClient.right - 1;
                vmcClientSize.Height = vmcRectClient.bottom - 1;
                panelVideo.Size = vmcClientSize;
                panelVideo.Capture = false;
            }

            // Reading Handle creates the native windows if needed; the panel handle is passed to
            // the capture object.
            myWHandle = this.Handle;
            pvWHandle = panelVideo.Handle;

            // The filter list and capture object are kept from an earlier failed call, so a retry
            // only builds what is still missing.
            if ( filters == null ) {
                try {
                    filters = new GarriRix.Dsx.Filters();
                }
                catch ( Exception ) {
                    garririx_view_initializing = false;
                    return -2;
                }
            }
            if ( myCap == null ) {
                try {
                    myCap = new GarriRix.Dsx.Cap( filters.VideoInputDevices[
                                                           got_aver_idx ],
                                              vmc_TV_signal_routed_to,
                                              tvcid,
                                              vmcRenderWHandle,
                                              pvWHandle );
                }
                catch ( Exception e ) {
                    // The message checks run in order, so a text containing both "Snapshot" and
                    // "signal" gets the first exception.
                    garririx_view_initializing = false;
                    // Only these three message texts become ArgumentException. Any other failure
                    // is rethrown as it is.
                    if ( e.Message.Contains( "Snapshot" ) ) {
                        throw new ArgumentException(
                            "GarriRix_View: DorteRo Snapshot filter not found." );
                    }
                    else
                        if ( e.Message.Contains( "signal" ) ) {
                        throw new ArgumentException(
                            "GarriRix_View: Tuner signal is not present." );
                    }
                    else
                        if ( e.Message.Contains(
                                               "Set VideoStandard Error" ) ) {
                        throw new ArgumentException(
                            "createGraph: Set VideoStandard Error." );
                    }
                    else
                        throw;
                }
            }

            myCap.CaptureComplete += new System.EventHandler( this.OnCaptureComplete );

            // A fully transparent form, with no view window set, so the first ViewIt switch
            // attaches the panel.
            Opacity = 0;
            panelVideo.Size = vmcClientSize;
            myCap.ViewWindow = null;

            // The timer starts stopped; ViewIt starts it, because it finds a non-null timer and
            // takes its Start branch.
            rect_timer = new System.Windows.Forms.Timer();
            rect_timer.Interval = rect_timer_interval; // 250 milliseconds
            rect_timer.Tick +=
                new System.EventHandler(this.RectTimerEventHandler);
            rect_timer.Stop();

            try {
                // A failure while reading capture properties is ignored so setup can still
                // complete.
                DoRefresh();
            }
            catch { }
            garririx_view_initializing = false;
            garririx_view_initialized = true;
            // Passes through ViewIt as 200 + src, i.e. view size 0 with source src, which also
            // starts the timer.
            ViewMini( src );
            // Puts back the maximized state found at the start; once the timer runs, a pass sees
            // it and applies the stretched placement.
            if ( vmcFullScreenOrig )
                SendMessage( vmcRenderWHandle, WM_SYSCOMMAND, SC_MAXIMIZE, 0 );

            return 0;
        }

        /// <summary>
        /// Encodes src into the 200 band of ViewIt, e.g. src 3 becomes 203.
        /// </summary>
        private void ViewMini( int src ) {
            ViewIt = 200 + src;
        }

        /// <summary>
        /// Encodes src into the 100 band of ViewIt, selecting view size 1.
        /// </summary>
        private void ViewSmall( int src ) {
            ViewIt = 100 + src;
        }

        /// <summary>
        /// Copies capture properties into fields; each read except IsPal has its own try, so one
        /// failing property does not skip the rest.
        /// </summary>
        private void DoRefresh() {
            if ( myCap != null ) {
                int vid_in_dev_idx = myCap.VideoDevice;
            }
            try {
                int vid_in_src_idx = myCap.VideoSource;
            }
            catch (Exception) {}
            try {
                cap_frame_rate = (int)( myCap.FrameRate * 1000.0 );
            }
            catch (Exception) {}
            try {
                cap_frame_size = myCap.FrameSize;
            }
            catch (Exception) {}
            Is_Pal = myCap.IsPal;
        }
        protected override void Dispose( bool disposing ) {
            if ( disposing && components != null )
                components.Dispose();
            if ( disposing && rect_timer != null )
                rect_timer.Dispose();
            base.Dispose( disposing );
        }

        /// <summary>
        /// Accepts only 0, 1 and 2; any other value leaves both the field and the capture object
        /// unchanged. Unlike ViewIt, it does not touch the timer, focus or source.
        /// </summary>
        public int ViewSize {
            get { return view_size; }
            set {
                switch ( value ) {
                    case 0: // Normal size
                        view_size = 0;
                        myCap.ViewSize = 0;
                        break;
                    case 1: // Full screen
                        view_size = 1;
                        myCap.ViewSize = 1;
                        break;
                    case 2: // Full Size
                        view_size = 2;
                        myCap.ViewSize = 2;
                        break;
                }
            }
        }

        public bool ViewPaused {
            get { return view_paused; }
        }

        public int ViewSizePaused {
            get { return view_size_paused; }
        }

        /// <summary>
        /// Decodes one integer: 0-99 gives size 2, 100-199 size 1, 200 and up size 0, each with the
        /// index after the band offset, e.g. 105 is size 1 with source 5; negatives pause.
        /// </summary>
        public int ViewIt {
            get { return view_it; }
            set {
                System.GC.Collect();
                // Runs one timer pass straight away, without waiting for a tick, so the other
                // window's current state is handled before the switch.
                rect_timer_go = true;
                RectTimerEventHandler( this, null );
                if ( value >= 0 && value < 100 ) {
                    view_size = 2;
                    myCap.ViewSize = 2;
                    view_paused = false;
                    // Before the form exists only the size fields change, and view_it keeps its
                    // old value.
                    if ( form_ready ) {
                        Activate();
                        if ( myCap != null ) {
                            myCap.VideoSource = myCap.VideoSources[ value ];
                            // Source 0 uses audio 0, sources 1-2 use audio 1 and sources 3-4 use
                            // audio 2; other indexes keep the current audio source.
                            if ( cur_tvcid == TVCardId.M116 ) {
                                switch ( value ) {
                                    case 0: // AV
                                        myCap.AudioSource = myCap.AudioSources[ 0 ];
                                        break;
                                    case 1:
                                    case 2:
                                        myCap.AudioSource = myCap.AudioSources[ 1 ];
                                        break;
                                    case 3:
                                    case 4:
                                        myCap.AudioSource = myCap.AudioSources[ 2 ];
                                        break;
                                }
                            }
                            else
                            if ( cur_tvcid == TVCardId.A16D ) {
                                switch ( value ) {
                                    case 0: // AV
                                        myCap.AudioSource = myCap.AudioSources[ 0 ];
                                        break;
                                    case 1: // S-Video
                                        myCap.AudioSource = myCap.AudioSources[ 1 ];
                                        break;
                                    case 2:
                                        myCap.AudioSource = myCap.AudioSources[ 1 ];
                                        break;
                                }
                            }
                            if ( myCap.Capturing ) {
                                // Only attaches the panel when no view window is set. GarriRix_View
                                // clears it, and pausing clears it again, so each resume attaches
                                // exactly once.
                                if ( myCap.ViewWindow == null ) {
                                    myCap.ViewWindow = panelVideo;
                                }
                            }
                            else {
                                if ( myCap.ViewWindow == null ) {
                                    myCap.ViewWindow = panelVideo;
                                }
                            }
                        }
                        // A timer created on this path is not started; a later switch that finds
                        // it non-null starts it.
                        if ( rect_timer == null ) {
                            rect_timer = new System.Windows.Forms.Timer();
                            rect_timer.Interval = rect_timer_interval; // 250 milliseconds
                            rect_timer.Tick +=
                                new System.EventHandler(
                                              this.RectTimerEventHandler);
                        }
                        else {
                            rect_timer_go = true;
                            rect_timer.Start();
                        }
                        view_it = value;
                    }
                }
                else
                if ( value >= 100 && value < 200 ) {
                    view_size = 1;
                    myCap.ViewSize = 1;
                    view_paused = false;
                    // Hands focus to the other window in sizes 1 and 0; the timer only takes it
                    // back in size 2.
                    SetForegroundWindow( vmcRenderWHandle );
                    TopMost = false; // Make the form non-topmost.
                    SetForegroundWindow( vmcRenderWHandle );
                    if ( form_ready ) {
                        SetForegroundWindow( vmcRenderWHandle );
                        Activate();
                        if ( myCap != null ) {
                            myCap.VideoSource = myCap.VideoSources[
                                                          value - 100 ];
                            if ( cur_tvcid == TVCardId.M116 ) {
                                switch ( value - 100 ) {
                                    case 0: // AV
                                        myCap.AudioSource = myCap.AudioSources[ 0 ];
                                        break;
                                    case 1:
                                    case 2:
                                        myCap.AudioSource = myCap.AudioSources[ 1 ];
                                        break;
                                    case 3:
                                    case 4:
                                        myCap.AudioSource = myCap.AudioSources[ 2 ];
                                        break;
                                }
                            }
                            else
                            if ( cur_tvcid == TVCardId.A16D ) {
                                switch ( value - 100 ) {
                                    case 0: // AV
                                        myCap.AudioSource = myCap.AudioSources[ 0 ];
                                        break;
                                    case 1: // S-Video
                                        myCap.AudioSource = myCap.AudioSources[ 1 ];
                                        break;
                                    case 2:
                                        myCap.AudioSource = myCap.AudioSources[ 1 ];
                                        break;
                                }
                            }
                            if ( myCap.ViewWindow == null ) {
                                myCap.ViewWindow = panelVideo;
                            }
                        }
                        // Forces an immediate repaint of the other window after the source change.
                        UpdateWindow( vmcRenderWHandle );
                        if ( rect_timer == null ) {
                            rect_timer = new System.Windows.Forms.Timer();
                            rect_timer.Interval = rect_timer_interval; // 250 milliseconds
                            rect_timer.Tick +=
                                new System.EventHandler(
                                                this.RectTimerEventHandler);
                        }
                        else {
                            rect_timer_go = true;
                            rect_timer.Start();
                        }
                        // Stores the source index without the band offset, e.g. 105 leaves 5.
                        view_it = value - 100;
                    }
                }
                else
                if ( value >= 200 ) {
                    view_size = 0;
                    myCap.ViewSize = 0;
                    view_paused = false;
                    SetForegroundWindow( vmcRenderWHandle );
                    TopMost = false; // Make the form non-topmost.
                    SetForegroundWindow( vmcRenderWHandle );
                    if ( form_ready ) {
                        SetForegroundWindow( vmcRenderWHandle );
                        Activate();
                        if ( myCap != null ) {
                            myCap.VideoSource = myCap.VideoSources[
                                                          value - 200 ];
                            if ( cur_tvcid == TVCardId.M116 ) {
                                switch ( value - 200 ) {
                                    case 0: // AV
                                        myCap.AudioSource = myCap.AudioSources[ 0 ];
                                        break;
                                    case 1:
                                    case 2:
                                        myCap.AudioSource = myCap.AudioSources[ 1 ];
                                        break;
                                    case 3:
                                    case 4:
                                        myCap.AudioSource = myCap.AudioSources[ 2 ];
                                        break;
                                }
                            }
                            else
                            if ( cur_tvcid == TVCardId.A16D ) {
                                switch ( value - 200 ) {
                                    case 0: // AV
                                        myCap.AudioSource = myCap.AudioSources[ 0 ];
                                        break;
                                    case 1: // S-Video
                                        myCap.AudioSource = myCap.AudioSources[ 1 ];
                                        break;
                                    case 2:
                                        myCap.AudioSource = myCap.AudioSources[ 1 ];
                                        break;
                                }
                            }
                            if ( myCap.ViewWindow == null ) {
                                myCap.ViewWindow = panelVideo;
                            }
                        }
                        UpdateWindow( vmcRenderWHandle );
                        if ( rect_timer == null ) {
                            rect_timer = new System.Windows.Forms.Timer();
                            rect_timer.Interval = rect_timer_interval; // 250 milliseconds
                            rect_timer.Tick +=
                                new System.EventHandler(
                                                this.RectTimerEventHandler);
                        }
                        else {
                            rect_timer_go = true;
                            rect_timer.Start();
                        }
                        view_it = value - 200;
                    }
                }
                else
                if ( value < 0 ) {
                    // Pausing detaches the panel so the next non-paused switch attaches it again.
                    // It stops the timer, hides the form and returns focus to the other window.
                    view_paused = true;
                    view_size_paused = -(value + 200);
                    if ( myCap != null )
                        myCap.ViewWindow = null;
                    if ( rect_timer != null ) {
                        rect_timer_go = false;
                        rect_timer.Stop();
                    }
                    TopMost = false; // Make the form non-topmost.
                    Visible = false;
                    view_it = value;
                    SetForegroundWindow( vmcRenderWHandle );
                }
            }
        }

        /// <summary>
        /// Does nothing unless the gate is open and no other pass is running. A full-screen other
        /// window is restored and then stretched; otherwise the panel follows the client size.
        /// </summary>
        private void RectTimerEventHandler(
                              object sender, System.EventArgs e) {
            rect_timer_accu++;
            if ( !rect_timer_go )
                return;
            if ( rect_timer_ing )
                return;
            rect_timer_ing = true;
            if ( chkMcFullScreen() ) {
                // Keeps the full-screen bounds read by chkMcFullScreen; the stretched width is
                // derived from them.
                vmcRectBoundBackup = vmcRectBound;
                SendMessage( vmcRenderWHandle, WM_SYSCOMMAND, SC_RESTORE, 0 );

                int X_delta, w, h;
                if ( mce_is_wide ) {
                    // Example: a 1920-wide screen with ratio 1.777 gives w = 1944 and h = 1093, so
                    // the window is placed at -12,-28 with size 1944 x 1139.
                    X_delta = 12;
                    w = vmcRectBoundBackup.right -
                        vmcRectBoundBackup.left + X_delta*2;
                    h = (int)( (double)w / vmcRectBoundOrigRatio );
                    SetWindowPos( vmcRenderWHandle, (IntPtr)HWND_TOP,
                                  -X_delta, -28, w, h+28+18, 0 );
                }
                else {
                    // Example: a 1024-wide screen with ratio 1.333 gives w = 1040 and h = 780, so
                    // the window is placed at -8,-28 with size 1040 x 812.
                    X_delta = 8;
                    w = vmcRectBoundBackup.right -
                        vmcRectBoundBackup.left + X_delta*2;
                    h = (int)( (double)w / vmcRectBoundOrigRatio );
                    SetWindowPos( vmcRenderWHandle, (IntPtr)HWND_TOP,
                                  -X_delta, -28, w, h+28+4, 0 );
                }

                vmc_full_scrn = false;
                alt_full_scrn = true;
            }
            else {
                GetClientRect( vmcRenderWHandle, out vmcRectClient );
                // Adding 1 undoes the minus one stored below, so a 1280 client with a stored 1279
                // leaves the panel untouched.
                if ( vmcClientSize.Width + 1 != vmcRectClient.right ) {
                    vmcClientSize.Width  = vmcRectClient.right - 1;
                    vmcClientSize.Height = vmcRectClient.bottom - 1;
                    panelVideo.Size = vmcClientSize;
                }
                // Only in size 2, and not while a volume key is being forwarded, does the form
                // take focus back.
                if ( view_size == 2 && !sema_keyfocus_yield )
                    SetForegroundWindow( this.Handle );
            }

            rect_timer_ing = false;
        }

        /// <summary>
        /// KeyPreview lets this see keys before the panel. Exit keys undo any stretch and return to
        /// the size 0 mode with the same source; Up maximizes the other window so the next timer
        /// pass stretches it; Down only undoes the stretch.
        /// </summary>
        private void my_KeyDown( object sender,
                                 System.Windows.Forms.KeyEventArgs e ) {
            switch ( e.KeyCode ) {
                case System.Windows.Forms.Keys.F4:
                    if ( e.Alt ) {
                        if ( alt_full_scrn ) {
                            alt_full_scrn = false;
                            SetWindowPos(
                                  vmcRenderWHandle, (IntPtr)HWND_TOP,
                                  vmcRectBoundOrig.left,
                                  vmcRectBoundOrig.top,
                                  vmcRectBoundOrig.right -
                                  vmcRectBoundOrig.left,
                                  vmcRectBoundOrig.bottom -
                                  vmcRectBoundOrig.top, 0 );
                        }
                        // view_it holds the bare source index, so ViewMini re-adds 200, e.g. 2
                        // becomes 202.
                        ViewMini( view_it );
                        e.Handled = true;
                    }
                    break;
                case System.Windows.Forms.Keys.Back:
                case System.Windows.Forms.Keys.Pause:
                case System.Windows.Forms.Keys.Escape:
                case System.Windows.Forms.Keys.End:
                case System.Windows.Forms.Keys.Home:
                case System.Windows.Forms.Keys.Left:
                case System.Windows.Forms.Keys.MediaStop:
                    if ( alt_full_scrn ) {
                        alt_full_scrn = false;
                        SetWindowPos(
                              vmcRenderWHandle, (IntPtr)HWND_TOP,
                              vmcRectBoundOrig.left, vmcRectBoundOrig.top,
                              vmcRectBoundOrig.right -
                              vmcRectBoundOrig.left,
                              vmcRectBoundOrig.bottom -
                              vmcRectBoundOrig.top, 0 );
                    }
                    ViewMini( view_it );
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Up:
                    // Only in size 2 without an active stretch; other states ignore the key,
                    // though it is still marked handled.
                    if ( !alt_full_scrn && view_size == 2 )
                        SendMessage(vmcRenderWHandle, WM_SYSCOMMAND,
                                    SC_MAXIMIZE, 0);
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.Down:
                    if ( alt_full_scrn ) {
                        alt_full_scrn = false;
                        SetWindowPos(
                              vmcRenderWHandle, (IntPtr)HWND_TOP,
                              vmcRectBoundOrig.left, vmcRectBoundOrig.top,
                              vmcRectBoundOrig.right -
                              vmcRectBoundOrig.left,
                              vmcRectBoundOrig.bottom -
                              vmcRectBoundOrig.top, 0 );
                    }
                    e.Handled = true;
                    break;

                case System.Windows.Forms.Keys.VolumeDown:
                    // Closing the gate and setting the yield flag keeps a timer pass from taking
                    // focus while the key goes to the other window; SendMessage is synchronous, so
                    // both are reset only after it has been processed.
                    sema_keyfocus_yield = true;
                    rect_timer_go = false;
                    TopMost = false; // Make the form non-topmost.
                    SetForegroundWindow( vmcRenderWHandle );
                    SendMessage( vmcRenderWHandle, WM_KEYUP,
                                 VK_VOLUME_DOWN, 0 );
                    sema_keyfocus_yield = false;
                     rect_timer_go = true;
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.VolumeMute:
                    sema_keyfocus_yield = true;
                    rect_timer_go = false;
                    TopMost = false; // Make the form non-topmost.
                    SetForegroundWindow( vmcRenderWHandle );
                    SendMessage( vmcRenderWHandle, WM_KEYUP,
                                 VK_VOLUME_MUTE, 0 );
                    sema_keyfocus_yield = false;
                     rect_timer_go = true;
                    e.Handled = true;
                    break;
                case System.Windows.Forms.Keys.VolumeUp:
                    sema_keyfocus_yield = true;
                    rect_timer_go = false;
                    TopMost = false; // Make the form non-topmost.
                    SetForegroundWindow( vmcRenderWHandle );
                    SendMessage( vmcRenderWHandle, WM_KEYUP,
                                 VK_VOLUME_UP, 0 );
                    sema_keyfocus_yield = false;
                     rect_timer_go = true;
                    e.Handled = true;
                    break;

           // Unlisted keys are left for normal form processing.
           default:
                e.Handled = false;
                break;
            }
        }

        /// <summary>
        /// Builds a borderless form with no taskbar entry and KeyPreview on; the panel's 720 x 480
        /// size is replaced by the client size in GarriRix_View.
        /// </summary>
        private void InitializeComponent() {
            this.panelVideo = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panelVideo
            // 
            this.panelVideo.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.panelVideo.CausesValidation = false;
            this.panelVideo.Location = new System.Drawing.Point(0, 0);
            this.panelVideo.Margin = new System.Windows.Forms.Padding(0);
            this.panelVideo.Name = "panelVideo";
            this.panelVideo.Size = new System.Drawing.Size(720, 480);
            this.panelVideo.TabIndex = 6;
            // 
            // Sticker
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(656, 493);
            this.ControlBox = false;
            this.Controls.Add(this.panelVideo);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "Sticker";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "AV-IN";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.my_KeyDown);
            this.ResumeLayout(false);
        }

        private void OnCaptureComplete( object sender, EventArgs e ) {
        }

        protected override void OnClosing( CancelEventArgs e ) {
            base.OnClosing( e );
        }

        public void PowerSuspend() {
            myCap.PowerSuspend();
        }
        /// <summary>
        /// Mutes video and audio, resumes capture, then blocks the calling thread for 300 ms before
        /// unmuting audio and then video.
        /// </summary>
        public void PowerResume() {
            myCap.MuteVideo = true;
            myCap.MuteAudio = true;
            myCap.PowerResume();
            System.Threading.Thread.Sleep( 300 );
            myCap.MuteAudio = false;
            myCap.MuteVideo = false;
        }
    }
}
