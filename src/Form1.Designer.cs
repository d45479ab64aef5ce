namespace AsignaUbicacion
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelControl;
        private System.Windows.Forms.Label labelCliNom;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnQuitar;
        private System.Windows.Forms.Panel panelMap;
        private Microsoft.Web.WebView2.WinForms.WebView2 webViewMap;
        private System.Windows.Forms.Button DownApp;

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
            this.panelControl = new System.Windows.Forms.Panel();
            this.DownApp = new System.Windows.Forms.Button();
            this.labelCliNom = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnQuitar = new System.Windows.Forms.Button();
            this.panelMap = new System.Windows.Forms.Panel();
            this.webViewMap = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.panelControl.SuspendLayout();
            this.panelMap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webViewMap)).BeginInit();
            this.SuspendLayout();
            // 
            // panelControl
            // 
            this.panelControl.Controls.Add(this.DownApp);
            this.panelControl.Controls.Add(this.labelCliNom);
            this.panelControl.Controls.Add(this.btnSave);
            this.panelControl.Controls.Add(this.btnQuitar);
            this.panelControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl.Location = new System.Drawing.Point(0, 0);
            this.panelControl.Name = "panelControl";
            this.panelControl.Size = new System.Drawing.Size(1089, 50);
            this.panelControl.TabIndex = 1;
            // 
            // DownApp
            // 
            this.DownApp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DownApp.BackgroundImage = global::AsignaUbicacion.Properties.Resources.download;
            this.DownApp.Location = new System.Drawing.Point(1044, 11);
            this.DownApp.Name = "DownApp";
            this.DownApp.Size = new System.Drawing.Size(30, 30);
            this.DownApp.TabIndex = 3;
            this.DownApp.UseVisualStyleBackColor = true;
            // 
            // labelCliNom
            // 
            this.labelCliNom.AutoSize = true;
            this.labelCliNom.Font = new System.Drawing.Font("Arial Narrow", 14.25F, System.Drawing.FontStyle.Bold);
            this.labelCliNom.Location = new System.Drawing.Point(12, 15);
            this.labelCliNom.Name = "labelCliNom";
            this.labelCliNom.Size = new System.Drawing.Size(0, 23);
            this.labelCliNom.TabIndex = 0;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(897, 15);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(130, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Guardar Ubicación";
            // 
            // btnQuitar
            // 
            this.btnQuitar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnQuitar.Location = new System.Drawing.Point(759, 15);
            this.btnQuitar.Name = "btnQuitar";
            this.btnQuitar.Size = new System.Drawing.Size(130, 23);
            this.btnQuitar.TabIndex = 2;
            this.btnQuitar.Text = "Quitar Ubicación";
            // 
            // panelMap
            // 
            this.panelMap.Controls.Add(this.webViewMap);
            this.panelMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMap.Location = new System.Drawing.Point(0, 50);
            this.panelMap.Name = "panelMap";
            this.panelMap.Size = new System.Drawing.Size(1089, 646);
            this.panelMap.TabIndex = 0;
            // 
            // webViewMap
            // 
            this.webViewMap.AllowExternalDrop = true;
            this.webViewMap.CreationProperties = null;
            this.webViewMap.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webViewMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webViewMap.Location = new System.Drawing.Point(0, 0);
            this.webViewMap.Name = "webViewMap";
            this.webViewMap.Size = new System.Drawing.Size(1089, 646);
            this.webViewMap.TabIndex = 0;
            this.webViewMap.ZoomFactor = 1D;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1089, 696);
            this.Controls.Add(this.panelMap);
            this.Controls.Add(this.panelControl);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Asigna Ubicación";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.panelControl.ResumeLayout(false);
            this.panelControl.PerformLayout();
            this.panelMap.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.webViewMap)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
