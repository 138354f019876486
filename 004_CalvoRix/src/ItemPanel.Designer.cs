public sealed class ItemPanel : global::System.Windows.Forms.UserControl {
    public FileItem Model;
    public global::System.Windows.Forms.ProgressBar Progress;
    public global::System.Windows.Forms.Label TitleLabel;
    public global::System.Windows.Forms.Label DetailLabel;
    private global::System.Windows.Forms.Panel separatorPanel;
    public global::System.Windows.Forms.PictureBox Icon;
    private global::System.ComponentModel.IContainer components = null;
    public ItemPanel() {
        InitializeComponent();
    }
    public ItemPanel(FileItem item) : this() {
        this.Model = item;
        this.TitleLabel.Text = item.Title;
        this.Name = "Progress_" + item.FileName.Replace(".", string.Empty);
        this.DetailLabel.Text = string.Empty;
        this.Progress.Style = item.ProgressStyle;
        this.Progress.Visible = false;
    }
    protected override void Dispose(bool disposing) {
        if (disposing && (this.components != null)) {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
    private void InitializeComponent() {
        this.Progress = new global::System.Windows.Forms.ProgressBar();
        this.TitleLabel = new global::System.Windows.Forms.Label();
        this.DetailLabel = new global::System.Windows.Forms.Label();
        this.separatorPanel = new global::System.Windows.Forms.Panel();
        this.Icon = new global::System.Windows.Forms.PictureBox();
        ((global::System.ComponentModel.ISupportInitialize)(this.Icon)).BeginInit();
        this.SuspendLayout();
        this.Progress.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Right)));
        this.Progress.Location = new global::System.Drawing.Point(268, 3);
        this.Progress.MarqueeAnimationSpeed = 180;
        this.Progress.Name = "pbProgress";
        this.Progress.Size = new global::System.Drawing.Size(229, 13);
        this.Progress.TabIndex = 4;
        this.TitleLabel.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left) | global::System.Windows.Forms.AnchorStyles.Right)));
        this.TitleLabel.AutoEllipsis = true;
        this.TitleLabel.Location = new global::System.Drawing.Point(35, 2);
        this.TitleLabel.Name = "lblFileName";
        this.TitleLabel.Size = new global::System.Drawing.Size(224, 14);
        this.TitleLabel.TabIndex = 3;
        this.TitleLabel.Text = "Please Wait ...";
        this.DetailLabel.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Left) | global::System.Windows.Forms.AnchorStyles.Right)));
        this.DetailLabel.AutoEllipsis = true;
        this.DetailLabel.Location = new global::System.Drawing.Point(35, 20);
        this.DetailLabel.Name = "lblDownloadProgress";
        this.DetailLabel.Size = new global::System.Drawing.Size(462, 18);
        this.DetailLabel.TabIndex = 5;
        this.DetailLabel.Text = "Please Wait ...";
        this.separatorPanel.Anchor = ((global::System.Windows.Forms.AnchorStyles)(((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left) | global::System.Windows.Forms.AnchorStyles.Right)));
        this.separatorPanel.BackColor = global::System.Drawing.Color.DarkGray;
        this.separatorPanel.Location = new global::System.Drawing.Point(0, 38);
        this.separatorPanel.Name = "pnlHorizontalLine";
        this.separatorPanel.Size = new global::System.Drawing.Size(499, 1);
        this.separatorPanel.TabIndex = 6;
        this.Icon.Location = new global::System.Drawing.Point(5, 2);
        this.Icon.Name = "pxProgress";
        this.Icon.Size = new global::System.Drawing.Size(25, 24);
        this.Icon.TabIndex = 7;
        this.Icon.TabStop = false;
        this.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.Icon);
        this.Controls.Add(this.Progress);
        this.Controls.Add(this.separatorPanel);
        this.Controls.Add(this.DetailLabel);
        this.Controls.Add(this.TitleLabel);
        this.Name = "CbsFileProgressForm";
        this.Size = new global::System.Drawing.Size(500, 40);
        ((global::System.ComponentModel.ISupportInitialize)(this.Icon)).EndInit();
        this.ResumeLayout(false);
    }
}
