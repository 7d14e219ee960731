/*
 * A user control that shows a read-only list of files in two columns, a name and a byte size. The
 * caller fills it with LoadViewItems, which also relabels the first column and rebuilds the row
 * icons for the product type, and empties it with ClearItems. Moving the mouse onto a new row
 * starts a timer. When the timer ticks, a tooltip shows the location stored in that row's tag. Any
 * selection is cleared as soon as it is made.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using JaltaTia.CommonLibrary.GUI.Controls.ListViewXP;
using JaltaTia.CommonLibrary.GUI.Util;
using JaltaTia.CommonLibrary.GUI.Util.ListView.ListViewUtils;


namespace JaltaTia.CommonLibrary.GUI.Components
{
    public class FileReviewListView : System.Windows.Forms.UserControl
	{
		private JaltaTia.CommonLibrary.GUI.Controls.ListViewXP.ListViewXP lvCompPres;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ToolTip LstToolTip;
		private System.Windows.Forms.Timer tmrToolTip;
		private System.Windows.Forms.ImageList imgListPresView;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The row the mouse was last over, or null when it was over empty space; the timer handler
		/// reads this row's tag.
		/// </summary>
		private ListViewItem	lvlastItem;

		public FileReviewListView()
		{
			InitializeComponent();

			this.lvlastItem = null;

			// The background bitmap is looked up in a Res folder beside the running executable.
			string strPath = Application.StartupPath + "\\Res\\backimage.bmp";
			ListViewUtils.SetListViewImage(this.lvCompPres, strPath, ImagePosition.TopLeft);
			
			System.Windows.Forms.ListView lvSorted = this.lvCompPres;
			// One sort type per column, in column order: the name column sorts as text and the
			// size column as a byte size.
			HenIT.Controls.ListViewColumnSorter LstCompItemSorter = new HenIT.Controls.ListViewColumnSorter(ref lvSorted, true, new HenIT.Controls.SortColumnTypes[] { HenIT.Controls.SortColumnTypes.StringType, HenIT.Controls.SortColumnTypes.ByteSize });
			LstCompItemSorter.Order = SortOrder.Ascending;
			this.lvCompPres.ListViewItemSorter = LstCompItemSorter;
		}

		/// <summary>
		/// Items are appended to what is already shown, so call ClearItems first to replace the
		/// list; any product type not handled here keeps the current column title and icons.
		/// </summary>
		public void LoadViewItems(ArrayList aryItems, ProductType pType)
		{
            if (pType == ProductType.PointPackIT)
			{
				columnHeader1.Text = "Presentation";
                
				CommonUtil.BuildPPTImageList(imgListPresView);
			}
			else if (pType == ProductType.ImagePackIT)
			{
                columnHeader1.Text = "Image";

                CommonUtil.BuildGraphicalImageList(imgListPresView);
            }
            else if (pType == ProductType.WordPackIT)
            {
                columnHeader1.Text = "Document";

                CommonUtil.BuildWordImageList(imgListPresView);
            }
            else if (pType == ProductType.PackITSuite || pType == ProductType.MailPackIT_PST)
            {
                columnHeader1.Text = "File";

                CommonUtil.BuildPackITSuiteImageList(imgListPresView);
            }

            // Only the first element's type is checked before the whole list is copied into a
            // typed array.
            if (aryItems != null && aryItems.Count > 0 && aryItems[0] is ListViewItem)
            {
                ListViewItem[] lvCompItems = new ListViewItem[aryItems.Count];
                aryItems.CopyTo(lvCompItems, 0);

                lvCompPres.Items.AddRange(lvCompItems);
            }
		}
		
		public void ClearItems()
		{
			this.lvCompPres.Items.Clear();
		}

		/// <summary>
		/// A new row only restarts the delay; the tooltip is shown later by tmrToolTip_Tick, so a
		/// quick pass over rows shows nothing.
		/// </summary>
		private void lvCompPres_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ListViewItem currItem = this.lvCompPres.GetItemAt(e.X, e.Y);
			if (currItem == null)
			{
				this.LstToolTip.Active = false;
				this.tmrToolTip.Enabled = false;
			}
			else if (currItem != this.lvlastItem)
			{	// Is it a different item?
				this.LstToolTip.Active = false;
				this.tmrToolTip.Tick += new System.EventHandler(tmrToolTip_Tick);
				this.tmrToolTip.Enabled = true;
			}
			this.lvlastItem = currItem;
		}
		
		private void tmrToolTip_Tick(object sender, EventArgs e)
		{
			this.LstToolTip.Active = true;
			// Each item's Tag must hold a TreeListViewItemTag, whose location string becomes the
			// tooltip text.
			TreeListViewItemTag lvItemTag = (TreeListViewItemTag)this.lvlastItem.Tag;
			this.LstToolTip.SetToolTip(this.lvCompPres, lvItemTag.strItemLocation);
			this.tmrToolTip.Enabled = false;
			// The timer is stopped and this handler is removed, so it fires once for each hover
			// that subscribed it.
			this.tmrToolTip.Tick -= new System.EventHandler(this.tmrToolTip_Tick);
		}

        #region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.lvCompPres = new JaltaTia.CommonLibrary.GUI.Controls.ListViewXP.ListViewXP();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.imgListPresView = new System.Windows.Forms.ImageList(this.components);
            this.LstToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tmrToolTip = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lvCompPres
            // 
            this.lvCompPres.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvCompPres.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvCompPres.GridLines = true;
            this.lvCompPres.Location = new System.Drawing.Point(0, 0);
            this.lvCompPres.MultiSelect = false;
            this.lvCompPres.Name = "lvCompPres";
            this.lvCompPres.Size = new System.Drawing.Size(776, 240);
            this.lvCompPres.SmallImageList = this.imgListPresView;
            this.lvCompPres.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvCompPres.TabIndex = 0;
            this.lvCompPres.View = System.Windows.Forms.View.Details;
            this.lvCompPres.SelectedIndexChanged += new System.EventHandler(this.lvCompPres_SelectedIndexChanged);
            this.lvCompPres.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lvCompPres_MouseMove);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Presentation";
            this.columnHeader1.Width = 600;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Size";
            this.columnHeader2.Width = 125;
            // 
            // imgListPresView
            // 
            this.imgListPresView.ImageSize = new System.Drawing.Size(16, 16);
            this.imgListPresView.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // FileReviewListView
            // 
            this.Controls.Add(this.lvCompPres);
            this.Name = "FileReviewListView";
            this.Size = new System.Drawing.Size(776, 240);
            this.ResumeLayout(false);

		}
        #endregion

        /// <summary>
        /// Clearing the selection on every change keeps rows from staying highlighted.
        /// </summary>
        private void lvCompPres_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.lvCompPres.SelectedItems.Clear();
        }
    }
}
