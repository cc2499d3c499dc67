namespace zallaFenGUI
{
	partial class X86toXR_MainForm
	{
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code

		// ==========================================================================================
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//==========================================================================================
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(X86toXR_MainForm));
			this.html01 = new System.Windows.Forms.WebBrowser();
			this.btnImport = new System.Windows.Forms.Button();
			this.btnExport = new System.Windows.Forms.Button();
			this.btnSettings = new System.Windows.Forms.Button();
			this.btnX89B = new System.Windows.Forms.Button();
			this.btnPosList = new System.Windows.Forms.Button();
			this.btnMessages = new System.Windows.Forms.Button();
			this.btnSaveSettings = new System.Windows.Forms.Button();
			this.btnSaveMessages = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// html01
			// 
			this.html01.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this.html01.Location = new System.Drawing.Point(9, 10);
			this.html01.Margin = new System.Windows.Forms.Padding(2);
			this.html01.MinimumSize = new System.Drawing.Size(15, 16);
			this.html01.Name = "html01";
			this.html01.Size = new System.Drawing.Size(983, 377);
			this.html01.TabIndex = 10;
			// 
			// btnImport
			// 
			this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnImport.Location = new System.Drawing.Point(818, 404);
			this.btnImport.Margin = new System.Windows.Forms.Padding(2);
			this.btnImport.Name = "btnImport";
			this.btnImport.Size = new System.Drawing.Size(85, 20);
			this.btnImport.TabIndex = 60;
			this.btnImport.Text = "GAEB Import";
			this.btnImport.UseVisualStyleBackColor = true;
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// btnExport
			// 
			this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnExport.Enabled = false;
			this.btnExport.Location = new System.Drawing.Point(907, 404);
			this.btnExport.Margin = new System.Windows.Forms.Padding(2);
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new System.Drawing.Size(85, 20);
			this.btnExport.TabIndex = 80;
			this.btnExport.Text = "XRechnung";
			this.btnExport.UseVisualStyleBackColor = true;
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// btnSettings
			// 
			this.btnSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSettings.Location = new System.Drawing.Point(640, 402);
			this.btnSettings.Margin = new System.Windows.Forms.Padding(2);
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new System.Drawing.Size(85, 20);
			this.btnSettings.TabIndex = 20;
			this.btnSettings.Text = "Einstellungen";
			this.btnSettings.UseVisualStyleBackColor = true;
			this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
			// 
			// btnX89B
			// 
			this.btnX89B.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnX89B.Enabled = false;
			this.btnX89B.Location = new System.Drawing.Point(818, 428);
			this.btnX89B.Margin = new System.Windows.Forms.Padding(2);
			this.btnX89B.Name = "btnX89B";
			this.btnX89B.Size = new System.Drawing.Size(85, 20);
			this.btnX89B.TabIndex = 70;
			this.btnX89B.Text = "X89B";
			this.btnX89B.UseVisualStyleBackColor = true;
			this.btnX89B.Click += new System.EventHandler(this.btnX89B_Click);
			// 
			// btnPosList
			// 
			this.btnPosList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnPosList.Enabled = false;
			this.btnPosList.Location = new System.Drawing.Point(907, 429);
			this.btnPosList.Margin = new System.Windows.Forms.Padding(2);
			this.btnPosList.Name = "btnPosList";
			this.btnPosList.Size = new System.Drawing.Size(85, 20);
			this.btnPosList.TabIndex = 90;
			this.btnPosList.Text = "Pos.-Liste";
			this.btnPosList.UseVisualStyleBackColor = true;
			this.btnPosList.Click += new System.EventHandler(this.btnPosList_Click);
			// 
			// btnMessages
			// 
			this.btnMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMessages.Location = new System.Drawing.Point(729, 403);
			this.btnMessages.Margin = new System.Windows.Forms.Padding(2);
			this.btnMessages.Name = "btnMessages";
			this.btnMessages.Size = new System.Drawing.Size(85, 20);
			this.btnMessages.TabIndex = 40;
			this.btnMessages.Text = "Meldungen";
			this.btnMessages.UseVisualStyleBackColor = true;
			this.btnMessages.Click += new System.EventHandler(this.btnMessages_Click);
			// 
			// btnSaveSettings
			// 
			this.btnSaveSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSaveSettings.Location = new System.Drawing.Point(640, 428);
			this.btnSaveSettings.Margin = new System.Windows.Forms.Padding(2);
			this.btnSaveSettings.Name = "btnSaveSettings";
			this.btnSaveSettings.Size = new System.Drawing.Size(85, 20);
			this.btnSaveSettings.TabIndex = 30;
			this.btnSaveSettings.Text = "E. speichern";
			this.btnSaveSettings.UseVisualStyleBackColor = true;
			this.btnSaveSettings.Click += new System.EventHandler(this.btnSaveSettings_Click);
			// 
			// btnSaveMessages
			// 
			this.btnSaveMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSaveMessages.Enabled = false;
			this.btnSaveMessages.Location = new System.Drawing.Point(729, 428);
			this.btnSaveMessages.Margin = new System.Windows.Forms.Padding(2);
			this.btnSaveMessages.Name = "btnSaveMessages";
			this.btnSaveMessages.Size = new System.Drawing.Size(85, 20);
			this.btnSaveMessages.TabIndex = 50;
			this.btnSaveMessages.Text = "M. speichern";
			this.btnSaveMessages.UseVisualStyleBackColor = true;
			// 
			// X86toXR_MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1002, 464);
			this.Controls.Add(this.btnSaveMessages);
			this.Controls.Add(this.btnSaveSettings);
			this.Controls.Add(this.btnMessages);
			this.Controls.Add(this.btnPosList);
			this.Controls.Add(this.btnX89B);
			this.Controls.Add(this.btnSettings);
			this.Controls.Add(this.btnExport);
			this.Controls.Add(this.btnImport);
			this.Controls.Add(this.html01);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(2);
			this.MinimumSize = new System.Drawing.Size(386, 383);
			this.Name = "X86toXR_MainForm";
			this.Text = "XRechnung aus GAEB erstellen";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.X86toXR_MainForm_FormClosing);
			this.Shown += new System.EventHandler(this.X86toXR_MainForm_Shown);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.WebBrowser html01;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.Button btnSettings;
		private System.Windows.Forms.Button btnX89B;
		private System.Windows.Forms.Button btnPosList;
		private System.Windows.Forms.Button btnMessages;
		private System.Windows.Forms.Button btnSaveSettings;
		private System.Windows.Forms.Button btnSaveMessages;
	}
}
