/*
 * Wraps a native color-adjustment library through P/Invoke: init creates a native instance and
 * keeps its handle in obj, and each instance wrapper passes that handle to the matching export.
 * init must run first, because the other methods pass obj as it stands, which is IntPtr.Zero until
 * then. Each wrapper turns a failing HRESULT into a managed exception.
 */
using System;
using System.Runtime.InteropServices;

namespace GarriRix
{
    public class AVerColorAPI
    {
        const string path = "..\\System32\\AVerColorAPI.dll";
        /// <summary>
        /// Native instance handle filled by init and shared by all the wrapper methods; nothing
        /// here releases it.
        /// </summary>
        private IntPtr obj = IntPtr.Zero;

        [DllImport(path, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int CreateInstance(out System.IntPtr pAVerColorAdj);
        [DllImport(path, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetVideoColor(System.IntPtr pAVerColorAdj, int nType, out int value);
        [DllImport(path, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetVideoColor(System.IntPtr pAVerColorAdj, int nType, int nValue);
        [DllImport(path, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetColorRange(System.IntPtr pAVerColorAdj, int nType, out int pMin, out int pMax, out int def);
        [DllImport(path, ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetFriendlyName(System.IntPtr pAVerColorAdj, out IntPtr friendlyName);

        /// <summary>
        /// Constructor. We don't need to do anything.
        /// </summary>
        public AVerColorAPI()
        {
        }
        public void init()
        {
            int hr = CreateInstance(out obj);
            // Marshal.ThrowExceptionForHR throws only for failure HRESULTs, so a nonzero success
            // code falls through to the null check.
            if (0 != hr)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            // A success code that yields no instance is still treated as an error.
            if (obj == IntPtr.Zero)
            {
                throw (new NullReferenceException());
            }
        }
        public int getVideoColor(int type, out int value)
        {
            int hr = GetVideoColor(obj, type, out value);
            if (0 != hr)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            // The value is both returned and given through the out parameter, so the two are the
            // same number.
            return value;
        }
        public void setVideoColor(int type, int value)
        {
            int hr = SetVideoColor(obj, type, value);
            if (0 != hr)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
        public void getColorRange(int nType, out int pMin, out int pMax, out int def)
        {
            int hr = GetColorRange(obj, nType, out pMin, out pMax, out def);
            if (0 != hr)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
        public string getFriendlyName()
        {
            IntPtr name = System.IntPtr.Zero;
            int hr = GetFriendlyName(obj, out name);
            if (0 != hr)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            // Reads the pointer as a null-terminated UTF-16 string; a zero pointer gives null.
            return Marshal.PtrToStringUni(name);
        }
    }
}
