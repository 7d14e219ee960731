using System;
using System.Windows.Forms;
using System.IO;

using MAPIWrapper;
using MAPILib;


namespace JaltaTia.MAPI
{
    /// <summary>
    /// Wrapper class for the MMapiWrapper library.
    /// Provides free functions for MAPI applications.
    /// </summary>
    public partial class MMapi : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Static, so one log file is shared by every MMapi instance in the AppDomain.
        /// </summary>
        private static StreamWriter logWriter = null;


        private MapiProfileAdmin profileAdmin;
        private unsafe IMAPISession* pSes;
        private int hWnd;
        private bool disposed;
		
		/// <summary>
		/// Returning null gives the remoting lease no expiry. The object stays alive for remote
		/// callers until the process or AppDomain ends.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
		
		public MapiProfileAdmin ProfileAdmin { get {return profileAdmin; } }
		
		/// <summary>
		/// The disposed flag makes MAPIUninitialize run at most once per instance. The profile
		/// admin is disposed first, so its interface is released while the MAPI subsystem is still
		/// initialised.
		/// </summary>
		public virtual void Dispose() {
			if (!disposed) {
				// The admin is released before MAPIUninitialize below. Releasing it after
				// uninitialising would call into a torn-down subsystem.
				if(this.profileAdmin != null) profileAdmin.Dispose();
				this.profileAdmin = null;
				MAPILibrary.MAPIUninitialize();
				disposed = true;
			}
		}


        
        #region Properties
        /// <summary>
        /// Derived only from the session pointer. Null means not logged on.
        /// </summary>
        public unsafe bool LoggedOn { 
			get { return (this.pSes == null)? false : true; }
		}
        public bool Disposed { get { return disposed; } }

        #endregion
        

        #region Functions
        //	Logs on with a login dialog
        public void Logon() {
            // A window handle of 0 means no parent window, and a null profile means none is named.
            Logon(0, null);
        }

        //	With a profile
        public void Logon(string profile) {
            // A window handle of 0 means no parent window.
            Logon(0, profile);
        }

        //	With a hwnd
        public void Logon(int hwnd) {
            // A null profile leaves the profile choice to the two-argument Logon.
            Logon(hwnd, null);
        }

		public void Logoff()
		{
			// 0 is passed as the window handle, meaning no parent window.
			this.Logoff(0);
		}

        /// <summary>
        /// Opens with append false, so an existing file of this name is overwritten. Calling this
        /// again closes the previous writer first.
        /// </summary>
        public static void EnableLogging(string filename)
        {
            DisableLogging();
            // This is not safe. Just for debugging purposes.
            logWriter = new StreamWriter(filename, false);
        }

        /// <summary>
        /// Does nothing unless EnableLogging has been called, so the call can stay in place with
        /// logging off.
        /// </summary>
        public static void WriteLog(string message)
        {
            if (logWriter != null)
            {
                // Each line is flushed at once, so the file stays current even if the process ends
                // without DisableLogging.
                logWriter.WriteLine(message);
                // This is not safe. Just for debugging purposes.
                logWriter.Flush();
            }
        }

        /// <summary>
        /// Can be called repeatedly. After the first call, logWriter is null and the body is
        /// skipped.
        /// </summary>
        public static void DisableLogging()
        {
            if (logWriter != null)
            {
                logWriter.Dispose();
                logWriter = null;
            }
        }
        #endregion
    }
}
