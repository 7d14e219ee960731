using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using JaltaTia.CommonLibrary.WinAPI;
using System.Threading;
using System.Runtime.InteropServices;
using JaltaTia.CommonLibrary.GUI.Util;

namespace JaltaTia.CommonLibrary.Compression
{
    #region Message Box Killer class
    /// <summary>
    /// Polls on a BackgroundWorker thread for the dialogs added with AddMsgBox, and closes them
    /// either by clicking a named button or by sending WM_CLOSE. Add every dialog before Start,
    /// because the worker walks the list without a lock and a list changed mid-walk throws.
    /// </summary>
    public class MsgBoxKiller
    {
        /*
         * This class allows Background Thread checking, removing and treating MessageBoxes showing appearing on the screen.
         * It is very useful for MessageBoxes that that do not need user input to continue after they are shown.
         * 
         * Example: In order to Create a message box killer solution, you need to:
         *          1) Create a new MsgBoxKiller
         *          2) Add one or more Message Boxes to kill
         *          3) Start MsgBoxKiller BackgroundWorker Thread
         */

        private List<MsgBoxDetails> aryMsgBoxesToKill;
        private BackgroundWorker bwKillMsgBox;
        private int thdWaitDelay;
        private bool blWorkerFinished;

        /// <summary>
        /// thdWaitDelay is the pause in milliseconds between scans, slept in ten slices: 1000 gives
        /// ten 100 ms sleeps, and any value under 10 gives no pause at all.
        /// </summary>
        public MsgBoxKiller(int thdWaitDelay)
        {
            //constructor
            aryMsgBoxesToKill = new List<MsgBoxDetails>();
            this.thdWaitDelay = thdWaitDelay;
            bwKillMsgBox = new BackgroundWorker();
            blWorkerFinished = false;
        }

        public void AddMsgBox(MsgBoxDetails myMsgBoxToKill)
        {
            //Add a Message Box to treat
            aryMsgBoxesToKill.Add(myMsgBoxToKill);
        }

        /// <summary>
        /// Call this once only: each call subscribes the handlers again, and RunWorkerAsync throws
        /// while the worker is still busy.
        /// </summary>
        public void Start()
        {
            //Start BackgroundWorker
            bwKillMsgBox.DoWork +=
                 new DoWorkEventHandler(bwKillMsgBox_DoWork);

            bwKillMsgBox.WorkerSupportsCancellation = true;

            bwKillMsgBox.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwKillMsgBox_RunWorkerCompleted);

            bwKillMsgBox.RunWorkerAsync();
        }

        /// <summary>
        /// Blocks until the completion handler sets blWorkerFinished, so call it only after Start.
        /// The worker is then disposed and set to null, so this instance cannot be started again.
        /// </summary>
        public void Abort()
        {
            CommonUtil.WriteCompressionMsg("\tMsgBoxKiller Aborting Started");

            if ((bwKillMsgBox != null) && bwKillMsgBox.IsBusy)
            {
                //cancel backgroundworker
                bwKillMsgBox.CancelAsync();
            }

            //wait till the worker is done
            while (!blWorkerFinished)
            {
                Thread.Sleep(100);
            }

            bwKillMsgBox.Dispose();
            bwKillMsgBox = null;

            CommonUtil.WriteCompressionMsg("\tMsgBoxKiller Aborting Complete");
        }

