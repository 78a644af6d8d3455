using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace CarePlanApp
{
    partial class MainForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private IContainer? components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            lblMessage = new Label();
            SuspendLayout();
            // 
            // lblMessage
            // 
            lblMessage.Dock = DockStyle.Fill;
            lblMessage.FlatStyle = FlatStyle.Flat;
            lblMessage.Font = new System.Drawing.Font("メイリオ", 24F);
            lblMessage.Location = new Point(0, 0);
            lblMessage.Name = "lblMessage";
            lblMessage.Size = new Size(1904, 1041);
            lblMessage.TabIndex = 1;
            lblMessage.Text = "初期化しています";
            lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            lblMessage.UseWaitCursor = true;
            // 
            // MainForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(1904, 1041);
            Controls.Add(lblMessage);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MinimumSize = new Size(1024, 768);
            Name = "MainForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ケアプランデータ連携システム";
            ResumeLayout(false);
        }

        #endregion

        private Label lblMessage;
    }
}
