/*
 * Stand-in for the XDesigner.Report library's report view, which no package registry serves: a
 * UserControl that lists the rows of a ReportDocument. Its other properties are only kept, for
 * the form designer code that sets them.
 */
namespace XDesigner.Report
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Shows a ReportDocument in a list that fills the control. Setting Document only stores it,
    /// and RefreshView redraws the list: one column per cell of the widest row (at least one), a
    /// first line holding the title, then one line per row. The other properties are only stored.
    /// </summary>
    public class XPrintControlExt : UserControl
    {
        private ListView myList = new ListView();

        public XPrintControlExt()
        {
            myList.Dock = DockStyle.Fill;
            myList.View = View.Details;
            myList.HeaderStyle = ColumnHeaderStyle.None;
            myList.GridLines = true;
            myList.FullRowSelect = true;
            this.Controls.Add(myList);
        }

        private ReportDocument myDocument = null;
        public ReportDocument Document
        {
            get { return myDocument; }
            set { myDocument = value; }
        }

        private string strLabelEditHotKeysString = null;
        public string LabelEditHotKeysString
        {
            get { return strLabelEditHotKeysString; }
            set { strLabelEditHotKeysString = value; }
        }

        private bool blnRefreshButtonVisible = true;
        public bool RefreshButtonVisible
        {
            get { return blnRefreshButtonVisible; }
            set { blnRefreshButtonVisible = value; }
        }

        private bool blnShowVersionInfo = false;
        public bool ShowVersionInfo
        {
            get { return blnShowVersionInfo; }
            set { blnShowVersionInfo = value; }
        }

        private bool blnShowWarringLabel = false;
        public bool ShowWarringLabel
        {
            get { return blnShowWarringLabel; }
            set { blnShowWarringLabel = value; }
        }

        private bool blnToolbarVisible = true;
        public bool ToolbarVisible
        {
            get { return blnToolbarVisible; }
            set { blnToolbarVisible = value; }
        }

        /// <summary>
        /// Shows the document's title and rows, one list line a row.
        /// </summary>
        public void RefreshView()
        {
            myList.BeginUpdate();
            myList.Items.Clear();
            myList.Columns.Clear();
            if (myDocument != null)
            {
                int intColumns = 1;
                foreach (string[] row in myDocument.Rows)
                {
                    intColumns = Math.Max(intColumns, row.Length);
                }
                for (int i = 0; i < intColumns; i++)
                {
                    myList.Columns.Add("", 80);
                }
                myList.Items.Add(myDocument.Title);
                foreach (string[] row in myDocument.Rows)
                {
                    myList.Items.Add(new ListViewItem(row));
                }
                myList.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            }
            myList.EndUpdate();
        }
    }
}
