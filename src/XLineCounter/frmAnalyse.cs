/*
 * Main window that lets the user pick a project file, count its source lines, view the counts as a
 * report, and pack the project into an archive. Count loads the file into a ProjectDocument and
 * routes the document's progress callback to a panel that is shown only while work runs. It then
 * binds the document to a report template loaded from the application folder. The document is kept
 * in a field so that Compress, which is enabled only after a successful count, can pass it to an
 * external archiver. All work runs on the UI thread, so the form forces repaints before and during
 * long steps.
 */
namespace XLineCounter
{
    using XProjectDom;
    using System;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using XDesigner.Report;

    public class frmAnalyse : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.Button cmdBrowse;
        private System.Windows.Forms.Button cmdAnalyse;
        private System.Windows.Forms.Button cmdAbout;
        private System.Windows.Forms.Button cmdCompress;
        private System.Windows.Forms.Panel pnlProgress;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.ProgressBar myProgress;
        /// <summary>
        /// Displays the report built after each count; its Document is replaced on every successful
        /// count.
        /// </summary>
        private XPrintControlExt myReportControl;
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Windows shell function that writes a size such as "1.5 KB" into buf as a zero-terminated
        /// ANSI string of at most bufSize bytes; FormatByteSize is the only caller shown.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shlwapi.dll")]
        extern private static int StrFormatByteSizeA(int dw, byte[] buf, int bufSize);

        /// <summary>
        /// Set by each Count and read by Compress; after a failed load it is null and Compress is
        /// disabled, so Compress never reaches a null document through the button.
        /// </summary>
        private XProjectDom.ProjectDocument myDocument = null;

