// Sustituto (stand-in) del control WebView2 de Microsoft.Web.WebView2.WinForms, solo para
// compilar y ejecutar fuera de Windows (Mono no puede pintar el control real). No es un
// navegador: no ejecuta scripts; muestra como texto la dirección o página que tiene y el
// último mensaje que se le envió. En Windows se usa el paquete real.
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        public CoreWebView2 CoreWebView2 { get; private set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public bool AllowExternalDrop { get; set; }
        public Color DefaultBackgroundColor { get => BackColor; set => BackColor = value; }
        public double ZoomFactor { get; set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 == null)
                CoreWebView2 = new CoreWebView2(this);
            return Task.CompletedTask;
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.WordBreak | TextFormatFlags.Left | TextFormatFlags.Top);
        }
    }
}
