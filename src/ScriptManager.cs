using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AsignaUbicacion
{
    /// <summary>
    /// Exposed to the WebView2 page as a host object; the page calls these methods with the
    /// coordinates of the point the user picked.
    /// </summary>
    [ComVisible(true)]
    public class ScriptManager
    {
        private readonly Form1 _form;
        public ScriptManager(Form1 form) => _form = form;

        // Se invoca cuando se hace clic en el mapa y se debe actualizar el marcador de selección.
        public void ReportCoordinates(double lat, double lng)
            => _form.OnCoordinatesSelected(lat, lng);

        // Permite al JS notificar un nuevo punto clickeado.
        public void ReportPoint(string name, double lat, double lng)
            => _form.OnPointSelected(name, lat, lng);
    }
}
