namespace EVREDOR.COM.PL.Views {
  partial class WinFormDialogHost {
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WinFormDialogHost));
      this.Host1 = new System.Windows.Forms.Integration.ElementHost();
      this.SuspendLayout();
      // 
      // Host1
      // 
      this.Host1.AutoSize = true;
      this.Host1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Host1.Location = new System.Drawing.Point(0, 0);
      this.Host1.Name = "Host1";
      this.Host1.Size = new System.Drawing.Size(632, 253);
      this.Host1.TabIndex = 0;
      this.Host1.TabStop = false;
      this.Host1.Text = "Host1";
      this.Host1.Child = null;
      // 
      // WinFormDialogHost
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.ClientSize = new System.Drawing.Size(632, 253);
      this.Controls.Add(this.Host1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(400, 300);
      this.Name = "WinFormDialogHost";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WindowIsClosing);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    public System.Windows.Forms.Integration.ElementHost Host1;
  }
}
