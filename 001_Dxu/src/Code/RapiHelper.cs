/*
 * Connects lazily to a cradled Windows CE device through rapi.dll and runs requests in the agent
 * library on it. The Connected getter makes one attempt under a lock and records the outcome
 * through SetConnected, which raises RAPIConnected or RAPIDisconnected only when the state flips.
 * Reset clears the flag so that the next read of Connected tries again. Every request goes through
 * Invoke, which reads Connected first, so the first request after start or Reset can itself
 * connect; Invoke returns the reply bytes, or null on failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using log4net;

namespace Dxu.Code
{
    /// <summary>
    /// The cradle link to a Windows CE device over the Windows RAPI library (rapi.dll, from ActiveSync or
    /// the Mobile Device Center). Each request invokes the function of the same name as the device's HTTP
    /// endpoint in the device's agent library. Where rapi.dll cannot be loaded, nothing is connected.
    /// </summary>
    public static class RapiHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RapiHelper));
        /// <summary>
        /// Library on the device whose exported functions CeRapiInvoke calls by name.
        /// </summary>
        private const string DEVICE_AGENT = "DxuAgent.dll";
        private static readonly object sync = new object();
        private static bool initialized;
        private static bool connected;
        /// <summary>
        /// Native memory for RAPIINIT, allocated on the first attempt and reused by later ones.
        /// </summary>
        private static IntPtr initBlock;

        public static event Action RAPIConnected;
        public static event Action RAPIDisconnected;

        /// <summary>
        /// Marshalled field by field in this order, so the order must match the native RAPIINIT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RAPIINIT
        {
            public int cbSize;
            public IntPtr heRapiInit;
            public int hrRapiInit;
        }

        [DllImport("rapi.dll")]
        private static extern int CeRapiInitEx(IntPtr pRapiInit);

        [DllImport("rapi.dll")]
        private static extern int CeRapiUninit();

        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern int CeRapiInvoke(string pDllPath, string pFunctionName, int cbInput, IntPtr pInput, out int pcbOutput, out IntPtr ppOutput, IntPtr ppIRAPIStream, int dwReserved);

        [DllImport("kernel32.dll")]
        private static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Connects on first use after start or Reset, waiting a second for a device.
        /// </summary>
        public static bool Connected
        {
            get
            {
                lock (sync)
                {
                    if (!initialized)
                    {
                        // Set before Init runs, so a failed attempt is not repeated on every read;
                        // only Reset allows another try.
                        initialized = true;
                        SetConnected(Init());
                    }
                    return connected;
                }
            }
        }

        /// <summary>
        /// Closes the link, so the next use connects to the device now in the cradle.
        /// </summary>
        public static void Reset()
        {
            lock (sync)
            {
                // A failed Init has already uninitialized (or never got that far), so only a live
                // link is closed here.
                if (connected)
                {
                    CeRapiUninit();
                }
                initialized = false;
                SetConnected(false);
            }
        }

        public static string GetDeviceInfo()
        {
            byte[] reply = Invoke("getInfo", null);
            return reply == null ? null : Encoding.UTF8.GetString(reply);
        }

        public static string GetDeviceSettings()
        {
            byte[] reply = Invoke("getSettings", null);
            return reply == null ? null : Encoding.UTF8.GetString(reply);
        }

        public static byte[] GetDeviceImage()
        {
            byte[] reply = Invoke("getDeviceImage", null);
            // An empty image counts as no image, so callers get null for both failure and empty.
            return reply != null && reply.Length > 0 ? reply : null;
        }

        public static void SetDeviceValues(string xml)
        {
            // The result is discarded; a failure shows only in the log written by Invoke.
            Invoke("uploadSettings", Encoding.UTF8.GetBytes(xml));
        }

        private static bool Init()
        {
            try
            {
                if (initBlock == IntPtr.Zero)
                {
                    initBlock = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RAPIINIT)));
                }
                // RAPI signals the event and writes the result into the block later, so it lives in native memory.
                Marshal.StructureToPtr(new RAPIINIT { cbSize = Marshal.SizeOf(typeof(RAPIINIT)) }, initBlock, false);
                // CeRapiInitEx returns an HRESULT at once (non-negative means success), and the
                // connection completes later by signalling the event.
                if (CeRapiInitEx(initBlock) >= 0)
                {
                    RAPIINIT init = (RAPIINIT)Marshal.PtrToStructure(initBlock, typeof(RAPIINIT));
                    // WaitForSingleObject returns 0 (WAIT_OBJECT_0) if the event fires within 1000
                    // ms. The block is read again after the wait because hrRapiInit is written on
                    // completion. With an empty cradle the wait times out and the attempt is
                    // undone.
                    if (WaitForSingleObject(init.heRapiInit, 1000) == 0 && ((RAPIINIT)Marshal.PtrToStructure(initBlock, typeof(RAPIINIT))).hrRapiInit >= 0)
                    {
                        return true;
                    }
                    CeRapiUninit();
                }
            }
            catch (Exception ex)
            {
                // A missing rapi.dll throws when the first import is called, and Init then reports
                // no connection.
                log.Info("RAPI not available: " + ex.Message);
            }
            return false;
        }

        private static void SetConnected(bool value)
        {
            if (value != connected)
            {
                connected = value;
                Action handler = value ? RAPIConnected : RAPIDisconnected;
                if (handler != null)
                {
                    // Handlers run on the thread that read Connected or called Reset, while sync
                    // is held.
                    handler();
                }
            }
        }

        private static byte[] Invoke(string function, byte[] input)
        {
            // May connect now, blocking for up to a second.
            if (!Connected)
            {
                return null;
            }
            try
            {
                IntPtr pInput = IntPtr.Zero;
                // Null or empty input is sent as a null pointer with size 0.
                if (input != null && input.Length > 0)
                {
                    // CeRapiInvoke frees the input buffer (LocalAlloc memory, as AllocHGlobal gives).
                    pInput = Marshal.AllocHGlobal(input.Length);
                    Marshal.Copy(input, 0, pInput, input.Length);
                }
                int size;
                IntPtr output;
                int hr = CeRapiInvoke(DEVICE_AGENT, function, input == null ? 0 : input.Length, pInput, out size, out output, IntPtr.Zero, 0);
                // A failed HRESULT gives null; a success with size 0 gives an empty array.
                byte[] reply = hr < 0 ? null : new byte[size];
                if (output != IntPtr.Zero)
                {
                    if (reply != null)
                    {
                        Marshal.Copy(output, reply, 0, size);
                    }
                    // The buffer RAPI returns is freed whether or not the call succeeded.
                    LocalFree(output);
                }
                if (reply == null)
                {
                    log.Error(function + " failed: " + hr);
                }
                return reply;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return null;
            }
        }
    }
}
