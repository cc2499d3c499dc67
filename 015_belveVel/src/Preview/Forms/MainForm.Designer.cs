namespace belveVel.Preview.Forms {

  partial class MainForm {

    System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    void InitializeComponent() {
      this.elementHostXps = new System.Windows.Forms.Integration.ElementHost();
      this.buttonPrint = new System.Windows.Forms.Button();
      this.buttonSave = new System.Windows.Forms.Button();
      this.buttonMenu = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // elementHostXps
      // 
      this.elementHostXps.Dock = System.Windows.Forms.DockStyle.Fill;
      this.elementHostXps.Location = new System.Drawing.Point(0, 0);
      this.elementHostXps.Name = "elementHostXps";
      this.elementHostXps.Size = new System.Drawing.Size(770, 506);
      this.elementHostXps.TabIndex = 0;
      this.elementHostXps.Text = "elementHostXps";
      this.elementHostXps.Child = null;
      // 
      // buttonPrint
      // 
      this.buttonPrint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonPrint.Enabled = false;
      this.buttonPrint.Location = new System.Drawing.Point(485, 4);
      this.buttonPrint.Name = "buttonPrint";
      this.buttonPrint.Size = new System.Drawing.Size(82, 25);
      this.buttonPrint.TabIndex = 1;
      this.buttonPrint.Text = "Drucken";
      this.buttonPrint.UseVisualStyleBackColor = true;
      this.buttonPrint.Click += new System.EventHandler(this.buttonPrint_Click);
      // 
      // buttonSave
      // 
      this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonSave.Enabled = false;
      this.buttonSave.Location = new System.Drawing.Point(573, 4);
      this.buttonSave.Name = "buttonSave";
      this.buttonSave.Size = new System.Drawing.Size(82, 25);
      this.buttonSave.TabIndex = 2;
      this.buttonSave.Text = "Speichern";
      this.buttonSave.UseVisualStyleBackColor = true;
      this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
      // 
      // buttonMenu
      // 
      this.buttonMenu.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonMenu.Location = new System.Drawing.Point(661, 4);
      this.buttonMenu.Name = "buttonMenu";
      this.buttonMenu.Size = new System.Drawing.Size(82, 25);
      this.buttonMenu.TabIndex = 3;
      this.buttonMenu.Text = "Extras";
      this.buttonMenu.UseVisualStyleBackColor = true;
      this.buttonMenu.Click += new System.EventHandler(this.buttonMenu_Click);
      // 
      // MainForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(770, 506);
      this.Controls.Add(this.buttonMenu);
      this.Controls.Add(this.buttonSave);
      this.Controls.Add(this.buttonPrint);
      this.Controls.Add(this.elementHostXps);
      this.Name = "MainForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Seitenvorschau";
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
      this.Shown += new System.EventHandler(this.MainForm_Shown);
      this.ResumeLayout(false);
    }

    #endregion

    System.Windows.Forms.Integration.ElementHost elementHostXps;
    System.Windows.Forms.Button buttonPrint;
    System.Windows.Forms.Button buttonSave;
    System.Windows.Forms.Button buttonMenu;
  }
}
