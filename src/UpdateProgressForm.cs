/*
 * Shows a small fixed dialog with a title, a status line, a progress bar, a percentage label and a
 * cancel button. SetStatus may be called from any thread, because it posts itself to the UI thread
 * when needed. Cancelling only sets IsCancelled and changes the status text. The code doing the
 * work must poll that flag to stop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AsignaUbicacion
{
     public class UpdateProgressForm : Form
     {
          public bool IsCancelled { get; private set; } = false;

          public UpdateProgressForm()
          {
               InitializeComponent();
          }

          /// <summary>
          /// A negative percent, the default, switches to an indefinite marquee and clears the
          /// label. Otherwise the bar value is clamped to 0–100 while the label shows the raw
          /// number, so 150 fills the bar and shows "150%".
          /// </summary>
          public void SetStatus(string message, int percent = -1)
          {
               if (this.InvokeRequired)
               {
                    // BeginInvoke returns without waiting, and the call runs again on the UI
                    // thread, where InvokeRequired is false.
                    this.BeginInvoke(new Action(() => SetStatus(message, percent)));
                    return;
               }
               lblStatus.Text = message;
               if (percent >= 0)
               {
                    progressBar.Style = ProgressBarStyle.Continuous;
                    progressBar.Value = Math.Max(0, Math.Min(100, percent));
                    lblPercent.Text = percent.ToString() + "%";
               }
               else
               {
                    progressBar.Style = ProgressBarStyle.Marquee;
                    lblPercent.Text = "";
               }
          }

          private void btnCancel_Click(object sender, EventArgs e)
          {
               // The button is disabled so cancel takes effect once. A later SetStatus call still
               // replaces "Cancelando...".
               IsCancelled = true;
               btnCancel.Enabled = false;
               lblStatus.Text = "Cancelando...";
          }

          #region Windows Form Designer generated code

          private System.ComponentModel.IContainer components = null;
          private Label lblTitle;
          private Label lblStatus;
          private ProgressBar progressBar;
          private Button btnCancel;
          private Label lblPercent;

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
               this.lblTitle = new System.Windows.Forms.Label();
               this.lblStatus = new System.Windows.Forms.Label();
               this.progressBar = new System.Windows.Forms.ProgressBar();
               this.btnCancel = new System.Windows.Forms.Button();
               this.lblPercent = new System.Windows.Forms.Label();
               this.SuspendLayout();

               this.lblTitle.AutoSize = true;
               this.lblTitle.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold);
               this.lblTitle.Location = new System.Drawing.Point(12, 9);
               this.lblTitle.Name = "lblTitle";
               this.lblTitle.Size = new System.Drawing.Size(200, 20);
               this.lblTitle.Text = "Actualizando aplicación...";

               this.lblStatus.AutoEllipsis = true;
               this.lblStatus.Location = new System.Drawing.Point(12, 40);
               this.lblStatus.Name = "lblStatus";
               this.lblStatus.Size = new System.Drawing.Size(420, 20);
               this.lblStatus.Text = "Preparando...";

               this.progressBar.Location = new System.Drawing.Point(16, 70);
               this.progressBar.Name = "progressBar";
               this.progressBar.Size = new System.Drawing.Size(380, 22);
               this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;

               this.lblPercent.AutoSize = true;
               this.lblPercent.Location = new System.Drawing.Point(402, 74);
               this.lblPercent.Name = "lblPercent";
               this.lblPercent.Size = new System.Drawing.Size(0, 15);

               this.btnCancel.Location = new System.Drawing.Point(325, 105);
               this.btnCancel.Name = "btnCancel";
               this.btnCancel.Size = new System.Drawing.Size(90, 27);
               this.btnCancel.Text = "Cancelar";
               this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

               //
               // UpdateProgressForm
               //
               this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
               this.ClientSize = new System.Drawing.Size(430, 144);
               this.Controls.Add(this.lblPercent);
               this.Controls.Add(this.btnCancel);
               this.Controls.Add(this.progressBar);
               this.Controls.Add(this.lblStatus);
               this.Controls.Add(this.lblTitle);
               this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
               this.MaximizeBox = false;
               this.MinimizeBox = false;
               this.Name = "UpdateProgressForm";
               this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
               this.Text = "Actualización";
               this.ResumeLayout(false);
               this.PerformLayout();
          }

          #endregion
     }
}
