using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Xml;

namespace CarePlanApp.util
{
    public partial class ErrorMessageBox : Form
    {
        private Size _initialSize;

        private string _linkURL = string.Empty;
        public string Caption
        {
            set
            {
                Text = value;
                RecalcSize();
            }
        }
        public string Message
        {
            set
            {
                var text = value;
                message.LinkArea = default;
                _linkURL = string.Empty;
                var pos = value.IndexOf("<A", StringComparison.CurrentCultureIgnoreCase);
                if (pos >= 0)
                {
                    var close = value.IndexOf("</A>", pos, StringComparison.CurrentCultureIgnoreCase);
                    if (close >= 0)
                    {
                        try
                        {
                            close += 4;
                            var xmlDoc = new XmlDocument();
                            xmlDoc.Load(new StringReader(value.Substring(pos, close - pos)));
                            var node = xmlDoc.DocumentElement;
                            var linkText = node!.InnerText;
                            var sb = new StringBuilder(value.Length);
                            sb.Append(value, 0, pos)
                                .Append(linkText)
                                .Append(value, close, value.Length - close);
                            text = sb.ToString();
                            message.LinkArea = new(pos, linkText.Length);
                            _linkURL = node.Attributes["href"]?.Value ?? string.Empty;
                        }
                        catch
                        {
                        }
                    }
                }
                message.Text = text;
                RecalcSize();
            }
        }
        private void RecalcSize()
        {
            if (DesignMode)
            {
                return;
            }
            Size = _initialSize;
            var margin = Width - ClientSize.Width;

            var realWidth = 0;
            float dpiX;
            using (var graphics = CreateGraphics())
            {
                dpiX = graphics.DpiX;
                // Without visual styles (Mono) the close button's width comes from SystemInformation.
                realWidth += !VisualStyleRenderer.IsSupported ? SystemInformation.CaptionButtonSize.Width : new VisualStyleRenderer(VisualStyleElement.Window.CloseButton.Normal)
                    .GetPartSize(graphics, ThemeSizeType.True).Width;
            }
            realWidth += TextRenderer.MeasureText(Text + "Ｗ", SystemFonts.CaptionFont).Width;
            realWidth = ToPixelSize(realWidth, dpiX) + margin;
            if (Width < realWidth)
            {
                Width = realWidth;
            }

            PerformLayout();
            var messageSize = message.PreferredSize;
            var desiredWidth = messageSize.Width + ToPixelSize(4, dpiX);
            message.Height = messageSize.Height;

            var newSize = ClientSize;

            if (message.Width < desiredWidth)
            {
                // need extend dialog width
                newSize.Width += desiredWidth - message.Width;
            }
            if (splitContainer1.Panel1.Height < message.Height)
            {
                // need extend dialog height
                newSize.Height += message.Height - splitContainer1.Panel1.Height;
            }
            ClientSize = newSize;
            PerformLayout();
            message.Top = (splitContainer1.Panel1.Height - message.Height) / 2;
            PerformLayout();
        }

        private static int ToPixelSize(int size, float dpi)
        {
            return (int)(size * dpi / 96);
        }

        public ErrorMessageBox()
        {
            InitializeComponent();
            icon.Image = _iconError;
            DialogResult = DialogResult.OK;
            _initialSize = Size;
            CreateControl();
        }

        public static DialogResult Show(IWin32Window owner, string message, string caption)
        {
            using var dialog = new ErrorMessageBox
            {
                Caption = caption,
                Message = message
            };
            return dialog.ShowDialog(owner);
        }
        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private static readonly Image _iconError = SystemIcons.Error.ToBitmap();

        [DllImport("user32.dll")]
        static extern bool MessageBeep(uint uType);

        private const uint MB_ICONERROR = 0x00000010;

        private void ErrorMessageBox_Shown(object sender, EventArgs e)
        {
            // Mono sizes the split panels only once the dialog is shown.
            RecalcSize();
            btnOK.Focus();
            MessageBeep(MB_ICONERROR);
        }

