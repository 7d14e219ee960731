/*
 * A dialog that lists the applications CommonUtil.AreApplicationsOpen reports as open for the
 * given compression types. Retry checks again and closes with OK once none are left. Cancel closes
 * with Cancel.
 */
using System;
using System.Windows.Forms;
using JaltaTia.CommonLibrary;

namespace JaltaTia.CommonLibrary.GUI.Controls.ProcessList
{
    public partial class ProcessList : Form
    {
        private CompressionTypeEnum[] compTypes;
        
        public ProcessList(CompressionTypeEnum[] compTypes)
        {
            // The types are stored before the list is filled, because PopulateList queries with
            // them.
            this.compTypes = compTypes;
            
            InitializeComponent();

            // This replaces the placeholder title set by the designer.
            this.Text = "Application Error";
            PopulateList();
        }

        /// <summary>
        /// Populates the listbox with processes that are attempting to be closed.
        /// </summary>
        /// <returns>Returns the number of items in the list.</returns>
        private int PopulateList()
        {
            lvProcesses.Items.Clear();
            int items = 0;
            foreach (string str in CommonUtil.AreApplicationsOpen(compTypes))
            {
                lvProcesses.Items.Add(str);
                items++;
            }
            return items;
        }

        #region Button Events

        private void btnRetry_Click(object sender, EventArgs e)
        {
            // The dialog stays open while any application is still listed, so the caller gets OK
            // only when none are open.
            if (PopulateList() == 0)
            {
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion
    }
}