        private void bwKillMsgBox_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                CommonUtil.LogError(e.Error, "MsgBoxKiller Exp_Completed");
            }

            // Set however the worker ended (cancelled, dialog closed, error logged), which is what
            // lets Abort return.
            blWorkerFinished = true;

            CommonUtil.WriteCompressionMsg("\tMsgBoxKiller Aborting Callback");
        }

        private void bwKillMsgBox_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                int thdWaitDelayPart;

                // The worker returns after the first dialog it handles, so later dialogs are not
                // watched for.
                while (!bwKillMsgBox.CancellationPending)
                {
                    bool blMsgBoxHasBeenFound = FindAndCloseMsgBoxes(e);

                    //Messagebox found on this list, the stop searching, since probably the message box will block the screen that is loading if not closed.
                    if (blMsgBoxHasBeenFound)
                    {
                        return;
                    }

                    //sleep this thread for a predefined time, in ten parts
                    for (int i = 0; i < 10; i++)
                    {
                        if (bwKillMsgBox.CancellationPending)
                        {
                            return;
                        }
                        // Sleeping in slices means cancellation is noticed within a tenth of
                        // thdWaitDelay instead of a full delay.
                        thdWaitDelayPart = (int)(thdWaitDelay / 10f);
                        Thread.Sleep(thdWaitDelayPart);
                    }
                }
            }
            catch (Exception exp)
            {
                CommonUtil.LogError(exp, "MsgBoxKiller Exp");
            }
        }

        /// <summary>
        /// Every class name is tried with every caption, so an entry with 2 classes and 2 captions
        /// costs 4 FindWindow calls per scan. Returns true once one window is handled or
        /// cancellation is seen.
        /// </summary>
        private bool FindAndCloseMsgBoxes(DoWorkEventArgs e)
        {
            IntPtr winParentHandle = IntPtr.Zero;

            //for each MessageBox in the list of MessagesBoxes to Kill
            foreach (MsgBoxDetails myMsgBoxToKill in aryMsgBoxesToKill)
            {
                //go around the list of Class Names and Captions of the messageBox, to find it.
                foreach (string className in myMsgBoxToKill.aryClassNames)
                {
                    foreach (string caption in myMsgBoxToKill.aryCaptions)
                    {
                        ///class name
                        ///Word11 - "bosa_sdm_Microsoft Word 10.0" or "bosa_sdm_Microsoft Office Word 11.0"
                        ///Word12 - "bosa_sdm_Microsoft Office Word 12.0"
                        ///PowerPoint - "#32770 (Dialog)" or "#32770"
                        //
                        ///caption (window text)
                        ///window text "Convert File"
                        ///window text "Microsoft Office Word"
                        ///window text "Microsoft Office PowerPoint"

                        winParentHandle = NativeWIN32.FindWindow(className, caption);

                        if (bwKillMsgBox.CancellationPending)
                        {
                            // e.Cancel marks the run as cancelled for RunWorkerCompleted, and
                            // returning true makes DoWork stop straight away.
                            e.Cancel = true;
                            return true;
                        }

                        //if has found a MessageBox
                        if (winParentHandle != IntPtr.Zero)
                        {
                            //if there's a button to close the messageBox
                            if (myMsgBoxToKill.strCloseButtonName != "")
                            {
                                // The button is matched by its exact text, including the &
                                // accelerator marker, e.g. "&No".
                                IntPtr closeButtonFound = NativeWIN32.FindWindowEx(winParentHandle, IntPtr.Zero, "Button", myMsgBoxToKill.strCloseButtonName);

                                // If a button name is set but no such button exists, nothing is
                                // closed and the search moves on to the next caption.
                                if (closeButtonFound != IntPtr.Zero)
                                {
                                    while (closeButtonFound != IntPtr.Zero)
                                    {
                                        if (bwKillMsgBox.CancellationPending)
                                        {
                                            e.Cancel = true;
                                            return true;
                                        }

                                        NativeWIN32.SetForegroundWindow(closeButtonFound);

                                        NativeWIN32.SetFocus(closeButtonFound);

                                        NativeWIN32.SendMessage(closeButtonFound, NativeWIN32.BM_CLICK, 0, 0);

                                        // Gives the dialog time to react before the next lookup.
                                        Thread.Sleep(100);

                                        //try to find another button with that name
                                        closeButtonFound = NativeWIN32.FindWindowEx(winParentHandle, closeButtonFound, "Button", myMsgBoxToKill.strCloseButtonName);
                                    }
                                    return true;
                                }
                            }
                            //in case, the messageBox has just an Icon on the system Menu (Control+Box) - Can be closed by pressing Alt+F4
                            else
                            {
                                // With no button name, WM_CLOSE is sent to the dialog, as Alt+F4
                                // would. The loop goes on while another top-level window with the
                                // same class and caption is found after the previous one.
                                IntPtr msgBoxFound = winParentHandle;
                                while (msgBoxFound != IntPtr.Zero)
                                {
                                    if (bwKillMsgBox.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        return true;
                                    }

                                    NativeWIN32.SetForegroundWindow(msgBoxFound);

                                    NativeWIN32.SetFocus(msgBoxFound);

                                    NativeWIN32.SendMessage(msgBoxFound, NativeWIN32.WM_CLOSE, 0, 0);

                                    Thread.Sleep(100);

                                    msgBoxFound = NativeWIN32.FindWindowEx(IntPtr.Zero, msgBoxFound, className, caption);

                                }
                                return true;
                            }
                        }
                    }
                }
            }
            // False means none of the registered dialogs is on screen.
            return false;
        }
    }
    #endregion

    #region Message Box Details to be killed
    /// <summary>
    /// One dialog to close. Each class name pairs with each caption. An empty strCloseButtonName
    /// means the window gets WM_CLOSE instead of a button click.
    /// </summary>
    public class MsgBoxDetails
    {
        public string strMsgBoxName;
        public StringCollection aryClassNames;
        public StringCollection aryCaptions;
        public string strCloseButtonName;

        public MsgBoxDetails(MsgBoxType myMsgBoxType)
        {
            aryClassNames = new StringCollection();
            aryCaptions = new StringCollection();
            strCloseButtonName = "";

            // The lists must exist before this call fills them. Calling SetMessageBoxAttributes
            // again appends to them rather than replacing them.
            SetMessageBoxAttributes(myMsgBoxType);
        }

        public void SetMessageBoxAttributes(MsgBoxType myMsgBoxType)
        {
            // A type not listed here leaves both lists empty, so that dialog is never matched.
            switch (myMsgBoxType)
            {
                case MsgBoxType.PPTSendRevision:
                    strMsgBoxName = "Send Revision";
                    aryCaptions.AddRange(new string[] { "Microsoft Office PowerPoint", "Microsoft PowerPoint" });
                    aryClassNames.AddRange(new string[] { "#32770 (Dialog)", "#32770" });
                    strCloseButtonName = "&No";
                    break;

                case MsgBoxType.PPTPassword:
                    strMsgBoxName = "Password";
                    aryCaptions.AddRange(new string[] { "Password" });
                    aryClassNames.AddRange(new string[] { "#32770 (Dialog)", "#32770" });
                    strCloseButtonName = "Cancel";
                    break;

                // No button name is set, so this dialog is closed with WM_CLOSE.
                case MsgBoxType.WRDConvertFile:
                    strMsgBoxName = "Convert File";
                    aryCaptions.AddRange(new string[] { "Convert File" });
                    aryClassNames.AddRange(new string[] { "bosa_sdm_Microsoft Office Word 11.0", "bosa_sdm_Microsoft Office Word 12.0" });
                    break;

                case MsgBoxType.WRDErrorOpeningLastTime:
                    strMsgBoxName = "Error Opening Last Time";
                    aryCaptions.AddRange(new string[] { "Microsoft Office Word" });
                    aryClassNames.AddRange(new string[] { "#32770 (Dialog)", "#32770" });
                    strCloseButtonName = "&Yes";
                    break;

                case MsgBoxType.WRDPassword:
                    strMsgBoxName = "Password";
                    aryCaptions.AddRange(new string[] { "Password" });
                    aryClassNames.AddRange(new string[] { "bosa_sdm_Microsoft Word 10.0", "bosa_sdm_Microsoft Office Word 11.0", "bosa_sdm_Microsoft Office Word 12.0" });
                    break;

                case MsgBoxType.WRDRepair:
                    strMsgBoxName = "Show Repairs";
                    aryCaptions.AddRange(new string[] { "Show Repairs" });
                    aryClassNames.AddRange(new string[] { "bosa_sdm_Microsoft Office Word 12.0" });
                    break;
            }
        }
    }
    #endregion
}
