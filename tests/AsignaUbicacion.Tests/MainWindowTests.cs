using System;
using System.Globalization;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace AsignaUbicacion.Tests
{
    /// <summary>Form1 as Program.Main runs it, with a local server standing in for the internet.</summary>
    public class MainWindowTests
    {
        public MainWindowTests() => Db.Reset();

        /// <summary>Runs the window; once the map page has its payload, step acts as the user.</summary>
        private static string[] Run(string modo, int cliId, string suc, string modulo = "CLI", string lote = "",
                                    Action<Form1> step = null)
        {
            // An empty body is enough: the server only has to answer.
            using (new LocalHttp(new byte[0]))
                return Ui.RunForm(() => new Form1(modulo, modo, "EMP1", cliId, suc, lote), "Yes", step).ToArray();
        }

        [Fact]
        public void View_PostsTheLoadedPointsToTheMapPage_WithoutMarking()
        {
            string shown = null, source = null;
            // Viewing mode with customer 0; the payload must carry three points.
            Run("DSP", 0, "", step: f =>
            {
                shown = Ui.MapText(f);
                source = Ui.Field<WebView2>(f, "webViewMap").CoreWebView2.Source;
                f.Close();
            });

            Assert.Equal("https://appassets/index.html", source);
            var payload = JObject.Parse(shown.Substring(shown.IndexOf('{')));
            Assert.False((bool)payload["allowMarking"]);
            Assert.Equal(3, ((JArray)payload["points"]).Count);
            // The stored text -57.6470 arrives as the number -57.647.
            Assert.Contains(payload["points"], p => (string)p["name"] == "Ferretería Central"
                                                    && (double)p["lat"] == -25.2865 && (double)p["lng"] == -57.647);
        }

        /// <summary>
        /// Calls the host object as the page's click listener would, then saves; BuildHtml's
        /// marking page calls ReportCoordinates the same way.
        /// </summary>
        private static Action<Form1> Pick(double lat, double lng) => f =>
        {
            new ScriptManager(f).ReportCoordinates(lat, lng);
            Ui.Click(f, "btnSave");
        };

        /// <summary>
        /// Two rows, latitude then longitude, so Db.Query gives 'lat|lon'; each placeholder takes
        /// the customer id.
        /// </summary>
        private const string CustomerOnePoint =
            "SELECT CliPosicionMapLat FROM CLIENTE WHERE CliId = ? UNION ALL SELECT CliPosicionMapLon FROM CLIENTE WHERE CliId = ?";

        [Fact]
        public void CustomerPoint_IsSavedAsInvariantText_AndRemoved()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // es-PY writes decimals with a comma, yet the saved text must use a point.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-PY");
            try
            {
                var saved = Run("UPD", 1, "", step: Pick(-25.30125, -57.61));
                Assert.Equal(new[] { "Confirmar guardado: ¿Desea guardar la ubicación?", "Éxito: Ubicación guardada exitosamente." }, saved);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal("-25.30125|-57.61", Db.Query(CustomerOnePoint, 1, 1));

            var removed = Run("UPD", 1, "", step: f => Ui.Click(f, "btnQuitar"));
            Assert.Equal("Confirmar eliminación: ¿Desea quitar la ubicación?", removed[0]);
            // Both columns are empty after removal.
            Assert.Equal("|", Db.Query(CustomerOnePoint, 1, 1));
        }

        [Fact]
        public void BranchPoint_IsSavedToThatBranch()
        {
            Run("UPD", 2, "02", step: f =>
            {
                new ScriptManager(f).ReportPoint("Depósito", -25.1, -57.2);
                Ui.Click(f, "btnSave");
            });

            // Branch 01 keeps its point, 02 gets the new one and 03 reads empty, so only the named
            // branch is written.
            Assert.Equal("-25.2637 -57.5759|-25.1 -57.2|", Db.Query(
                "SELECT SucCliLatitudMaps || ' ' || SucCliLongitudMaps FROM SUCCLI WHERE SucCliId = ? ORDER BY SucCliSuc", 2));
        }

        [Fact]
        public void ParcelPoint_IsSavedToTheParcelAndItsLots_AndRemoved()
        {
            var saved = Run("UPD", 0, "", "INM", "F001", step: Pick(-25.5, -57.25));
            Assert.Equal("Éxito: Ubicación guardada exitosamente.", saved[1]);
            // The parcel and two lots carry the point; the other lot stays empty.
            Assert.Equal("-25.5,-57.25|-25.5,-57.25|-25.5,-57.25|", Db.Query(
                "SELECT FracGeoData FROM FRACCION WHERE FracId = ? UNION ALL SELECT LoteGeoData FROM LOTE ORDER BY 1 DESC", "F001"));

            var removed = Run("UPD", 0, "", "INM", "F001", step: f => Ui.Click(f, "btnQuitar"));
            Assert.Equal("Éxito: Ubicación eliminada.", removed[1]);
            Assert.Equal("|||", Db.Query(
                "SELECT FracGeoData FROM FRACCION WHERE FracId = ? UNION ALL SELECT LoteGeoData FROM LOTE", "F001"));
        }

        [Theory]
        [InlineData("UPD", 1, true, "Atención: No hay marcador seleccionado.")]
        [InlineData("UPD", 1, false, "Error de conexión: No hay conexión a Internet. Verifique.")]
        [InlineData("DSP", 3, true, "Atención: Sin Marcas registradas.")]
        public void SaveWithoutPoint_NoInternet_NoPoints_SayWhy_AndWriteNothing(string modo, int cliId, bool internet, string message)
        {
            var proxy = WebRequest.DefaultWebProxy;
            string[] messages;
            try
            {
                if (internet)
                    messages = Run(modo, cliId, "", step: f => { Ui.Click(f, "btnSave"); f.Close(); });
                else
                {
                    // No server here: the proxy points at a loopback port where the test expects
                    // the connection check to fail. The window must then end by itself, since no
                    // step is given.
                    WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9/");
                    messages = Ui.RunForm(() => new Form1("CLI", modo, "EMP1", cliId, "", "")).ToArray();
                }
            }
            finally { WebRequest.DefaultWebProxy = proxy; }

            Assert.Equal(new[] { message }, messages);
            // In every case customer 1 keeps its sample point, so nothing was written.
            Assert.Equal("-25.2865|-57.6470", Db.Query(CustomerOnePoint, 1, 1));
        }

        [Fact]
        public void BuildHtml_WritesInvariantDecimalsAndEscapedNames_AndListensForClicksOnlyWhenMarking()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-PY");
            try
            {
                var points = new[] { ("O'Brien <Sur>", -25.5, -57.25) };
                var marking = MapHtmlBuilder.BuildHtml(points, "KEY", true);
                var viewing = MapHtmlBuilder.BuildHtml(points, "KEY", false);

                // The quote and angle brackets are escaped and the decimals keep a point under
                // es-PY.
                Assert.Contains("const positions = [{ name:'O\\'Brien \\u003cSur\\u003e',lat:-25.5,lng:-57.25}];", marking);
                Assert.Contains("ReportCoordinates(loc.lat(), loc.lng())", marking);
                Assert.DoesNotContain("ReportCoordinates", viewing);
                Assert.Contains("js?key=KEY", viewing);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
