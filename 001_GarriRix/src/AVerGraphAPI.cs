/*
 * Wraps a native graph library loaded through P/Invoke. Each instance holds one opaque graph
 * handle in obj: buildATVGraph creates it and destroy releases it. Most public methods pass that
 * handle to the matching export and turn a nonzero return code into an exception through
 * ProcessException. Methods that check obj do nothing while it is zero, but the source, name,
 * path, resolution, position and full-screen calls pass it on unchecked, so buildATVGraph should
 * come first. The class also installs mouse and keyboard hooks in the same library, and their
 * managed callbacks call Root to leave full screen or exit the plug-in.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace GarriRix
{
    //	AVERGRAPH_E_SNAPSHOT -101 - there was a problem taking a snapshot
    //	ERROR_NO_ENABLED_DORTERO_DEVICE -103 - no enabled device
    //	AVERGRAPH_E_VIDEOSTANDARD -102 - Incorrect format for device
    //	ERROR_DEVICE_NOT_READY -104 - The device is not ready
    //	AVERGRAPH_E_POINT -255 - Invalid WM_LBUTTONDOWN position
    public class AVerGraphAPI
    {
        /// <summary>
        /// The card's graph library, which every import below loads from.
        /// </summary>
        const string path = @"..\System32\AVerGraphAPI.dll";

        /// <summary>
        /// These values match the table above the class; ProcessException turns the first three it
        /// checks into exceptions named after them and sends the others to the HRESULT mapper.
        /// </summary>
        const int AVERGRAPH_E_SNAPSHOT = -101;
        const int ERROR_NO_ENABLED_DORTERO_DEVICE = -103;
        const int AVERGRAPH_E_VIDEOSTANDARD = -102;
        const int ERROR_DEVICE_NOT_READY = -104;
        const int AVERGRAPH_E_POINT = -255;
        /// <summary>
        /// Fills pGraph with the opaque handle that every graph call below takes; buildATVGraph
        /// stores it in obj.
        /// </summary>
        [DllImport(path, EntryPoint = "BuildATVGraph", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int BuildATVGraph(out IntPtr pGraph);
        [DllImport(path, EntryPoint = "AVerGraph_Run", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int AVerGraph_Run(IntPtr pGraph);
        [DllImport(path, EntryPoint = "AVerGraph_Stop", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int AVerGraph_Stop(IntPtr pGraph);
        [DllImport(path, EntryPoint = "SetRoutePin", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int SetRoutePin(IntPtr pGraph, int lOutputPin, int lInputPinIndexOut, [MarshalAs(UnmanagedType.Bool)] bool bLinkRelated);
        [DllImport(path, EntryPoint = "GetRoutePin", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int GetRoutePin(IntPtr pGraph, Int64 lOutputPin, out Int64 lpInputPinIndexOut);
        [DllImport(path, EntryPoint = "SetMute", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int SetMute(IntPtr pGraph, [MarshalAs(UnmanagedType.Bool)] bool bMute);
        [DllImport(path, EntryPoint = "SetVideoWindow", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int SetVideoWindow(IntPtr pGraph, IntPtr hwndMain, Int64 Left, Int64 Top, Int64 Width, Int64 Height);
        [DllImport(path, EntryPoint = "Destroy", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int Destroy(IntPtr pGraph);
        [DllImport(path, EntryPoint = "GetVideoSourceCount", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int GetVideoSourceCount(IntPtr pGraph, out int pCount);
        [DllImport(path, EntryPoint = "GetVideoSourceName", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static public extern int GetVideoSourceName(IntPtr pGraph, int videoSourceIndex, out IntPtr pSourceName, out Int64 pType);
        [DllImport(path, EntryPoint = "SetViewPart", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static public extern int SetViewPart(IntPtr pGraph, [MarshalAs(UnmanagedType.Bool)] bool bLarge);
        /// <summary>
        /// Unlike its neighbours this export takes no graph handle and has no wrapper method in the
        /// class.
        /// </summary>
        [DllImport(path, EntryPoint = "GetWindowSize", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static public extern int GetWindowSize(out int width, out int height);
        [DllImport(path, EntryPoint = "AVerGetFriendlyName", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static public extern int GetFriendlyName(IntPtr pObj, out IntPtr friendlyName);
        [DllImport(path, EntryPoint = "AVerGetDevPath", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static public extern int GetDevPath(IntPtr pObj, out IntPtr devPath);
        [DllImport(path, EntryPoint = "RestoreWMCPosition", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static public extern int RestoreWMCPosition(IntPtr pObj);
        [DllImport(path, EntryPoint = "AVerSetResolution", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static public extern int AVerSetResolution(IntPtr pObj, int width, int height);
        [DllImport(path, EntryPoint = "AVerSetFullScreen", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static public extern int AVerSetFullScreen(IntPtr pObj, [MarshalAs(UnmanagedType.Bool)] bool bFullScreen);
        /// <summary>
        /// installMouseHook
        ///
        /// Summary:
        ///     Install Mouse Hook
        /// 
        /// </summary>
        public void InstallMouseHook()
        {
            // The delegate is created once and kept in a field so it stays referenced while native
            // code holds the callback; a collected delegate would leave the library calling into
            // freed code.
            if (processMouseHandler == null)
            {
                processMouseHandler = new HookProc(InternalMouseHookCallback);
            }
            // The callback is registered before the hook is installed, so the first hooked event
            // already has a target.
            SetMouseHookCallback(processMouseHandler);
            _InstallMouseHook(0);
        }

        public void UnInstallMouseHook()
        {
            // Only removes the hook; processMouseHandler stays set, so a later InstallMouseHook
            // reuses the same delegate.
            _UninstallMouseHook();
        }
        private enum MouseEvents
        {
            /// <summary>
            /// These are the standard Windows mouse message ids; the hook's wparam is cast straight
            /// to this enum, so the numbers must stay as they are.
            /// </summary>
            Move = 0x0200,
            RightButtonDown = 0x0204,
            LeftButtonDown = 0x0201,
            RightButtonUp = 0x0205,
            LeftButtonUp = 0x0202,
            MouseWheel = 0x020A,
        }
        [DllImport(path, EntryPoint = "InstallMouseHook", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int _InstallMouseHook(int threadid);
        [DllImport(path, EntryPoint = "UninstallMouseHook", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern void _UninstallMouseHook();

        [DllImport(path, EntryPoint = "SetMouseHookCallback", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int SetMouseHookCallback(HookProc userProc);

        //GetMousePosition
        [DllImport(path, EntryPoint = "GetMousePosition", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern bool GetMousePosition(UIntPtr wparam, IntPtr lparam, ref int x, ref int y);

        /// <summary>
        /// Root.Rect is filled by the Win32 call, so its layout must match a RECT of four 32-bit
        /// ints.
        /// </summary>
        [DllImport("USER32.DLL")]
        static extern bool GetWindowRect(IntPtr hWnd, out Root.Rect lpRect);
        [DllImport("USER32.DLL")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Zero means no graph exists; the guarded wrappers return early or return 0 in that state.
        /// </summary>
        IntPtr obj = IntPtr.Zero;
        delegate void HookProc(Int32 code, UIntPtr wparam, IntPtr lparam);
        HookProc processMouseHandler;
        public static bool bNeedDestroyBeforeExit = false;
        public static bool bNeedStopWhileExit = false;
        // Destructor    
        ~AVerGraphAPI()
        {
        }
        /// <summary>
        /// Catches every exception so none unwinds through the native hook that invoked this
        /// delegate.
        /// </summary>
        private void InternalMouseHookCallback(Int32 code, UIntPtr wparam, IntPtr lparam)
        {
            try
            {
                this.MouseHookCallback(code, wparam, lparam);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Place the callback test to be called while the event time in here.
        ///	However, too many event handler or too much data manipulation should be avioded
        ///	since the system will got time-out.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="wparam"></param>
        /// <param name="lparam"></param>
        private void MouseHookCallback(Int32 code, UIntPtr wparam, IntPtr lparam)
        {
            int mPosx = 0;
            int mPosy = 0;

            IntPtr window;
            Root.Rect playerRectangle;
            MouseEvents mouseEvent;


            // wparam carries the message id; ids outside MouseEvents still cast without error and
            // just fall through the switch.
            mouseEvent = (MouseEvents)wparam.ToUInt32();

            switch (mouseEvent)
            {
                // Every left press reads the click position and the rectangle of the window whose
                // class is "eHome Render Window", then calls Root.exitPlugIn; that call does not
                // depend on where the click lands.
                case MouseEvents.LeftButtonDown:
                    GetMousePosition(wparam, lparam, ref mPosx, ref mPosy);
                    // A null window name makes FindWindow match by class name alone.
                    window = FindWindow("eHome Render Window", null);
                    playerRectangle = new Root.Rect();
                    GetWindowRect(window, out playerRectangle);
                    Root.exitPlugIn();
                    break;
            }

        }

        [DllImport(path, EntryPoint = "InstallKeyboardHook", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int _InstallKeyboardHook(int threadid);
        [DllImport(path, EntryPoint = "UninstallKeyboardHook", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern void _UninstallKeyboardHook();

        [DllImport(path, EntryPoint = "SetKeyboardHookCallback", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int SetKeyboardHookCallback(HookProc userProc);

        [DllImport(path, EntryPoint = "ReadKeyboard", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        static extern bool ReadKeyboard(UIntPtr wparam, IntPtr lparam, ref int keyCode);

        public enum KeyboardEvents
        {
            /// <summary>
            /// Standard Windows keyboard message ids, matched against the raw wparam in
            /// KeyboardHookCallback.
            /// </summary>
            KeyDown = 0x0100,
            KeyUp = 0x0101,
            SystemKeyDown = 0x0104,
            SystemKeyUp = 0x0105,
        }
        /// <summary>
        /// installKeyboardHook
        ///
        /// Summary:
        ///     Install Keyboard Hook
        /// 
        /// </summary>
        public void InstallKeyboardHook()
        {
            if (processKeyboardHandler == null)
            {
                // Kept in processKeyboardHandler for the same reason as the mouse delegate: the
                // native library keeps calling it after this method returns.
                processKeyboardHandler = new HookProc(InternalKeyboardHookCallback);
            }
            SetKeyboardHookCallback(processKeyboardHandler);
            _InstallKeyboardHook(0);
        }
        public void UnInstallKeyboardHook()
        {
            _UninstallKeyboardHook();
        }
        HookProc processKeyboardHandler;

        private void InternalKeyboardHookCallback(Int32 code, UIntPtr wparam, IntPtr lparam)
        {
            try
            {
                this.KeyboardHookCallback(code, wparam, lparam);
            }
            catch (Exception)
            {
            }
        }
        private void KeyboardHookCallback(Int32 code, UIntPtr wparam, IntPtr lparam)
        {
            int ch;
            // Only KeyUp is handled, so Backspace and Escape act when the key is released, not
            // when it is pressed.
            KeyboardEvents keyboardEvent = (KeyboardEvents)wparam.ToUInt32();

            switch (keyboardEvent)
            {
                case KeyboardEvents.KeyUp:
                    // ch starts at 0, which matches neither Keys.Back nor Keys.Escape, so if
                    // ReadKeyboard writes nothing the switch does nothing.
                    ch = 0;
                    ReadKeyboard(wparam, lparam, ref ch);
                    switch (ch)
                    {
                        // Backspace is two-stage: in full screen the first release only leaves
                        // full screen and clears the flag; a second release with the flag false
                        // calls Root.exitPlugIn.
                        case (int)Keys.Back:
                            //close
                            if (Root.m_bEnterFullScreen)
                            {
                                Root.averGraphAPI.SetFullScreen(false);
                                Root.m_bEnterFullScreen = false;
                            }
                            else
                                Root.exitPlugIn();
                            break;
                        // Escape never exits; it always asks to leave full screen and clears the
                        // flag, even when already windowed.
                        case (int)Keys.Escape:
                            //close
                            Root.averGraphAPI.SetFullScreen(false);
                            Root.m_bEnterFullScreen = false;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// Throw Error according to CON COM HRESULT
        /// </summary>
        /// <param name="hr"></param>
        protected void ProcessException(int hr)
        {
            // For example, -103 throws an Exception whose message is
            // "ERROR_NO_ENABLED_DORTERO_DEVICE", while -102 falls to the default branch and goes
            // through Marshal.ThrowExceptionForHR; that call throws only for negative values, so
            // positive codes pass without an exception.
            switch (hr)
            {
                case ERROR_NO_ENABLED_DORTERO_DEVICE:
                    throw new Exception("ERROR_NO_ENABLED_DORTERO_DEVICE");
                case AVERGRAPH_E_SNAPSHOT:
                    throw new Exception("AVERGRAPH_E_SNAPSHOT");
                case ERROR_DEVICE_NOT_READY:
                    throw new Exception("ERROR_DEVICE_NOT_READY");
                case AVERGRAPH_E_VIDEOSTANDARD:
                default:
                    if (hr != 0)
                        Marshal.ThrowExceptionForHR(hr);
                    break;
            }
        }

        /// <summary>
        /// Build ATV capture graph.
        /// </summary>
        public void buildATVGraph()
        {
            int hr = 0;
            try
            {
                // The call is in a try so that a COMException raised during the build is re-mapped
                // by its ErrorCode through the same ProcessException rules.
                hr = BuildATVGraph(out obj);
                ProcessException(hr);
            }
            catch (COMException ce)
            {
                ProcessException(ce.ErrorCode);
            }
            // Even when no exception was thrown, a zero handle still fails, so after a normal
            // return obj is non-zero.
            if (IntPtr.Zero == obj)
                throw new NullReferenceException();
        }
        /// <summary>
        /// Run ATV capture graph.
        /// </summary>
        public void run()
        {
            if (IntPtr.Zero == obj)
                return;
            // Unlike the other wrappers, run treats only negative codes as failure and throws one
            // fixed message for all of them, so positive return codes are accepted.
            int hr = AVerGraph_Run(obj);
            if (hr < 0)
                throw new Exception("Can't run graph");
        }
        /// <summary>
        /// Stop ATV capture graph.
        /// </summary>
        public void stop()
        {
            if (IntPtr.Zero == obj)
                return;
            int hr = AVerGraph_Stop(obj);
            if (0 != hr)
                ProcessException(hr);
        }
        /// <summary>
        /// Set the route pin of the ATV capture graph.
        /// </summary>
        /// <param name="lOutputPin">lOutputPin</param>
        /// <param name="lInputPinIndexOut">lInputPinIndexOut</param>
        /// <param name="bLinkRelated">bLinkRelated</param>
        public void setRoutePin(int lOutputPin, int lInputPinIndexOut, bool bLinkRelated)
        {
            if (IntPtr.Zero == obj)
                return;
            int hr = SetRoutePin(obj, lOutputPin, lInputPinIndexOut, bLinkRelated);
            if (0 != hr)
                ProcessException(hr);
        }
        /// <summary>
        /// Get the route pin of the ATV capture graph.
        /// </summary>
        /// <param name="lOutputPin"></param>
        /// <returns>return value of lpInputPinIndexOut</returns>
        public Int64 getRoutePin(Int64 lOutputPin)
        {
            // Without a graph this returns 0, the same value a real pin index of 0 would give.
            if (IntPtr.Zero == obj)
                return 0;
            Int64 lpInputPinIndexOut = 0;
            int hr = GetRoutePin(obj, lOutputPin, out lpInputPinIndexOut);
            if (0 != hr)
                ProcessException(hr);
            // The out value starts at 0, so 0 is returned if the native call leaves it unchanged.
            return lpInputPinIndexOut;
        }
        /// <summary>
        /// Mute ATV capture graph.
        /// </summary>
        /// <param name="bMute">bMute</param>
        public void setMute(bool bMute)
        {
            if (IntPtr.Zero == obj)
                return;
            int hr = SetMute(obj, bMute);
            if (0 != hr)
                ProcessException(hr);
        }
        /// <summary>
        /// Destroy all graph objects inside.
        /// </summary>
        public void destroy()
        {
            if (IntPtr.Zero == obj)
                return;
            int hr = Destroy(obj);
            if (0 != hr)
                ProcessException(hr);
            // obj is cleared only after ProcessException returns; if Destroy reports an error, the
            // exception leaves obj holding the old handle.
            obj = IntPtr.Zero;
        }

        public void setVideoWindow(IntPtr hwndMain, Int64 Left, Int64 Top, Int64 Width, Int64 Height)
        {
            if (IntPtr.Zero == obj)
                return;
            int hr = SetVideoWindow(obj, hwndMain, Left, Top, Width, Height);
            if (0 != hr)
                ProcessException(hr);
        }

        /// <summary>
        /// Gets the name of a video source.
        /// </summary>
        /// <param name="videoSourceIndex">Video source index.</param>
        /// <param name="pType">Video source type.</param>
        public string getVideoSourceName(int videoSourceIndex, out Int64 pType)
        {
            IntPtr pSourceName = IntPtr.Zero;
            // No obj check here, so before buildATVGraph the zero handle goes straight to the
            // native call.
            int hr = GetVideoSourceName(obj, videoSourceIndex, out pSourceName, out pType);
            if (0 != hr)
                ProcessException(hr);
            // Reads the returned pointer as a null-terminated UTF-16 string; a zero pointer yields
            // null rather than an empty string.
            return Marshal.PtrToStringUni(pSourceName);
        }
        /// <summary>
        /// Gets the number of video sources.
        /// </summary>
        public int getVideoSourceCount()
        {
            int count = 0;
            // count starts at 0 and is returned as is if the call succeeds without writing it.
            int hr = GetVideoSourceCount(obj, out count);
            if (0 != hr)
                ProcessException(hr);
            return count;
        }
        /// <summary>
        /// Sets the view part.
        /// </summary>
        /// <param name="bLarge">Picture Layout.</param>
        public void setViewPart(bool bLarge)
        {
            // Every exception, including those raised by ProcessException, is swallowed, so a
            // failed layout change is silent to callers.
            try
            {
                if (IntPtr.Zero == obj)
                    return;
                int hr = SetViewPart(obj, bLarge);
                if (0 != hr)
                    ProcessException(hr);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Gets the friendly name of the device.
        /// </summary>
        public string getFriendlyName()
        {
            IntPtr friendlyName = IntPtr.Zero;
            // Like getVideoSourceName, this passes obj unchecked and reads the result as a UTF-16
            // string, giving null for a zero pointer.
            int hr = GetFriendlyName(obj, out friendlyName);
            if (0 != hr)
                ProcessException(hr);
            return Marshal.PtrToStringUni(friendlyName);
        }
        /// <summary>
        /// Gets the dev path.
        /// </summary>
        public string getDevPath()
        {
            IntPtr devPath = IntPtr.Zero;
            int hr = GetDevPath(obj, out devPath);
            if (0 != hr)
                ProcessException(hr);
            return Marshal.PtrToStringUni(devPath);
        }
        /// <summary>
        /// Sets the resolution.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public void SetResolution(int width, int height)
        {
            // Width and height go to the native call unchecked; only its return code decides
            // success.
            int hr = AVerSetResolution(obj, width, height);
            if (0 != hr)
                ProcessException(hr);
        }
        public void restoreWMCPosition()
        {
            // No guard on obj; a failing code goes through ProcessException like the other
            // wrappers.
            int hr = RestoreWMCPosition(obj);
            if (0 != hr)
                ProcessException(hr);
        }
        public void SetFullScreen(bool bFullScreen)
        {
            // The keyboard hook calls this through Root.averGraphAPI; if it throws there,
            // InternalKeyboardHookCallback swallows the exception and the assignment to
            // Root.m_bEnterFullScreen that follows the call is skipped.
            int hr = AVerSetFullScreen(obj, bFullScreen);
            if (0 != hr)
                ProcessException(hr);
        }
    }
}
