/*
 * A WinForms user control that searches chosen folders for files of the kinds the current product
 * handles and lists them by folder in a checkable tree, with counts and MB totals for found and
 * selected files. SetSearchType fills the extension list before a search, and SetLimitationSize
 * and SetIgnoreDate set the filters that IsFileAllowed applies. DoSearch starts two UI timers and
 * a background worker; the worker runs StartSearch, which walks each valid folder through
 * DirectorySearcher with SearchCallBack. SearchCallBack waits on evtSearchRun and checks that it
 * is still the current worker, then posts AddFolderToView to the UI thread, where the items are
 * built and counted. Check events keep the selected totals in step and raise ValidStateChanged,
 * which only fires when no search is running.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using JaltaTia.CommonLibrary;
using JaltaTia.CommonLibrary.GUI.Components;
using JaltaTia.CommonLibrary.GUI.Controls.XPButton;
using JaltaTia.CommonLibrary.GUI.Util;
using ListViewUtils = JaltaTia.CommonLibrary.GUI.Util.ListView.ListViewUtils;
using JaltaTia.CommonLibrary.LocalMachine;
using JaltaTia.CommonLibrary.Security;
using Timer = System.Windows.Forms.Timer;

#endregion

namespace JaltaTia.CommonLibrary.GUI.Components
{
    /// <summary>
    /// Tree list view for searching and selecting files.
    /// </summary>
    public class FileSelectionTreeListView : UserControl
    {
        /// <summary>
        /// Signature of ValidStateChanged; the flag is true when a selection can be used.
        /// </summary>
        public delegate void myBoolDel(bool blValue);

        public delegate void myIntDel(int myInt);

        private delegate void myStringAryObjectDel(string myStr, ArrayList aryStr);

        private delegate void myStringAryStringDel(string myStr, StringCollection aryStr);

        public delegate void myStringDel(string myString);

        private delegate void myStringFloatDel(string str, float flt);

        private delegate void myTreeViewAddDel(TreeListViewItem tlvItem);

        public delegate void myVoidDel();

        /// <summary>
        /// Container... here be Syntax!
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Sum in MB of every file added to the tree during searches; it is only ever added to, and
        /// UpdateFoundLabel shows it.
        /// </summary>
        private float fltTotalSize;
        /// <summary>
        /// Sum in MB of the checked file items, kept by lstFileView_TreeItemCheck from each item's
        /// Size column text.
        /// </summary>
        private float fltTotalSelectedSize;
        private bool blIsLoaded;
        /// <summary>
        /// True while the worker runs and not paused; while it is true, check changes do not raise
        /// ValidStateChanged.
        /// </summary>
        private bool blIsSearching;

        /// <summary>
        /// The number of files selected
        /// </summary>
        private int intNoFilesSelected;

        /// <summary>
        /// The number of files found
        /// </summary>
        private int intNoFilesFound;

        /// <summary>
        /// The size limitation that the files can be.
        /// </summary>
        private float fltSizeLimitation;

        /// <summary>
        /// Is the search limited?
        /// </summary>
        private bool blSearchLimited;

        /// <summary>
        /// Ignore files based on files last touched.
        /// </summary>
        /// <value></value>
        private IgnoreFile stIgnoreDate;

        /// <summary>
        /// Convert the last tochted date to the file system time.
        /// </summary>
        /// <value></value>
        private long nIgnoreTimeThreshold;

        #region Delegates/Events

        /// <summary>
        /// Raised with true when a search stops, pauses or finishes with at least one file
        /// selected, with false on resume, and after each check change outside a search according
        /// to whether any file is selected.
        /// </summary>
        public event myBoolDel ValidStateChanged;

        #endregion

        #region Fields

        private GroupBox grpProgress;
        private PictureBox pictureBox2;
        private Label lblSearchInfo;
        private ProgressBar prbSearchProgress;
        private GroupBox grpSelection;
        private Label lblPresentationSelected;
        private Label lblPresFound;
        /// <summary>
        /// Animates the progress bar. InitializeComponent creates one at 25 ms, but DoSearch calls
        /// KillSearch first, which drops it, and then builds a new one at 50 ms.
        /// </summary>
        private Timer tmrProgressTimer;
        /// <summary>
        /// Names the worker that owns the current search. SearchCallBack compares itself with this
        /// field, so clearing or replacing it ends any older worker at its next folder.
        /// </summary>
        private Thread trdWorker;
        /// <summary>
        /// Reset while the search is paused; the worker waits on it between folders.
        /// </summary>
        private ManualResetEvent evtSearchRun = new ManualResetEvent(true);
        private TreeListView lstFileView;
        private ColumnHeader clhrdName;
        private ColumnHeader clhrdSize;
        private ToolBar myOptionsToolBar;
        private ToolBarButton tbtnSelectAll;
        private ImageList imgListToolbar;
        private ImageList imglistFileView;
        /// <summary>
        /// Folders handed to DoSearch; StartSearch reads them on the worker thread.
        /// </summary>
        private StringCollection arySelectedFolders;
        /// <summary>
        /// Lower-case extensions without a dot that count as files to list. Lookups lower the
        /// extension before Contains, so the case of names on disk does not matter.
        /// </summary>
        private StringCollection aryValidFileExtensions;
        private ProductType enProductType;
        private ColumnHeader clhrdNumber;
        private MyXPButton btnStop;
        protected MyXPButton btnContinue;
        private ToolTip toolTip1;
        /// <summary>
        /// Noun used in the group title and the count labels, e.g. "Presentation" gives
        /// "Presentations Found : 3 (1.5 MB)". Product types not handled in SetSearchType leave it
        /// null.
        /// </summary>
        private string strSearchType;
        private TreeListViewItemCollection aryTVItems;

        #endregion

        #region Properties

        /// <summary>
        /// Kept by lstFileView_TreeItemCheck; disabled items are taken out of the count by
        /// DisableItems, which unchecks them while the handler is still attached.
        /// </summary>
        public int SelectedFileCount
        {
            get { return intNoFilesSelected; }
        }

        /// <summary>
        /// Fires if form is loaded or not.
        /// </summary>
        public bool IsLoaded
        {
            get { return blIsLoaded; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public FileSelectionTreeListView()
        {
            //must have
            InitializeComponent();
            // Initialize count variables
            fltTotalSize = fltTotalSelectedSize = 0;
            intNoFilesSelected = 0;
            // Init bool fields
            blIsLoaded = blIsSearching = false;
            // Continue only becomes enabled after Stop is pressed; btnStop_Click and
            // btnContinue_Click then switch the two buttons back and forth.
            btnContinue.Enabled = false;
            // Init arrays
            aryValidFileExtensions = new StringCollection();
            aryTVItems = new TreeListViewItemCollection();
            // Init Delegates/Events
            lstFileView.Resize -= new EventHandler(lstFileView.ListViewXP_Resize);
            // Init Controls
            btnStop.LeftIconMoveY = 4;
            blSearchLimited = false;
        }

        #endregion

        //==================================== delegate helper methods here =======================================

        #region SetSearchType

        /// <summary>
        /// Set Search Type of Control.
        /// </summary>
        /// <param name="pType"></param>
        public void SetSearchType(ProductType pType, SearchTypes enSearchTypes)
        {
            // Passes false, so ImagePackIT searches the full image extension list rather than only
            // JPEG.
            SetSearchType(pType, false, enSearchTypes);
        }

        /// <summary>
        /// Set Search Type of Control (Optimized for the PST utility)
        /// </summary>
        /// <param name="pType"></param>
        public void SetSearchType(ProductType pType, bool jpegonly, SearchTypes enSearchTypes)
        {
            enProductType = pType;
            //load relevant image
            if (pType == ProductType.PointPackIT)
            {
                // Each product fills imglistFileView with its own icons; CreateLVItemFromArray
                // later picks indexes into this list for each file.
                CommonUtil.BuildPPTImageList(imglistFileView);
                strSearchType = "Presentation";
            }
            else if (pType == ProductType.ImagePackIT)
            {
                CommonUtil.BuildGraphicalImageList(imglistFileView);
                strSearchType = "Image";
            }
            else if (pType == ProductType.WordPackIT)
            {
                CommonUtil.BuildWordImageList(imglistFileView);
                strSearchType = "Document";
            }
            else if (pType == ProductType.PackITSuite)
            {
                CommonUtil.BuildPackITSuiteImageList(imglistFileView);
                strSearchType = "File";
            }
            else if (pType == ProductType.MailPackIT_PST)
            {
                // The PST product shares the suite image list and the suite index lookup in
                // CreateLVItemFromArray.
                CommonUtil.BuildPackITSuiteImageList(imglistFileView);
                strSearchType = "File";
            }
            // With a product type none of the branches handle, strSearchType keeps its earlier
            // value, which is null on the first call.
            grpSelection.Text = strSearchType + " Selection";
            //set extensions to match relevant pType
            SetExtensionTypes(pType, jpegonly, enSearchTypes);
            // Refreshes both count labels with the new noun and fits the last column.
            FormLoading();
        }

        #endregion

        #region SetLimitationSize

        public void SetLimitationSize(int sizeLimitationKB)
        {
            // Files smaller than this size are excluded: IsFileAllowed rejects a file whose byte
            // size is below the limit.
            blSearchLimited = true;
            // Stored in bytes to match the file size, so 500 KB becomes 512000.
            fltSizeLimitation = sizeLimitationKB*1024f;
        }

        #endregion

        #region SetIgnoreTouched

        public void SetIgnoreDate(IgnoreFile stIgnoreDate)
        {
            this.stIgnoreDate = stIgnoreDate;
            // The cut-off is fixed when this runs, not when the search runs. With
            // NumberDaysAgoTouched = 30, it is the moment 30 days before this call.
            DateTime date = DateTime.Now.AddDays(-stIgnoreDate.NumberDaysAgoTouched);
            // ToFileTime gives UTC 100-nanosecond ticks since 1601, the same scale as the FILETIME
            // values in the search results that IsFileAllowed compares against.
            nIgnoreTimeThreshold = date.ToFileTime();
        }

        #endregion

        #region DoSearch

        /// <summary>
        /// Do the search in these directories.
        /// </summary>
        /// <param name="aryFolders"></param>
        public void DoSearch(StringCollection aryFolders)
        {
            // A search still running is ended, and its timers stopped, before this one starts.
            KillSearch();
            arySelectedFolders = aryFolders;
            // create progress bar timer
            tmrProgressTimer = new Timer(components);
            tmrProgressTimer.Tick += new EventHandler(tmrProgressTimer_Tick);
            // The bar steps by 5 each tick up to a maximum of 100, so one sweep takes 20 ticks,
            // about one second at 50 ms.
            tmrProgressTimer.Interval = 50;
            tmrProgressTimer.Start();

            // Elapsed time is measured from the time of day; SearchResumed moves this start point,
            // and tsSearchPrevious carries the time run before a pause.
            tsSearchStart = DateTime.Now.TimeOfDay;
            tmrTime = new Timer(components);
            tmrTime.Interval = 1000;
            tmrTime.Tick += new EventHandler(tmrTime_Tick);
            tmrTime.Start();
            lblTime.Text = "00:00:00";

            //start first worker's thread
            trdWorker = new Thread(new ThreadStart(StartSearch));
            // As a background thread, the worker does not keep the process alive after the UI
            // closes; lowest priority keeps the disk walk from starving the UI thread.
            trdWorker.IsBackground = true;
            trdWorker.Name = "Worker Thread";
            trdWorker.Priority = ThreadPriority.Lowest;
            trdWorker.Start();
        }

        #endregion

        #region PauseSearch

        public void PauseSearch()
        {
            // Only a live worker is paused, so pressing Stop after the search has ended has no
            // effect here.
            if (trdWorker != null && trdWorker.IsAlive)
            {
                // The worker stops at its next folder, holding no lock, and ResumeSearch lets it
                // go on from there.
                evtSearchRun.Reset();
                SearchStopped();
            }
        }

        #endregion

        #region ResumeSearch

        public void ResumeSearch()
        {
            // With no worker the event is left alone, but SearchResumed still runs, restarting any
            // timers that remain and marking the control as searching.
            if (trdWorker != null)
            {
                evtSearchRun.Set();
            }
            SearchResumed();
        }

        #endregion

        #region KillSearch

        public void KillSearch()
        {
            if (trdWorker != null)
            {
                // With the field null, the worker ends at its next folder, a paused one once woken
                // here, and PauseSearch and ResumeSearch no longer act on it.
                trdWorker = null;
                evtSearchRun.Set();
            }
            // The timers are stopped and released, so SearchStopped and SearchResumed skip them
            // until DoSearch makes new ones.
            if (tmrProgressTimer != null)
            {
                tmrProgressTimer.Stop();
                tmrProgressTimer = null;
            }
            if (tmrTime != null)
            {
                tmrTime.Stop();
                tmrTime = null;
            }
        }

        #endregion

        #region GetItems

        public TreeListViewItemCollection GetItems()
        {
            TreeListViewItemCollection aryItems = new TreeListViewItemCollection();
            // Returns a new collection holding the top-level folder items, so callers can change
            // the collection without touching the view's own.
            aryItems.AddRange(lstFileView.Items);
            return aryItems;
        }

        #endregion

        #region GetSelectedItems

        /// <summary>
        /// Retrieves a reference to the selected items
        /// </summary>
        /// <returns>ArrayList containing TreeListViewItems</returns>
        public ArrayList GetSelectedItems()
        {
            // Delegates to the list view; which levels of items are included depends on
            // GetCheckedItems.
            return lstFileView.GetCheckedItems();
        }

        #endregion

        #region SetBackGroundImage

        /// <summary>
        /// Sets the Background Image of the TreeListView - Top Left Aligned
        /// </summary>
        /// <param name="strImagePath">Full path to image file.</param>
        public void SetBackGroundImage(string strImagePath)
        {
            lstFileView.SetBackGroundImage(strImagePath, ListViewUtils.ImagePosition.TopLeft);
        }

        #endregion

        #region DisableItems

        /// <summary>
        /// Disable Checked items in the TreeView
        /// </summary>
        public void DisableItems()
        {
            // Snapshot of all checked items. Unchecking them in the loop below still runs
            // lstFileView_TreeItemCheck, so they are taken off the selected count and size before
            // being disabled.
            aryCheckedItems = lstFileView.GetAllCheckedItems();
            foreach (TreeListViewItem aTVItem in aryCheckedItems)
            {
                aTVItem.Checked = false;
            }

            // The handler stays detached while items are disabled and re-sized, so these changes
            // are not counted as selections.
            lstFileView.TreeItemCheck -= new TreeItemCheckEventHandler(lstFileView_TreeItemCheck);

            #region Main

            for (int i = aryCheckedItems.Length - 1; i >= 0; i--)
            {
                TreeListViewItem myTreeListViewItem = aryCheckedItems[i];
                myTreeListViewItem.ForeColor = Color.FromArgb(220, 90, 90);
                TreeListViewItemTag myTLVTag = (TreeListViewItemTag) myTreeListViewItem.Tag;
                try
                {
                    // Reads the size from disk again, so the column shows the file's current size
                    // rather than the size found during the search.
                    float flFileSizeMB = CommonUtil.GetFileSizeMB(myTLVTag.strItemLocation);
                    myTreeListViewItem.SubItems[1].Text = flFileSizeMB.ToString() + " MB";
                    myTLVTag.Size = flFileSizeMB;
                    myTLVTag.blDisabled = true;
                    myTreeListViewItem.Tag = myTLVTag;
                    // Marks the item disabled in both the tag and the list view; blDisabled keeps
                    // a later folder check from counting this item again.
                    lstFileView.SendDisableCheckMsg(myTreeListViewItem, 0);
                }
                catch (FileNotFoundException)
                {
                    // When the location is not found as a file, the size is summed from the item's
                    // children instead; an item with no children gets 0.
                    float flFileSize = GetParentNodeFileSize(myTreeListViewItem);
                    flFileSize = (float) Math.Round(flFileSize, 2);
                    myTLVTag.Size = flFileSize;
                    myTreeListViewItem.Tag = myTLVTag;
                    myTreeListViewItem.SubItems[1].Text = flFileSize.ToString() + " MB";
                }
                myTreeListViewItem.Redraw();

                #endregion
            }
            // Re-attached last, so user checks after this point are counted again.
            lstFileView.TreeItemCheck += new TreeItemCheckEventHandler(lstFileView_TreeItemCheck);
        }

        #endregion

        //==================================== Private Methods ===================================================

        #region FormLoading

        private void FormLoading()
        {
            UpdateFoundLabel();
            UpdateSelectedLabel();
            lstFileView.SizeLastColumn();
        }

        #endregion

        #region SearchStopped

        private void SearchStopped()
        {
            // Clearing the flag first lets the check handler raise ValidStateChanged for changes
            // the user makes while the search is paused.
            blIsSearching = false;
            UpdateFoundLabel();
            UpdateSelectedLabel();
            if (tmrProgressTimer != null)
            {
                tmrProgressTimer.Stop();
            }
            if (tmrTime != null)
            {
                tmrTime.Stop();
            }
            // Shows a full bar while stopped; the progress timer resets it to 0 on its next tick
            // after a resume.
            prbSearchProgress.Value = prbSearchProgress.Maximum;
            lblSearchInfo.Text = "Search Paused";
            // Select All stays disabled while a search runs and is enabled here, at pause or
            // completion.
            tbtnSelectAll.Enabled = true;
            if (intNoFilesSelected > 0)
            {
                if (ValidStateChanged != null)
                {
                    ValidStateChanged(true);
                }
            }
            // Saves the time shown so far; tmrTime_Tick adds it to the time counted since the next
            // resume.
            tsSearchPrevious = tsSearchRunning;
        }

        #endregion

        #region SearchResumed

        private void SearchResumed()
        {
            if (tmrProgressTimer != null)
            {
                // Timers may already be null after KillSearch, so each one is checked before it is
                // restarted.
                tmrProgressTimer.Start();
            }
            if (tmrTime != null)
            {
                tmrTime.Start();
            }
            tbtnSelectAll.Enabled = false;
            blIsSearching = true;
            if (ValidStateChanged != null)
            {
                ValidStateChanged(false);
            }
            // Restarts the elapsed count from now; the time before the pause stays in
            // tsSearchPrevious.
            tsSearchStart = DateTime.Now.TimeOfDay;
        }

        #endregion

        #region UpdateComplete

        /// <summary>
        /// Stop timer proggie//complete search
        /// </summary>
        private void UpdateComplete()
        {
            // Runs SearchStopped first and then overwrites its "Search Paused" text; Stop is
            // disabled because there is nothing left to pause.
            SearchStopped();
            lblSearchInfo.Text = "Search Complete";
            btnStop.Enabled = false;
        }

        #endregion

        #region UpdateProgressLabel

        /// <summary>
        /// Update progress label.
        /// </summary>
        /// <param name="strCurrentFolder"></param>
        private void UpdateProgressLabel(string strCurrentFolder)
        {
            // The label reads e.g. "Searching : C:\Data\".
            lblSearchInfo.Text = "Searching : " + strCurrentFolder.ToString();
        }

        #endregion

        #region UpdateFoundLabel

        /// <summary>
        /// Update the lblPresFound.Text.
        /// </summary>
        private void UpdateFoundLabel()
        {
            // Rounds to two decimals for display only; the stored total keeps full float
            // precision.
            float flFileSizeMB = (float) Math.Round(fltTotalSize, 2);
            string strFilesFound = strSearchType + "s Found : " + intNoFilesFound.ToString() + " (" +
                                   flFileSizeMB.ToString() + " MB)";
            lblPresFound.Text = strFilesFound;
        }

        #endregion

        #region UpdateSelectedLabel

        /// <summary>
        /// Update the lblPresentationSelected.Text.
        /// </summary>
        private void UpdateSelectedLabel()
        {
            // Same format as the found label, built from the selection totals.
            float flFileSizeMB = (float) Math.Round(fltTotalSelectedSize, 2);
            string strFilesSelected = strSearchType + "s Selected : " + intNoFilesSelected.ToString() + " (" +
                                      flFileSizeMB.ToString() + " MB)";
            lblPresentationSelected.Text = strFilesSelected;
        }

        #endregion

        #region StartSearch

        private void StartSearch()
        {
            // Created on the worker thread at the start of each run, and passed to every
            // DirectorySearcher call.
            myMethod = new LocalMachine.delegateMethodWithParameter(SearchCallBack);
            try
            {
                // Set from the worker thread; it is only read on the UI thread in the check
                // handler.
                blIsSearching = true;
                foreach (string strFolder in arySelectedFolders)
                {
                    // Folders that cannot be opened or listed, and system folders other than drive
                    // roots, are skipped without an error.
                    if (IsValidDir(strFolder))
                    {
                        // SearchCallBack is called for each folder the searcher visits, on this
                        // worker thread.
                        JaltaTia.CommonLibrary.LocalMachine.DirectorySearcher.Search(strFolder, myMethod);
                    }
                }
                // This is queued after every AddFolderToView posted by SearchCallBack, so the
                // completed state is shown after the last folder is added. A closed control has no
                // handle to post to.
                try
                {
                    // BeginInvoke queues calls in order, so this UpdateComplete runs after every
                    // AddFolderToView this worker posted earlier.
                    lstFileView.BeginInvoke(new myVoidDel(UpdateComplete));
                }
                catch (InvalidOperationException) { }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Any other failure is shown through AppBase.DisplayException on the UI thread; an
                // OperationCanceledException from SearchCallBack ends the run without a message.
                lstFileView.BeginInvoke(new myExceptionDel(AppBase.DisplayException), new object[] {ex});
            }
        }

        #endregion

        //================================== Private Methods ========================================

        #region SearchCallBack

        /// <summary>
        /// Call back method for SearchFiles
        /// </summary>
        /// <param name="strFolder"></param>
        /// <param name="aryStrFiles"></param>
        private void SearchCallBack(string strFolder, ArrayList aryStrFiles)
        {
            // Blocks while PauseSearch has reset the event. KillSearch sets it again, so a paused
            // worker wakes and reaches the check below.
            evtSearchRun.WaitOne();
            // A search killed, or started again, no longer holds this worker: it ends here.
            if (trdWorker != Thread.CurrentThread)
            {
                // Example: DoSearch is called a second time; KillSearch clears the field and a new
                // thread is stored in it, so the old worker no longer matches and unwinds through
                // StartSearch.
                throw new OperationCanceledException();
            }
            try
            {
                // The file list is handed over as is; building and counting the items happens on
                // the UI thread in AddFolderToView.
                lstFileView.BeginInvoke(new myStringAryObjectDel(AddFolderToView), new object[] { strFolder, aryStrFiles });
            }
            catch (InvalidOperationException) { }
            catch (ThreadAbortException) { }
        }

        #endregion

        #region AddFolderToView

        /// <summary>
        /// Add to view.
        /// </summary>
        /// <param name="strFolderName"></param>
        /// <param name="aryFiles"></param>
        private void AddFolderToView(string strFolderName, ArrayList aryFiles)
        {
            // Called directly, since this already runs on the UI thread: posted, it would land
            // after UpdateComplete and cover "Search Complete".
            UpdateProgressLabel(strFolderName);

            // A folder row with its full path as text; its tag starts unchecked and at size 0, and
            // the size is filled in below when the folder has matching files.
            TreeListViewItem tlvFolder = new TreeListViewItem(strFolderName);
            TreeListViewItemTag myTLVTagFolder = new TreeListViewItemTag();
            myTLVTagFolder.strItemLocation = strFolderName;
            myTLVTagFolder.blLastCheckedState = false;
            myTLVTagFolder.Size = 0;
            tlvFolder.Tag = myTLVTagFolder;
            tlvFolder.Checked = false;

            // Create sub items
            tlvFolder.ImageIndex = 0;
            // Also adds to fltTotalSize and intNoFilesFound for every file it accepts.
            TreeListViewItemCollection aryChildren = CreateLVItemFromArray(strFolderName, aryFiles);

            // Folders without a single accepted file are never added to the view.
            if (aryChildren.Count > 0)
            {
                tlvFolder.Items.AddRange(aryChildren);

                // Sums the children's displayed sizes, which are rounded per file, so the folder
                // total can differ slightly from the true byte sum.
                float flFileSize = GetParentNodeFileSize(tlvFolder);
                flFileSize = (float) Math.Round(flFileSize, 2);
                tlvFolder.SubItems.Add(flFileSize.ToString() + " MB");
                // Third column: the number of listed files in this folder.
                tlvFolder.SubItems.Add(aryChildren.Count.ToString());
                // The tag is stored again after the change, so Tag holds the new size whether
                // TreeListViewItemTag is a struct or a class.
                myTLVTagFolder.Size = flFileSize;
                tlvFolder.Tag = myTLVTagFolder;
                AddTreeNode(tlvFolder);
            }
        }

        #endregion

        #region CreateLVItemFromArray

        /// <summary>
        /// Create TLVItems from the files array.
        /// </summary>
        /// <param name="strFolder"></param>
        /// <param name="aryFiles"></param>
        /// <returns></returns>
        private TreeListViewItemCollection CreateLVItemFromArray(string strFolder, ArrayList aryFiles)
        {
            TreeListViewItemCollection aryTreeItems = new TreeListViewItemCollection();
            for (int i = 0; i < aryFiles.Count; i++)
            {
                WIN32_FIND_DATA myFileData = (WIN32_FIND_DATA) aryFiles[i];
                String strFileName = myFileData.cFileName;
                // Joins the high and low 32-bit halves of the size. Example: high 1, low 0 gives
                // 4294967296 bytes.
                float flFileSizeMB = CommonUtil.ConvertBytesToMB(((long) myFileData.nFileSizeHigh << 32) + myFileData.nFileSizeLow);
                string strFileEx = CommonUtil.GetFileExt(strFileName).ToLower();
                // A file is listed only if its extension is on the list and it passes the size and
                // date filters.
                if (aryValidFileExtensions.Contains(strFileEx) && IsFileAllowed(myFileData))
                {
                    TreeListViewItem tlviFile =
                        new TreeListViewItem(CommonUtil.GetFileOrFolderName(strFileName));

                    // Image icons come from the system image list by extension; suite and PST
                    // icons from the suite list; every other product uses fixed index 1.
                    if (enProductType == ProductType.ImagePackIT)
                    {
                        tlviFile.ImageIndex = CommonUtil.GetSystemImageListIndex(strFileEx);
                    }
                    else if (enProductType == ProductType.PackITSuite || enProductType == ProductType.MailPackIT_PST)
                    {
                        tlviFile.ImageIndex = CommonUtil.GetPackITSuiteImageListIndex(strFileEx);
                    }
                    else
                    {
                        tlviFile.ImageIndex = 1;
                    }
                    // This "n MB" text is later parsed back by GetItemMBSize and the check
                    // handler, so the format must stay a number followed by " MB".
                    tlviFile.SubItems.Add(flFileSizeMB.ToString() + " MB");
                    // Store object for access from lstFileView
                    TreeListViewItemTag stTag = new TreeListViewItemTag();
                    // Folder and file name are joined without adding a separator, so the path is
                    // complete only when strFolder already ends with one.
                    stTag.strItemLocation = strFolder + strFileName;
                    stTag.blLastCheckedState = false;
                    stTag.Size = flFileSizeMB;
                    tlviFile.Tag = stTag;
                    fltTotalSize += flFileSizeMB;
                    intNoFilesFound++;
                    aryTreeItems.Add(tlviFile);
                }
            }
            try
            {
                // Already on the UI thread, but the found label is posted. It only changes
                // lblPresFound, so landing after UpdateComplete does no harm.
                lstFileView.BeginInvoke(new myVoidDel(UpdateFoundLabel));
            }
            catch (InvalidOperationException) { }
            return aryTreeItems;
        }

        #endregion

        #region lstFileView_TreeItemCheck

        /// <summary>
        /// Select status of tlvItem changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstFileView_TreeItemCheck(object sender, TreeItemCheckEventArgs e)
        {
            TreeListViewItem stItem = e.CheckedItem;
            // The item is classed as a file or a folder by whether its text ends in a listed
            // extension.
            string strExtension = CommonUtil.GetFileExt(stItem.Text.ToLower());

            if (aryValidFileExtensions.Contains(strExtension))
            {
                // TrimEnd drops any trailing space, 'M' or 'B', e.g. "1.25 MB" becomes "1.25".
                string strFileSize = stItem.SubItems[1].Text.TrimEnd(" MB".ToCharArray());

                // Only real changes between Unchecked and Checked are counted, so raising the same
                // state twice does not count twice.
                if (e.CurrentValue == CheckState.Unchecked && e.NewValue == CheckState.Checked)
                {
                    fltTotalSelectedSize += (float.Parse(strFileSize));
                    intNoFilesSelected++;
                    TreeListViewItemTag StoredData = (TreeListViewItemTag) stItem.Tag;
                    StoredData.blLastCheckedState = true;
                    stItem.Tag = StoredData;
                }
                else if (e.CurrentValue == CheckState.Checked && e.NewValue == CheckState.Unchecked)
                {
                    fltTotalSelectedSize -= (float.Parse(strFileSize));
                    intNoFilesSelected--;
                    TreeListViewItemTag StoredData = (TreeListViewItemTag) stItem.Tag;
                    StoredData.blLastCheckedState = false;
                    stItem.Tag = StoredData;
                }
            }
            else
            {
                // For a collapsed folder, its children are counted here. blLastCheckedState
                // records which children are already counted, so none is added or removed twice.
                if (!stItem.IsExpanded)
                {
                    if (stItem.CheckStatus == CheckState.Checked)
                    {
                        foreach (TreeListViewItem aItem in stItem.Items)
                        {
                            TreeListViewItemTag StoredData = (TreeListViewItemTag) aItem.Tag;
                            // Example: a folder with three files, one already checked, adds 2 to
                            // the count and those two files' sizes; disabled files are never
                            // counted.
                            if (StoredData.blLastCheckedState == false && StoredData.blDisabled == false)
                            {
                                intNoFilesSelected++;
                                fltTotalSelectedSize += GetItemMBSize(aItem);
                                StoredData.blLastCheckedState = true;
                                aItem.Tag = StoredData;
                            }
                        }
                    }
                    else if (stItem.CheckStatus == CheckState.Unchecked)
                    {
                        // Totals are gathered first and then subtracted in one step.
                        int NoFIles = 0;
                        float FileSize = 0.00f;
                        foreach (TreeListViewItem aItem in stItem.Items)
                        {
                            TreeListViewItemTag StoredData = (TreeListViewItemTag) aItem.Tag;
                            if (StoredData.blLastCheckedState == true && StoredData.blDisabled == false)
                            {
                                NoFIles++;
                                FileSize += GetItemMBSize(aItem);
                                StoredData.blLastCheckedState = false;
                                aItem.Tag = StoredData;
                            }
                        }
                        intNoFilesSelected -= NoFIles;
                        fltTotalSelectedSize -= FileSize;
                    }
                }
            }
            // Same label text as UpdateSelectedLabel, rebuilt here after every check change.
            float FileSizeMB = (float) Math.Round(fltTotalSelectedSize, 2);
            string strFilesSelected = strSearchType + "s Selected : " + intNoFilesSelected.ToString() + " (" +
                                      FileSizeMB.ToString() + " MB)";
            lblPresentationSelected.Text = strFilesSelected;
            // During a search the valid state stays false, as set by SearchResumed; it is only
            // re-evaluated once the search is stopped.
            if (!blIsSearching)
            {
                if (intNoFilesSelected > 0)
                {
                    if (ValidStateChanged != null)
                        ValidStateChanged(true);
                }
                else
                {
                    if (ValidStateChanged != null)
                        ValidStateChanged(false);
                }
            }
        }

        #endregion

        #region lstFileView_AfterTreeItemCheck

        private void lstFileView_AfterTreeItemCheck(object sender, TreeItemCheckEventArgs e)
        {
            // ButtonClick is detached while Pushed is set, so syncing the button state cannot run
            // the select-all loop.
            myOptionsToolBar.ButtonClick -= new ToolBarButtonClickEventHandler(myOptionsToolBar_ButtonClick);
            // The button shows as pushed only when every item, judged by AllItemsChecked, is
            // checked.
            tbtnSelectAll.Pushed = AllItemsChecked(e);
            myOptionsToolBar.ButtonClick += new ToolBarButtonClickEventHandler(myOptionsToolBar_ButtonClick);
        }

        #endregion

        #region TreeListView_Resize

        private void TreeListView_Resize(object sender, EventArgs e)
        {
        }

        #endregion

        #region tmrProgressTimer_Tick

        private void tmrProgressTimer_Tick(object sender, EventArgs e)
        {
            // Wraps around instead of stopping, because the search length is unknown.
            if (prbSearchProgress.Value == 100)
            {
                prbSearchProgress.Value = 0;
            }
            else
            {
                prbSearchProgress.PerformStep();
            }
            prbSearchProgress.Update();
        }

        #endregion

        #region tmrTime_Tick

        /// <summary>
        /// Update the lblTime label with a running time.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrTime_Tick(object sender, EventArgs e)
        {
            // Example: resumed at 10:00:00, now 10:01:05, and 30 s run before the pause: 1:05 plus
            // 0:30 shows "00:01:35".
            tsSearchRunning = DateTime.Now.TimeOfDay.Subtract(tsSearchStart);
            if (tsSearchPrevious.Ticks != 0)
            {
                tsSearchRunning = tsSearchRunning.Add(tsSearchPrevious);
            }

            // The first eight characters of the TimeSpan text are hh:mm:ss, which drops the
            // fractional seconds.
            string strTime = tsSearchRunning.ToString().Substring(0, 8);

            // The first tick can show zero, so at least one second is displayed.
            if (strTime == "00:00:00")
            {
                strTime = "00:00:01";
            }

            lblTime.Text = strTime;
            lblTime.Update();
        }

        #endregion

        #region myOptionsToolBar_ButtonClick

        private void myOptionsToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (e.Button == tbtnSelectAll)
            {
                // For a toggle button, Pushed already holds the new state when ButtonClick fires.
                bool blState = e.Button.Pushed;
                // Detached while looping, so the per-item checks do not recompute the button's
                // pushed state mid-loop.
                lstFileView.AfterTreeItemCheck -=
                    new TreeItemCheckEventHandler(lstFileView_AfterTreeItemCheck);
                foreach (TreeListViewItem tlviItem in lstFileView.Items)
                {
                    // Clearing first means each top-level item goes through a real change to
                    // blState, even if it already showed that state, so the recursive checkboxes
                    // and the counts update for all children.
                    tlviItem.Checked = false;
                    tlviItem.Checked = blState;
                }
                lstFileView.AfterTreeItemCheck +=
                    new TreeItemCheckEventHandler(lstFileView_AfterTreeItemCheck);
            }
        }

        #endregion

        #region btnStop_Click

        private void btnStop_Click(object sender, EventArgs e)
        {
            this.PauseSearch();
            btnStop.Enabled = false;
            btnContinue.Enabled = true;

        }

        #endregion

        #region btnContinue_Click

        private void btnContinue_Click(object sender, EventArgs e)
        {
            btnStop.Enabled = true;
            btnContinue.Enabled = false;
            this.ResumeSearch();
        }

        #endregion


        //============================= Helper Methods ==============================================

        #region SplitStringOnChars

        private string[] SplitStringOnChars(string strFile)
        {
            // Splits at the first '?' only; any further '?' are removed from the size part. Text
            // without a '?' leaves no second element.
            string[] aryStrFile = strFile.Split("?".ToCharArray(), 2);
            aryStrFile[1] = aryStrFile[1].Replace("?", "");
            // Store file size
            float flFileSizeMB = float.Parse(aryStrFile[1]);
            // Convert to MB
            flFileSizeMB = flFileSizeMB/1048576;
            // Round to 2 decimal places
            flFileSizeMB = (float) Math.Round(flFileSizeMB, 2);
            // Example: "a.ppt?2621440" gives 2.5. Sizes that round to 0, below about 5 KB, show as
            // 0.01 so no file reads as empty.
            if (flFileSizeMB == 0f)
            {
                flFileSizeMB = 0.01f;
            }
            aryStrFile[1] = flFileSizeMB.ToString();
            return aryStrFile;
        }

        #endregion

        #region AddTreeNode

        /// <summary>
        /// Add Tree Node
        /// </summary>
        /// <param name="tlvNode"></param>
        private void AddTreeNode(TreeListViewItem tlvNode)
        {
            try
            {
                // An exception from adding the node is swallowed, so the folder is simply not
                // shown and the search goes on.
                lstFileView.Items.Add(tlvNode);
            }
            catch (Exception) { }
            return;
        }

        #endregion

        #region SetCheckedItems

        ///<summary>
        ///SetCheckedItems - NOT USED
        ///</summary>
        ///<param name="aItem"></param>
        ///<param name="aryCheckedItems"></param>
        private void SetCheckedItems(TreeListViewItem aItem, TreeListViewItemCollection aryCheckedItems)
        {
            // aItem.Parent is read at once, so aItem must have a parent. A parent that was
            // collapsed is expanded for the duration of the call and collapsed again at the end.
            bool blExpanded = false;
            if (!aItem.Parent.IsExpanded)
            {
                aItem.Parent.Expand();
                blExpanded = true;
            }

            // A matching item is checked and its children are not visited; otherwise the call
            // recurses into each child.
            if (aryCheckedItems.Contains(aItem))
            {
                aItem.Checked = true;
            }
            else
            {
                foreach (TreeListViewItem subItem in aItem.Items)
                {
                    SetCheckedItems(subItem, aryCheckedItems);
                }
            }
            if (blExpanded)
            {
                aItem.Parent.Collapse();
            }
        }

        #endregion

        #region SetExtensionTypes

        /// <summary>
        /// Sets which file extensions to look for.
        /// </summary>
        /// <param name="pType"></param>
        private void SetExtensionTypes(ProductType pType, bool jpegonlyorpst, SearchTypes enSearchTypes)
        {
            switch (pType)
            {
                case ProductType.PointPackIT:
                    // The pptx extension is added only when the PowerPoint 2007 check passes; the
                    // same pattern applies to docx below.
                    aryValidFileExtensions.Add("ppt");
                    if (CommonUtil.IsPowerPoint2007Installed())
                    {
                        aryValidFileExtensions.Add("pptx");
                    }
                    break;
                case ProductType.ImagePackIT:
                    // The flag named jpegonly in SetSearchType limits image searches to the two
                    // JPEG spellings.
                    if (jpegonlyorpst)
                    {
                        aryValidFileExtensions.AddRange(new string[] {"jpeg", "jpg"});
                    }
                    else
                    {
                        aryValidFileExtensions.AddRange(new string[]
                                                            {"jpeg", "jpg", "png", "bmp", "tiff", "tif", "gif", "nef", "jp2"});
                    }
                    break;
                case ProductType.WordPackIT:
                    aryValidFileExtensions.Add("doc");
                    break;
                case ProductType.PackITSuite:
                    // In the suite, a file type is searched only when the license flags include it
                    // and the caller's SearchTypes asks for it.
                    LicenseFileCompressionEnum enCompression = AppBase.LicenseFile.PackITSuiteCompressionTypes;
                    // Bitwise test: a type is on when its flag bit is set in the license value.
                    if ((enCompression & LicenseFileCompressionEnum.DOC) > 0 && enSearchTypes.blSearchDOC)
                    {
                        aryValidFileExtensions.Add("doc");
                        if (CommonUtil.IsWord2007Installed())
                        {
                            aryValidFileExtensions.Add("docx");
                        }
                    }
                    if ((enCompression & LicenseFileCompressionEnum.JPEG) > 0 && enSearchTypes.blSearchJPG)
                    {
                        aryValidFileExtensions.AddRange(new string[]{"jpeg", "jpg"});
                    }
                    if ((enCompression & LicenseFileCompressionEnum.PPT) > 0 && enSearchTypes.blSearchPPT)
                    {
                        aryValidFileExtensions.Add("ppt");
                        if (CommonUtil.IsPowerPoint2007Installed())
                        {
                            aryValidFileExtensions.Add("pptx");
                        }
                    }
                    if ((enCompression & LicenseFileCompressionEnum.PST) > 0 && enSearchTypes.blSearchPST)
                    {
                        aryValidFileExtensions.Add("pst");
                    }
                    break;
                case ProductType.MailPackIT_PST:
                    // PST-only search, whatever the flag passed in.
                    aryValidFileExtensions.AddRange(new string[] {"pst"});
                    break;
            }
        }

        #endregion

        #region GetParentNodeFileSize

        /// <summary>
        /// Calculates total size of a parent node.
        /// </summary>
        /// <param name="myItem"></param>
        /// <returns></returns>
        private float GetParentNodeFileSize(TreeListViewItem myItem)
        {
            float myCalculatedSize = 0.00f;
            // Only direct children are summed, which is enough for the two-level folder and file
            // tree built by AddFolderToView.
            foreach (TreeListViewItem myTreeItem in myItem.Items)
            {
                myCalculatedSize += GetItemMBSize(myTreeItem);
            }
            return myCalculatedSize;
        }

        #endregion

        #region GetItemMBSize

        private float GetItemMBSize(TreeListViewItem myItem)
        {
            // Expects the Size column to hold a number plus " MB", as written by AddFolderToView,
            // CreateLVItemFromArray and DisableItems.
            string myItemSize = myItem.SubItems[1].Text.TrimEnd(" MB".ToCharArray());
            return float.Parse(myItemSize);
        }

        #endregion

        /// <summary>
        /// Snapshot filled by DisableItems of the items checked when it is called.
        /// </summary>
        private TreeListViewItem[] aryCheckedItems;

        #region AllItemsChecked

        /// <summary>
        /// Returns true if ALL items are check marked
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool AllItemsChecked(TreeItemCheckEventArgs e)
        {
            //if child item is checked or unchecked
            if (e.CheckedItem.Parent != null)
            {
                //if child item is checked and remaining state is false then there is no need to iterate further
                if (e.NewValue == CheckState.Unchecked)
                {
                    // Unchecking any file means not everything is checked.
                    return false;
                }
                else
                {
                    // Every other file under every folder must be checked. Items are told apart by
                    // text, so any file with the same name as the changed one is skipped.
                    foreach (TreeListViewItem tlvParent in lstFileView.Items)
                    {
                        foreach (TreeListViewItem tlvChild in tlvParent.Items)
                        {
                            //and remaining items are true then set parent state to checked also 
                            if (e.CheckedItem.Text != tlvChild.Text && tlvChild.CheckStatus != CheckState.Checked)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            else
                //if parent item is checked or unchecked
            {
                // Checking a folder needs every other top-level folder checked; unchecking one
                // falls through to false.
                if (e.NewValue == CheckState.Checked)
                {
                    foreach (TreeListViewItem t in lstFileView.Items)
                    {
                        if (e.CheckedItem.Text != t.Text && t.CheckStatus != CheckState.Checked)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region IsValidFolder

        /// <summary>
        /// Is this directory accessable??
        /// </summary>
        /// <param name="strDirPath"></param>
        /// <returns></returns>
        private bool IsValidDir(string strDirPath)
        {
            DirectoryInfo myDirInfo = null;
            // Will raise an exception if access denied
            try
            {
                // The constructor throws on malformed or denied paths, so such folders count as
                // invalid.
                myDirInfo = new DirectoryInfo(strDirPath);
            }
            catch
            {
                return false;
            }
            if (!myDirInfo.Exists)
            {
                return false;
            }
            // The length test lets short paths through even when marked System, e.g. the drive
            // root "C:\" with three characters.
            if ((strDirPath.Length > 4) && ((myDirInfo.Attributes & FileAttributes.System) == FileAttributes.System))
            {
                return false;
            }

            try
            {
                // Listing the files proves the folder can be read; a denied folder throws here and
                // is skipped.
                Directory.GetFiles(strDirPath);
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        #region IsFileAllowed

        /// <summary>
        /// Is the file allowed. If not file type is invalid.
        /// </summary>
        /// <param name="myFileData">The file to check.</param>
        /// <returns></returns>
        private bool IsFileAllowed(WIN32_FIND_DATA myFileData)
        {
            // Compares bytes with bytes: with a limit of 500 KB, a file of 400000 bytes is
            // rejected because it is below 512000.
            if (blSearchLimited && (((long) myFileData.nFileSizeHigh << 32) + myFileData.nFileSizeLow < fltSizeLimitation))
            {
                return false;
            }

            // Checks the date filter only when one is chosen. An ignore type other than Created or
            // Modified leaves fileTime at 0, which never exceeds the cut-off.
            if (stIgnoreDate.IgnoreType != IgnoreType.None)
            {
                long fileTime = 0;
                if (stIgnoreDate.IgnoreType == IgnoreType.Created)
                {
                    fileTime = CommonUtil.ConvertFILETIMEToLong(myFileData.ftCreationTime);
                }
                else if (stIgnoreDate.IgnoreType == IgnoreType.Modified)
                {
                    fileTime = CommonUtil.ConvertFILETIMEToLong(myFileData.ftLastWriteTime);
                }
                // Files touched after the cut-off are rejected. With 30 days, a file modified last
                // week is skipped and one modified a year ago is kept.
                if (nIgnoreTimeThreshold < fileTime)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the image lists, the tooltip, and the timers created with it in
            // DoSearch, so they are disposed with the control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSelectionTreeListView));
            System.Windows.Forms.TreeListViewItemCollectionStringComparer treeListViewItemCollectionStringComparer1 = new System.Windows.Forms.TreeListViewItemCollectionStringComparer();
            this.imglistFileView = new System.Windows.Forms.ImageList(this.components);
            this.lblPresFound = new System.Windows.Forms.Label();
            this.lblPresentationSelected = new System.Windows.Forms.Label();
            this.grpProgress = new System.Windows.Forms.GroupBox();
            this.lblTime = new System.Windows.Forms.Label();
            this.btnContinue = new JaltaTia.CommonLibrary.GUI.Controls.XPButton.MyXPButton();
            this.btnStop = new JaltaTia.CommonLibrary.GUI.Controls.XPButton.MyXPButton();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lblSearchInfo = new System.Windows.Forms.Label();
            this.prbSearchProgress = new System.Windows.Forms.ProgressBar();
            this.grpSelection = new System.Windows.Forms.GroupBox();
            this.lstFileView = new System.Windows.Forms.TreeListView();
            this.clhrdName = new System.Windows.Forms.ColumnHeader();
            this.clhrdSize = new System.Windows.Forms.ColumnHeader();
            this.clhrdNumber = new System.Windows.Forms.ColumnHeader();
            this.myOptionsToolBar = new System.Windows.Forms.ToolBar();
            this.tbtnSelectAll = new System.Windows.Forms.ToolBarButton();
            this.imgListToolbar = new System.Windows.Forms.ImageList(this.components);
            this.tmrProgressTimer = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.grpProgress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.grpSelection.SuspendLayout();
            this.SuspendLayout();
            // 
            // imglistFileView
            // 
            this.imglistFileView.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imglistFileView.ImageSize = new System.Drawing.Size(16, 16);
            this.imglistFileView.TransparentColor = System.Drawing.Color.Black;
            // 
            // lblPresFound
            // 
            this.lblPresFound.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPresFound.BackColor = System.Drawing.SystemColors.Control;
            this.lblPresFound.Location = new System.Drawing.Point(9, 330);
            this.lblPresFound.Name = "lblPresFound";
            this.lblPresFound.Size = new System.Drawing.Size(263, 18);
            this.lblPresFound.TabIndex = 2;
            this.lblPresFound.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPresentationSelected
            // 
            this.lblPresentationSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblPresentationSelected.Location = new System.Drawing.Point(288, 330);
            this.lblPresentationSelected.Name = "lblPresentationSelected";
            this.lblPresentationSelected.Size = new System.Drawing.Size(264, 18);
            this.lblPresentationSelected.TabIndex = 3;
            this.lblPresentationSelected.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // grpProgress
            // 
            this.grpProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpProgress.Controls.Add(this.lblTime);
            this.grpProgress.Controls.Add(this.btnContinue);
            this.grpProgress.Controls.Add(this.btnStop);
            this.grpProgress.Controls.Add(this.pictureBox2);
            this.grpProgress.Controls.Add(this.lblSearchInfo);
            this.grpProgress.Controls.Add(this.prbSearchProgress);
            this.grpProgress.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.grpProgress.Location = new System.Drawing.Point(0, 356);
            this.grpProgress.Name = "grpProgress";
            this.grpProgress.Size = new System.Drawing.Size(568, 108);
            this.grpProgress.TabIndex = 1;
            this.grpProgress.TabStop = false;
            this.grpProgress.Text = "Progress";
            // 
            // lblTime
            // 
            this.lblTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTime.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblTime.Location = new System.Drawing.Point(504, 22);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(56, 18);
            this.lblTime.TabIndex = 31;
            this.lblTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnContinue
            // 
            this.btnContinue.AdjustImageLocation = new System.Drawing.Point(0, 0);
            this.btnContinue.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.btnContinue.BtnShape = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
            this.btnContinue.BtnStyle = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
            this.btnContinue.Image = ((System.Drawing.Image)(resources.GetObject("btnContinue.Image")));
            this.btnContinue.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnContinue.Location = new System.Drawing.Point(486, 78);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(75, 23);
            this.btnContinue.TabIndex = 30;
            this.btnContinue.Text = "Continue";
            this.toolTip1.SetToolTip(this.btnContinue, "Continue Search");
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // btnStop
            // 
            this.btnStop.AdjustImageLocation = new System.Drawing.Point(8, 0);
            this.btnStop.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.btnStop.BtnShape = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.BtnShape.Rectangle;
            this.btnStop.BtnStyle = JaltaTia.CommonLibrary.GUI.Controls.XPButton.emunType.XPStyle.Blue;
            this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
            this.btnStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStop.Location = new System.Drawing.Point(406, 78);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 23);
            this.btnStop.TabIndex = 29;
            this.btnStop.Text = "Stop";
            this.toolTip1.SetToolTip(this.btnStop, "Stop Search");
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(10, 16);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(28, 28);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 28;
            this.pictureBox2.TabStop = false;
            // 
            // lblSearchInfo
            // 
            this.lblSearchInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSearchInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblSearchInfo.Location = new System.Drawing.Point(56, 24);
            this.lblSearchInfo.Name = "lblSearchInfo";
            this.lblSearchInfo.Size = new System.Drawing.Size(432, 18);
            this.lblSearchInfo.TabIndex = 0;
            // 
            // prbSearchProgress
            // 
            this.prbSearchProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.prbSearchProgress.Location = new System.Drawing.Point(10, 48);
            this.prbSearchProgress.Name = "prbSearchProgress";
            this.prbSearchProgress.Size = new System.Drawing.Size(550, 23);
            this.prbSearchProgress.Step = 5;
            this.prbSearchProgress.TabIndex = 1;
            // 
            // grpSelection
            // 
            this.grpSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpSelection.Controls.Add(this.lstFileView);
            this.grpSelection.Controls.Add(this.lblPresFound);
            this.grpSelection.Controls.Add(this.lblPresentationSelected);
            this.grpSelection.Controls.Add(this.myOptionsToolBar);
            this.grpSelection.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.grpSelection.Location = new System.Drawing.Point(0, 0);
            this.grpSelection.Name = "grpSelection";
            this.grpSelection.Size = new System.Drawing.Size(568, 352);
            this.grpSelection.TabIndex = 0;
            this.grpSelection.TabStop = false;
            this.grpSelection.Text = "<Object Selection>";
            // 
            // lstFileView
            // 
            this.lstFileView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstFileView.CheckBoxes = System.Windows.Forms.CheckBoxesTypes.Recursive;
            this.lstFileView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clhrdName,
            this.clhrdSize,
            this.clhrdNumber});
            treeListViewItemCollectionStringComparer1.Column = 0;
            treeListViewItemCollectionStringComparer1.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            this.lstFileView.Comparer = treeListViewItemCollectionStringComparer1;
            this.lstFileView.Location = new System.Drawing.Point(10, 44);
            this.lstFileView.Name = "lstFileView";
            this.lstFileView.Size = new System.Drawing.Size(548, 284);
            this.lstFileView.SmallImageList = this.imglistFileView;
            this.lstFileView.TabIndex = 1;
            this.lstFileView.UseCompatibleStateImageBehavior = false;
            this.lstFileView.UseXPHighlightStyle = false;
            this.lstFileView.AfterTreeItemCheck += new System.Windows.Forms.TreeItemCheckEventHandler(this.lstFileView_AfterTreeItemCheck);
            this.lstFileView.TreeItemCheck += new System.Windows.Forms.TreeItemCheckEventHandler(this.lstFileView_TreeItemCheck);
            this.lstFileView.Resize += new System.EventHandler(this.TreeListView_Resize);
            // 
            // clhrdName
            // 
            this.clhrdName.Text = "Name";
            this.clhrdName.Width = 515;
            // 
            // clhrdSize
            // 
            this.clhrdSize.Text = "Size";
            this.clhrdSize.Width = 125;
            // 
            // clhrdNumber
            // 
            this.clhrdNumber.Text = "Number";
            this.clhrdNumber.Width = 70;
            // 
            // myOptionsToolBar
            // 
            this.myOptionsToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.myOptionsToolBar.AutoSize = false;
            this.myOptionsToolBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.myOptionsToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tbtnSelectAll});
            this.myOptionsToolBar.ButtonSize = new System.Drawing.Size(23, 23);
            this.myOptionsToolBar.Divider = false;
            this.myOptionsToolBar.Dock = System.Windows.Forms.DockStyle.None;
            this.myOptionsToolBar.DropDownArrows = true;
            this.myOptionsToolBar.ImageList = this.imgListToolbar;
            this.myOptionsToolBar.Location = new System.Drawing.Point(10, 16);
            this.myOptionsToolBar.Name = "myOptionsToolBar";
            this.myOptionsToolBar.ShowToolTips = true;
            this.myOptionsToolBar.Size = new System.Drawing.Size(24, 24);
            this.myOptionsToolBar.TabIndex = 0;
            // Mono would wrap the only button below the bar's client area, out of sight.
            this.myOptionsToolBar.Wrappable = false;
            this.myOptionsToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.myOptionsToolBar_ButtonClick);
            // 
            // tbtnSelectAll
            // 
            this.tbtnSelectAll.Enabled = false;
            this.tbtnSelectAll.ImageIndex = 0;
            this.tbtnSelectAll.Name = "tbtnSelectAll";
            this.tbtnSelectAll.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.tbtnSelectAll.ToolTipText = "Select All";
            // 
            // imgListToolbar
            // 
            this.imgListToolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListToolbar.ImageStream")));
            this.imgListToolbar.TransparentColor = System.Drawing.Color.Transparent;
            this.imgListToolbar.Images.SetKeyName(0, "");
            this.imgListToolbar.Images.SetKeyName(1, "");
            this.imgListToolbar.Images.SetKeyName(2, "");
            // 
            // tmrProgressTimer
            // 
            this.tmrProgressTimer.Interval = 25;
            this.tmrProgressTimer.Tick += new System.EventHandler(this.tmrProgressTimer_Tick);
            // 
            // FileSelectionTreeListView
            // 
            this.Controls.Add(this.grpSelection);
            this.Controls.Add(this.grpProgress);
            this.Name = "FileSelectionTreeListView";
            this.Size = new System.Drawing.Size(568, 464);
            this.grpProgress.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.grpSelection.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// StartSearch sets it at the start of each run.
        /// </summary>
        private delegateMethodWithParameter myMethod;



        /// <summary>
        /// Time of day when the current stretch of running began, set by DoSearch and moved by
        /// SearchResumed.
        /// </summary>
        private TimeSpan tsSearchStart;
        private Label lblTime;
        /// <summary>
        /// Ticks every second to update lblTime; stopped on pause and released by KillSearch.
        /// </summary>
        private Timer tmrTime;
        /// <summary>
        /// Elapsed time saved at the last stop; while it is zero, nothing is added.
        /// </summary>
        private TimeSpan tsSearchPrevious;
        /// <summary>
        /// Total elapsed time as last shown by tmrTime_Tick; SearchStopped copies it into
        /// tsSearchPrevious.
        /// </summary>
        private TimeSpan tsSearchRunning;
    }
}
