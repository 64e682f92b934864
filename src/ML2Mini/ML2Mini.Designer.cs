namespace ML2Mini
{
    public partial class ML2Mini
    {
        /// <summary>
        /// The compact window is 300 x 165; SetBrowserVisible grows it to 700 x 800 to show the
        /// help pane below the controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.FormatComboBox = new System.Windows.Forms.ComboBox();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.StartButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.statusLabel = new System.Windows.Forms.Label();
            this.infoLabel = new System.Windows.Forms.Label();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.OptionCheckBox = new System.Windows.Forms.CheckBox();
            this.FirstLinkLabel = new System.Windows.Forms.LinkLabel();
            this.SecondLinkLabel = new System.Windows.Forms.LinkLabel();
            this.messageLabel = new System.Windows.Forms.Label();
            this.PreviewBrowser = new System.Windows.Forms.WebBrowser();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // FormatComboBox
            // 
            this.FormatComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.FormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FormatComboBox.FormattingEnabled = true;
            this.FormatComboBox.Location = new System.Drawing.Point(12, 12);
            this.FormatComboBox.Name = "FormatComboBox";
            this.FormatComboBox.Size = new System.Drawing.Size(260, 21);
            this.FormatComboBox.TabIndex = 0;
            this.FormatComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ComboBoxDrawItem);
            this.FormatComboBox.SelectedIndexChanged += new System.EventHandler(this.RefreshFunctionButtons);
            this.FormatComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ComboBoxKeyPress);
            this.FormatComboBox.DropDownClosed += new System.EventHandler(this.InvokeOnFormThread);
            // 
            // BrowseButton
            // 
            this.BrowseButton.Location = new System.Drawing.Point(12, 39);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(96, 23);
            this.BrowseButton.TabIndex = 1;
            this.BrowseButton.Text = "Подключиться";
            this.BrowseButton.UseVisualStyleBackColor = true;
            this.BrowseButton.Click += new System.EventHandler(this.ReadButtonClick);
            // 
            // CancelButton
            // 
            this.CancelButton.Location = new System.Drawing.Point(114, 39);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(76, 23);
            this.CancelButton.TabIndex = 2;
            this.CancelButton.Text = "Чтение";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.OnReadClick);
            // 
            // StartButton
            // 
            this.StartButton.Location = new System.Drawing.Point(196, 39);
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new System.Drawing.Size(76, 23);
            this.StartButton.TabIndex = 3;
            this.StartButton.Text = "Запись";
            this.StartButton.UseVisualStyleBackColor = true;
            this.StartButton.Click += new System.EventHandler(this.OnWriteClick);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 68);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(260, 12);
            this.progressBar.TabIndex = 4;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(12, 84);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Text = "Связь отсутствует";
            // 
            // infoLabel
            // 
            this.infoLabel.AutoSize = true;
            this.infoLabel.Location = new System.Drawing.Point(170, 84);
            this.infoLabel.Name = "infoLabel";
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Location = new System.Drawing.Point(220, 84);
            this.TitleLabel.Name = "TitleLabel";
            // 
            // OptionCheckBox
            // 
            this.OptionCheckBox.AutoSize = true;
            this.OptionCheckBox.Location = new System.Drawing.Point(12, 102);
            this.OptionCheckBox.Name = "OptionCheckBox";
            this.OptionCheckBox.TabIndex = 5;
            this.OptionCheckBox.Text = "Поверх окон";
            this.OptionCheckBox.UseVisualStyleBackColor = true;
            this.OptionCheckBox.CheckedChanged += new System.EventHandler(this.CheckBoxCheckedChanged);
            // 
            // FirstLinkLabel
            // 
            this.FirstLinkLabel.AutoSize = true;
            this.FirstLinkLabel.Location = new System.Drawing.Point(130, 104);
            this.FirstLinkLabel.Name = "FirstLinkLabel";
            this.FirstLinkLabel.TabIndex = 6;
            this.FirstLinkLabel.TabStop = true;
            this.FirstLinkLabel.Text = "Сервис";
            this.FirstLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.StatusLinkClicked);
            // 
            // SecondLinkLabel
            // 
            this.SecondLinkLabel.AutoSize = true;
            this.SecondLinkLabel.Location = new System.Drawing.Point(190, 104);
            this.SecondLinkLabel.Name = "SecondLinkLabel";
            this.SecondLinkLabel.TabIndex = 7;
            this.SecondLinkLabel.TabStop = true;
            this.SecondLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.BrowserLinkClicked);
            // 
            // messageLabel
            // 
            this.messageLabel.AutoSize = true;
            this.messageLabel.Location = new System.Drawing.Point(12, 120);
            this.messageLabel.Name = "messageLabel";
            // 
            // PreviewBrowser
            // 
            this.PreviewBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.PreviewBrowser.Location = new System.Drawing.Point(12, 136);
            this.PreviewBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.PreviewBrowser.Name = "PreviewBrowser";
            this.PreviewBrowser.Size = new System.Drawing.Size(660, 614);
            this.PreviewBrowser.TabIndex = 8;
            this.PreviewBrowser.Visible = false;
            // 
            // RefreshTimer
            // 
            this.RefreshTimer.Interval = 1000;
            this.RefreshTimer.Tick += new System.EventHandler(this.TimerTick);
            // 
            // ML2Mini
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(684, 761);
            this.Controls.Add(this.FormatComboBox);
            this.Controls.Add(this.BrowseButton);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.StartButton);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.TitleLabel);
            this.Controls.Add(this.OptionCheckBox);
            this.Controls.Add(this.FirstLinkLabel);
            this.Controls.Add(this.SecondLinkLabel);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.PreviewBrowser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ML2Mini";
            this.Text = "ML2Mini";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
