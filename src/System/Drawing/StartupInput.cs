/*
 * Defines a struct with sequential layout that builds default startup settings: version 1, the
 * background thread and external codecs left enabled, and the debug callback left as a zero
 * pointer.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;

namespace System.Drawing
{
    /// <summary>
    /// Sequential layout keeps the fields in declared order for native interop.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct StartupInput
    {
        private int GdiplusVersion;
        private readonly IntPtr DebugEventCallback;
        private bool SuppressBackgroundThread;
        private bool SuppressExternalCodecs;

        public static StartupInput GetDefaultStartupInput()
        {
            return new StartupInput
            {
                GdiplusVersion = 1,
                SuppressBackgroundThread = false,
                SuppressExternalCodecs = false
            };
        }
    }
}
