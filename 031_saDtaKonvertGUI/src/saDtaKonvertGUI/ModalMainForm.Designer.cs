namespace saDtaKonvertGUI
{
	partial class ModalMainForm
	{

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModalMainForm));
			this.checkBox_HinweisOZ = new System.Windows.Forms.CheckBox();
			this.button_Import = new System.Windows.Forms.Button();
			this.button_Export = new System.Windows.Forms.Button();
			this.textBox_Messages = new System.Windows.Forms.TextBox();
			this.checkBox_Images = new System.Windows.Forms.CheckBox();
			this.checkBox_NurTest = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// checkBox_HinweisOZ
			this.checkBox_HinweisOZ.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBox_HinweisOZ.AutoSize = true;
			this.checkBox_HinweisOZ.Location = new System.Drawing.Point(390, 349);
			this.checkBox_HinweisOZ.Name = "checkBox_HinweisOZ";
			this.checkBox_HinweisOZ.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.checkBox_HinweisOZ.Size = new System.Drawing.Size(346, 17);
			this.checkBox_HinweisOZ.TabIndex = 1;
			this.checkBox_HinweisOZ.Text = "OZ-Attribut für Hinweise aus Önorm-Grundtextelementen ausgeben  ";
			this.checkBox_HinweisOZ.UseVisualStyleBackColor = true;
			// button_Import
			this.button_Import.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Import.Location = new System.Drawing.Point(206, 383);
			this.button_Import.Name = "button_Import";
			this.button_Import.Size = new System.Drawing.Size(262, 23);
			this.button_Import.TabIndex = 2;
			this.button_Import.Text = "Leistungsverzeichnis einlesen";
			this.button_Import.UseVisualStyleBackColor = true;
			this.button_Import.Click += new System.EventHandler(this.button_Import_Click);
			// button_Export
			this.button_Export.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_Export.Location = new System.Drawing.Point(474, 383);
			this.button_Export.Name = "button_Export";
			this.button_Export.Size = new System.Drawing.Size(262, 23);
			this.button_Export.TabIndex = 3;
			this.button_Export.Text = "GAEB-2000 ausgeben";
			this.button_Export.UseVisualStyleBackColor = true;
			this.button_Export.Click += new System.EventHandler(this.button_Export_Click);
			// textBox_Messages
			this.textBox_Messages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_Messages.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBox_Messages.Location = new System.Drawing.Point(12, 12);
			this.textBox_Messages.Multiline = true;
			this.textBox_Messages.Name = "textBox_Messages";
			this.textBox_Messages.ReadOnly = true;
			this.textBox_Messages.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox_Messages.Size = new System.Drawing.Size(724, 273);
			this.textBox_Messages.TabIndex = 4;
			// checkBox_Images
			this.checkBox_Images.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBox_Images.AutoSize = true;
			this.checkBox_Images.Location = new System.Drawing.Point(515, 326);
			this.checkBox_Images.Name = "checkBox_Images";
			this.checkBox_Images.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.checkBox_Images.Size = new System.Drawing.Size(221, 17);
			this.checkBox_Images.TabIndex = 5;
			this.checkBox_Images.Text = "Image Inhalte aus GAEB XML übertragen";
			this.checkBox_Images.UseVisualStyleBackColor = true;
			// checkBox_NurTest
			this.checkBox_NurTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBox_NurTest.AutoSize = true;
			this.checkBox_NurTest.Location = new System.Drawing.Point(482, 303);
			this.checkBox_NurTest.Name = "checkBox_NurTest";
			this.checkBox_NurTest.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.checkBox_NurTest.Size = new System.Drawing.Size(254, 17);
			this.checkBox_NurTest.TabIndex = 6;
			this.checkBox_NurTest.Text = "Keine Datei erzeugen, nur Meldungen anzeigen ";
			this.checkBox_NurTest.UseVisualStyleBackColor = true;
			// ModalMainForm
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(748, 418);
			this.Controls.Add(this.checkBox_NurTest);
			this.Controls.Add(this.checkBox_Images);
			this.Controls.Add(this.textBox_Messages);
			this.Controls.Add(this.button_Export);
			this.Controls.Add(this.button_Import);
			this.Controls.Add(this.checkBox_HinweisOZ);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ModalMainForm";
			this.Text = "LV Konvertierung";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.CheckBox checkBox_HinweisOZ;
		private System.Windows.Forms.Button button_Import;
		private System.Windows.Forms.Button button_Export;
		private System.Windows.Forms.TextBox textBox_Messages;
		private System.Windows.Forms.CheckBox checkBox_Images;
		private System.Windows.Forms.CheckBox checkBox_NurTest;

	}
}
