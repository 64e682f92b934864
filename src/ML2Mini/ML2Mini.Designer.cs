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
            this.EcuTypeComboBox = new System.Windows.Forms.ComboBox();
            this.ConnectButton = new System.Windows.Forms.Button();
            this.ReadButton = new System.Windows.Forms.Button();
            this.WriteButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.statusLabel = new System.Windows.Forms.Label();
            this.stepLabel = new System.Windows.Forms.Label();
            this.ElapsedTimeLabel = new System.Windows.Forms.Label();
            this.TopMostCheckBox = new System.Windows.Forms.CheckBox();
            this.ServiceLinkLabel = new System.Windows.Forms.LinkLabel();
            this.BrowserLinkLabel = new System.Windows.Forms.LinkLabel();
            this.messageLabel = new System.Windows.Forms.Label();
            this.PreviewBrowser = new System.Windows.Forms.WebBrowser();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // EcuTypeComboBox
            // 
            this.EcuTypeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.EcuTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.EcuTypeComboBox.FormattingEnabled = true;
            this.EcuTypeComboBox.Location = new System.Drawing.Point(12, 12);
            this.EcuTypeComboBox.Name = "EcuTypeComboBox";
            this.EcuTypeComboBox.Size = new System.Drawing.Size(260, 21);
            this.EcuTypeComboBox.TabIndex = 0;
            this.EcuTypeComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ComboBoxDrawItem);
            this.EcuTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.RefreshFunctionButtons);
            this.EcuTypeComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ComboBoxKeyPress);
            this.EcuTypeComboBox.DropDownClosed += new System.EventHandler(this.InvokeOnFormThread);
            // 
            // ConnectButton
            // 
            this.ConnectButton.Location = new System.Drawing.Point(12, 39);
            this.ConnectButton.Name = "ConnectButton";
            this.ConnectButton.Size = new System.Drawing.Size(96, 23);
            this.ConnectButton.TabIndex = 1;
            this.ConnectButton.Text = "Подключиться";
            this.ConnectButton.UseVisualStyleBackColor = true;
            this.ConnectButton.Click += new System.EventHandler(this.ConnectButtonClick);
            // 
            // ReadButton
            // 
            this.ReadButton.Location = new System.Drawing.Point(114, 39);
            this.ReadButton.Name = "ReadButton";
            this.ReadButton.Size = new System.Drawing.Size(76, 23);
            this.ReadButton.TabIndex = 2;
            this.ReadButton.Text = "Чтение";
            this.ReadButton.UseVisualStyleBackColor = true;
            this.ReadButton.Click += new System.EventHandler(this.OnReadClick);
            // 
            // WriteButton
            // 
            this.WriteButton.Location = new System.Drawing.Point(196, 39);
            this.WriteButton.Name = "WriteButton";
            this.WriteButton.Size = new System.Drawing.Size(76, 23);
            this.WriteButton.TabIndex = 3;
            this.WriteButton.Text = "Запись";
            this.WriteButton.UseVisualStyleBackColor = true;
            this.WriteButton.Click += new System.EventHandler(this.OnWriteClick);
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
            // stepLabel
            // 
            this.stepLabel.AutoSize = true;
            this.stepLabel.Location = new System.Drawing.Point(170, 84);
            this.stepLabel.Name = "stepLabel";
            // 
            // ElapsedTimeLabel
            // 
            this.ElapsedTimeLabel.AutoSize = true;
            this.ElapsedTimeLabel.Location = new System.Drawing.Point(220, 84);
            this.ElapsedTimeLabel.Name = "ElapsedTimeLabel";
            // 
            // TopMostCheckBox
            // 
            this.TopMostCheckBox.AutoSize = true;
            this.TopMostCheckBox.Location = new System.Drawing.Point(12, 102);
            this.TopMostCheckBox.Name = "TopMostCheckBox";
            this.TopMostCheckBox.TabIndex = 5;
            this.TopMostCheckBox.Text = "Поверх окон";
            this.TopMostCheckBox.UseVisualStyleBackColor = true;
            this.TopMostCheckBox.CheckedChanged += new System.EventHandler(this.CheckBoxCheckedChanged);
            // 
            // ServiceLinkLabel
            // 
            this.ServiceLinkLabel.AutoSize = true;
            this.ServiceLinkLabel.Location = new System.Drawing.Point(130, 104);
            this.ServiceLinkLabel.Name = "ServiceLinkLabel";
            this.ServiceLinkLabel.TabIndex = 6;
            this.ServiceLinkLabel.TabStop = true;
            this.ServiceLinkLabel.Text = "Сервис";
            this.ServiceLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ServiceLinkClicked);
            // 
            // BrowserLinkLabel
            // 
            this.BrowserLinkLabel.AutoSize = true;
            this.BrowserLinkLabel.Location = new System.Drawing.Point(190, 104);
            this.BrowserLinkLabel.Name = "BrowserLinkLabel";
            this.BrowserLinkLabel.TabIndex = 7;
            this.BrowserLinkLabel.TabStop = true;
            this.BrowserLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.BrowserLinkClicked);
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
            this.Controls.Add(this.EcuTypeComboBox);
            this.Controls.Add(this.ConnectButton);
            this.Controls.Add(this.ReadButton);
            this.Controls.Add(this.WriteButton);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.stepLabel);
            this.Controls.Add(this.ElapsedTimeLabel);
            this.Controls.Add(this.TopMostCheckBox);
            this.Controls.Add(this.ServiceLinkLabel);
            this.Controls.Add(this.BrowserLinkLabel);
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
