using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using privoNix.Properties;

namespace privoNix
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
			Settings.mainForm = this;
            if (Settings.SourceType == Settings_SourceType.unsetup)
            {
				Settings.CurrentStep = new Step011_Unsetup();
            }
            else
            {
				Settings.CurrentStep = new Step001_Welcome();
            }
			UpdateControls();
		}

		/// <summary>
		/// Required designer variable.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
			textBoxStep = new TextBox();
			textBoxInfo = new TextBox();
			buttonChange = new Button();
			buttonPrev = new Button();
			buttonNext = new Button();
			SuspendLayout();
			// 
			// textBoxStep
			// 
			textBoxStep.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			textBoxStep.BorderStyle = BorderStyle.None;
			textBoxStep.Font = new Font("Verdana", 11.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
			textBoxStep.Location = new Point(18, 11);
			textBoxStep.Name = "textBoxStep";
			textBoxStep.ReadOnly = true;
			textBoxStep.Size = new Size(567, 23);
			textBoxStep.TabIndex = 0;
			textBoxStep.TabStop = false;
			textBoxStep.TextAlign = HorizontalAlignment.Center;
			// 
			// textBoxInfo
			// 
			textBoxInfo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			textBoxInfo.BorderStyle = BorderStyle.None;
			textBoxInfo.Font = new Font("Courier New", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
			textBoxInfo.Location = new Point(18, 43);
			textBoxInfo.Multiline = true;
			textBoxInfo.Name = "textBoxInfo";
			textBoxInfo.ReadOnly = true;
			textBoxInfo.ScrollBars = ScrollBars.Both;
			textBoxInfo.Size = new Size(567, 219);
			textBoxInfo.TabIndex = 1;
			textBoxInfo.TabStop = false;
			textBoxInfo.WordWrap = false;
			// 
			// buttonChange
			// 
			buttonChange.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			buttonChange.Location = new Point(18, 278);
			buttonChange.Name = "buttonChange";
			buttonChange.Size = new Size(103, 23);
			buttonChange.TabIndex = 2;
			buttonChange.Text = "Change";
			buttonChange.UseVisualStyleBackColor = true;
			buttonChange.Click += buttonChange_Click;
			// 
			// buttonPrev
			// 
			buttonPrev.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonPrev.Location = new Point(373, 278);
			buttonPrev.Name = "buttonPrev";
			buttonPrev.Size = new Size(103, 23);
			buttonPrev.TabIndex = 3;
			buttonPrev.Text = "Zurück";
			buttonPrev.UseVisualStyleBackColor = true;
			buttonPrev.Click += buttonPrev_Click;
			// 
			// buttonNext
			// 
			buttonNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonNext.Location = new Point(482, 278);
			buttonNext.Name = "buttonNext";
			buttonNext.Size = new Size(103, 23);
			buttonNext.TabIndex = 4;
			buttonNext.Text = "Weiter";
			buttonNext.UseVisualStyleBackColor = true;
			buttonNext.Click += buttonNext_Click;
			// 
			// MainForm
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(597, 313);
			Controls.Add(buttonNext);
			Controls.Add(buttonPrev);
			Controls.Add(buttonChange);
			Controls.Add(textBoxInfo);
			Controls.Add(textBoxStep);
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			Name = "MainForm";
			Text = "Example Installer";
			Shown += MainForm_Shown;
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		private TextBox textBoxStep;
        private TextBox textBoxInfo;
        private Button buttonChange;
        private Button buttonPrev;
        private Button buttonNext;
    }
}