        private void message_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_linkURL))
            {
                MainForm.Current.NativeAPI.OpenURL(_linkURL);
            }
        }
    }
}
#nullable disable
namespace CarePlanApp.util
{
partial class ErrorMessageBox
{
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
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
        splitContainer1 = new SplitContainer();
        message = new LinkLabel();
        icon = new PictureBox();
        btnOK = new Button();
        ((ISupportInitialize)splitContainer1).BeginInit();
        splitContainer1.Panel1.SuspendLayout();
        splitContainer1.Panel2.SuspendLayout();
        splitContainer1.SuspendLayout();
        ((ISupportInitialize)icon).BeginInit();
        SuspendLayout();
        // 
        // splitContainer1
        // 
        splitContainer1.Dock = DockStyle.Fill;
        splitContainer1.FixedPanel = FixedPanel.Panel2;
        splitContainer1.IsSplitterFixed = true;
        splitContainer1.Location = new Point(0, 0);
        splitContainer1.Margin = new Padding(0);
        splitContainer1.Name = "splitContainer1";
        splitContainer1.Orientation = Orientation.Horizontal;
        // 
        // splitContainer1.Panel1
        // 
        splitContainer1.Panel1.BackColor = SystemColors.Window;
        splitContainer1.Panel1.Controls.Add(message);
        splitContainer1.Panel1.Controls.Add(icon);
        // 
        // splitContainer1.Panel2
        // 
        splitContainer1.Panel2.BackColor = SystemColors.Control;
        splitContainer1.Panel2.Controls.Add(btnOK);
        splitContainer1.Size = new Size(159, 124);
        splitContainer1.SplitterDistance = 86;
        splitContainer1.SplitterWidth = 1;
        splitContainer1.TabIndex = 0;
        splitContainer1.TabStop = false;
        // 
        // message
        // 
        message.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        message.Location = new Point(60, 34);
        message.Margin = new Padding(0);
        message.Name = "message";
        message.Size = new Size(92, 19);
        message.TabIndex = 1;
        message.LinkClicked += message_LinkClicked;
        // 
        // icon
        // 
        icon.Location = new Point(12, 28);
        icon.Margin = new Padding(0);
        icon.Name = "icon";
        icon.Size = new Size(32, 32);
        icon.SizeMode = PictureBoxSizeMode.StretchImage;
        icon.TabIndex = 2;
        icon.TabStop = false;
        // 
        // btnOK
        // 
        btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnOK.Location = new Point(72, 8);
        btnOK.Name = "btnOK";
        btnOK.Size = new Size(75, 23);
        btnOK.TabIndex = 0;
        btnOK.Text = "OK";
        btnOK.UseVisualStyleBackColor = true;
        btnOK.Click += btnOK_Click;
        // 
        // ErrorMessageBox
        // 
        AcceptButton = btnOK;
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(159, 124);
        Controls.Add(splitContainer1);
        Font = new Font("MS UI Gothic", 9F, FontStyle.Regular, GraphicsUnit.Point);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ErrorMessageBox";
        ShowIcon = false;
        ShowInTaskbar = false;
        SizeGripStyle = SizeGripStyle.Hide;
        StartPosition = FormStartPosition.CenterParent;
        Text = "MessageBox";
        Shown += ErrorMessageBox_Shown;
        splitContainer1.Panel1.ResumeLayout(false);
        splitContainer1.Panel2.ResumeLayout(false);
        ((ISupportInitialize)splitContainer1).EndInit();
        splitContainer1.ResumeLayout(false);
        ((ISupportInitialize)icon).EndInit();
        ResumeLayout(false);
    }

    #endregion
    private SplitContainer splitContainer1;
    private Button btnOK;
    private LinkLabel message;
    private PictureBox icon;
}
}