        public frmAnalyse()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.cmdBrowse = new System.Windows.Forms.Button();
            this.cmdAnalyse = new System.Windows.Forms.Button();
            this.cmdAbout = new System.Windows.Forms.Button();
            this.cmdCompress = new System.Windows.Forms.Button();
            this.pnlProgress = new System.Windows.Forms.Panel();
            this.myProgress = new System.Windows.Forms.ProgressBar();
            this.lblMessage = new System.Windows.Forms.Label();
            this.myReportControl = new XDesigner.Report.XPrintControlExt();
            this.pnlProgress.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(16, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(83, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "Project file:";
            // 
            // txtFileName
            // 
            this.txtFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFileName.Location = new System.Drawing.Point(157, 9);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(332, 21);
            this.txtFileName.TabIndex = 1;
            // 
            // cmdBrowse
            // 
            this.cmdBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdBrowse.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cmdBrowse.Location = new System.Drawing.Point(489, 8);
            this.cmdBrowse.Name = "cmdBrowse";
            this.cmdBrowse.Size = new System.Drawing.Size(75, 23);
            this.cmdBrowse.TabIndex = 2;
            this.cmdBrowse.Text = "Borwse...";
            this.cmdBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
            // 
            // cmdAnalyse
            // 
            this.cmdAnalyse.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cmdAnalyse.Location = new System.Drawing.Point(16, 40);
            this.cmdAnalyse.Name = "cmdAnalyse";
            this.cmdAnalyse.Size = new System.Drawing.Size(75, 23);
            this.cmdAnalyse.TabIndex = 3;
            this.cmdAnalyse.Text = "Count";
            this.cmdAnalyse.Click += new System.EventHandler(this.cmdAnalyse_Click);
            // 
            // cmdAbout
            // 
            this.cmdAbout.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cmdAbout.Location = new System.Drawing.Point(203, 40);
            this.cmdAbout.Name = "cmdAbout";
            this.cmdAbout.Size = new System.Drawing.Size(75, 23);
            this.cmdAbout.TabIndex = 8;
            this.cmdAbout.Text = "About";
            this.cmdAbout.Click += new System.EventHandler(this.cmdAbout_Click);
            // 
            // cmdCompress
            // 
            this.cmdCompress.Enabled = false;
            this.cmdCompress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cmdCompress.Location = new System.Drawing.Point(100, 40);
            this.cmdCompress.Name = "cmdCompress";
            this.cmdCompress.Size = new System.Drawing.Size(88, 23);
            this.cmdCompress.TabIndex = 7;
            this.cmdCompress.Text = "Compress";
            this.cmdCompress.Click += new System.EventHandler(this.cmdCompress_Click);
            // 
            // pnlProgress
            // 
            this.pnlProgress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlProgress.Controls.Add(this.myProgress);
            this.pnlProgress.Controls.Add(this.lblMessage);
            this.pnlProgress.Location = new System.Drawing.Point(80, 208);
            this.pnlProgress.Name = "pnlProgress";
            this.pnlProgress.Size = new System.Drawing.Size(400, 96);
            this.pnlProgress.TabIndex = 9;
            this.pnlProgress.Visible = false;
            // 
            // myProgress
            // 
            this.myProgress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.myProgress.Location = new System.Drawing.Point(16, 48);
            this.myProgress.Name = "myProgress";
            this.myProgress.Size = new System.Drawing.Size(360, 23);
            this.myProgress.TabIndex = 1;
            // 
            // lblMessage
            // 
            this.lblMessage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblMessage.Location = new System.Drawing.Point(16, 24);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(360, 16);
            this.lblMessage.TabIndex = 0;
            // 
            // myReportControl
            // 
            this.myReportControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.myReportControl.LabelEditHotKeysString = "Enter, F2";
            this.myReportControl.Location = new System.Drawing.Point(4, 68);
            this.myReportControl.Name = "myReportControl";
            this.myReportControl.RefreshButtonVisible = false;
            this.myReportControl.ShowVersionInfo = true;
            this.myReportControl.ShowWarringLabel = true;
            this.myReportControl.Size = new System.Drawing.Size(562, 396);
            this.myReportControl.TabIndex = 10;
            this.myReportControl.ToolbarVisible = true;
            // 
            // frmAnalyse
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(571, 467);
            this.Controls.Add(this.pnlProgress);
            this.Controls.Add(this.cmdAbout);
            this.Controls.Add(this.txtFileName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmdAnalyse);
            this.Controls.Add(this.cmdBrowse);
            this.Controls.Add(this.cmdCompress);
            this.Controls.Add(this.myReportControl);
            this.Name = "frmAnalyse";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Line Counter - www.linecounter.example";
            this.pnlProgress.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// 弹出对话框
        /// </summary>
        /// <param name="txt">弹出文本</param>
        private static void Alert(string txt)
        {
            // A null owner means the box is not tied to this form.
            System.Windows.Forms.MessageBox.Show(null, txt, "Line count", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// 浏览按钮
        /// </summary>
        private void cmdBrowse_Click(object sender, System.EventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog())
            {
                // Offers only project file types; the analysis itself decides later whether the
                // chosen file can be read.
                open.Filter = "VB,VB.NET,C#,PRJX,bdsproj file|*.csproj;*.vbp;*.vbproj;*.prjx;*.bdsproj";
                open.CheckFileExists = true;
                if (open.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtFileName.Text = open.FileName;
                }
            }
        }

        /// <summary>
        /// 显示状态
        /// </summary>
        /// <param name="Max">最大值</param>
        /// <param name="Value">当前值</param>
        /// <param name="Message">消息文本</param>
        private void ShowProgress(int Max, int Value, string Message)
        {
            // Clamps Value because ProgressBar throws when Value exceeds Maximum; for example, Max
            // 10 and Value 12 shows 10 of 10.
            if (Value > Max) Value = Max;
            this.lblMessage.Text = Message;
            this.myProgress.Maximum = Max;
            this.myProgress.Value = Value;
            // Forces the panel to repaint now, since the UI thread is busy inside the analysis and
            // would not otherwise process paint messages.
            this.pnlProgress.Update();
        }

        /// <summary>
        /// 统计按钮
        /// </summary>
        private void cmdAnalyse_Click(object sender, System.EventArgs e)
        {
            // Checks the path typed or browsed before loading, so a missing file gives a message
            // rather than a load error.
            if (!System.IO.File.Exists(this.txtFileName.Text))
            {
                Alert("File not find");
                return;
            }
            myDocument = ProjectDocument.Create(txtFileName.Text);
            // A null document counts as failure; Compress is disabled so it cannot act on a
            // document that is no longer there.
            if (myDocument == null)
            {
                this.cmdCompress.Enabled = false;
                Alert("Analyse " + txtFileName.Text + " Error!");
                return;
            }
            // Cursor, panel and Update are set before the blocking call so the user sees them
            // while AnalyseAllFile runs.
            this.Cursor = Cursors.WaitCursor;
            this.pnlProgress.Visible = true;
            this.Update();
            // Lets the analysis report each step through ShowProgress, which updates the bar and
            // the message.
            myDocument.OnProgress = new XProjectDom.ProgressHandler(this.ShowProgress);
            myDocument.AnalyseAllFile();
            this.pnlProgress.Visible = false;
            DataBaseReportBuilder builder = new DataBaseReportBuilder();
            // The variable is set before Load and Refresh so the template can reach the analysed
            // document under the name "DocumentInstance".
            builder.SetVariable("DocumentInstance", new object[] { myDocument });
            // The template file must sit in the application's startup folder.
            builder.Load(System.IO.Path.Combine(Application.StartupPath, "LineCountReport.xrp"));
            builder.Refresh();
            this.myReportControl.Document = builder.ReportDocument;
            this.myReportControl.RefreshView();
            this.Cursor = Cursors.Default;
            // Compress is enabled only here, after the report has been built.
            this.cmdCompress.Enabled = true;
        }


        /// <summary>
        /// 关于按钮
        /// </summary>
        private void cmdAbout_Click(object sender, System.EventArgs e)
        {
            string msg = "This sofeware can anlyse VB6.0,VB.NET2003,VB.NET2005,VB.NET2008,VB.NET2010,C#.NET2003,C#.NET2005,C#.NET2008,C#.NET2010 project , count source code line\r\nLearn more visite http://www.linecounter.example\r\n\r\nAuthor jdoe";
            System.Windows.Forms.MessageBox.Show(this, msg, "About line counter");
        }

        /// <summary>
        /// 格式化字节长度
        /// </summary>
        /// <param name="ByteSize">字节长度</param>
        public static string FormatByteSize(int ByteSize)
        {
            // The buffer holds at most 30 bytes; the loop finds the first zero byte as the end of
            // the text and decodes the bytes before it with code page 936. If no zero byte is
            // found, null is returned.
            byte[] stmp = new byte[30];
            StrFormatByteSizeA(ByteSize, stmp, stmp.Length);
            for (int i = 0; i < stmp.Length; i++)
            {
                if (stmp[i] == 0)
                {
                    return System.Text.Encoding.GetEncoding(936).GetString(stmp, 0, i);
                }
            }
            return null;
        }

        /// <summary>
        /// 压缩按钮
        /// </summary>
        private void cmdCompress_Click(object sender, System.EventArgs e)
        {
            // Expands %ProgramFiles% to a full path so the existence check and the later call use
            // the real executable location.
            string RarExe = Environment.ExpandEnvironmentVariables(@"%ProgramFiles%\WinRAR\WinRAR.exe");
            if (!System.IO.File.Exists(RarExe))
            {
                System.Windows.Forms.MessageBox.Show("Can not find file " + RarExe);
                return;
            }
            using (System.Windows.Forms.SaveFileDialog save = new System.Windows.Forms.SaveFileDialog())
            {
                save.OverwritePrompt = true;
                save.CheckPathExists = true;


                // The default name is the project file's base name, today's date in square
                // brackets and the archive extension; for example, Demo.csproj gives
                // Demo[yyyy-MM-dd].rar.
                save.FileName = System.IO.Path.GetFileNameWithoutExtension(myDocument.ProjectFileName) + "[" + System.DateTime.Now.ToString("yyyy-MM-dd") + "].rar";
                save.Filter = "Rar file|*.rar";
                if (save.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    this.pnlProgress.Visible = true;
                    // Resets the bar left over from the count before the new run reports progress.
                    this.myProgress.Value = 0;
                    this.Update();
                    // The callback is hooked again so that progress from the archive step also
                    // reaches this form.
                    myDocument.OnProgress = new XProjectDom.ProgressHandler(this.ShowProgress);
                    myDocument.MakeRar(save.FileName, RarExe, null);
                    this.pnlProgress.Visible = false;
                    System.Windows.Forms.MessageBox.Show("Success to create RAR file " + save.FileName);
                }
            }
        }
    }
}
