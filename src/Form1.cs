/*
 * Shows map locations of a client, its branches or a property (lote) inside a WebView2 control
 * and, when opened in UPD mode, lets the user pick one point and store it. The run-time
 * constructor normalizes module and mode, may read the client name through an ODBC file DSN, and
 * fills the shared position list. OnShown checks connectivity, then builds the map from local
 * wwwroot assets plus a JSON message, falling back to a generated HTML string. Selection callbacks
 * set the fields that the save and remove buttons read; CLI data is written by an ODBC UPDATE, INM
 * data through UbicLote.Guardar, and the application then exits. The download button fetches a
 * zip, extracts it and hands a batch script the job of copying it over the install folder and
 * restarting.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;

namespace AsignaUbicacion
{
    public partial class Form1 : Form
    {
        private readonly string EmpId;
        private readonly string Modo;
        private readonly int CliId;
        private readonly string SucCliSuc;
        /// <summary>
        /// Last point reported by the page callbacks; btnQuitar_Click sets both to 0, and
        /// SaveAndClose writes the pair 0,0 as empty strings.
        /// </summary>
        private double selectedLat, selectedLng;
        /// <summary>
        /// Gates btnSave_Click: only the selection callbacks set it to true, and btnQuitar_Click
        /// resets it.
        /// </summary>
        private bool markerPlaced = false;
        /// <summary>
        /// Filled once in the run-time constructor and read when the map is initialized; the JSON
        /// payload is serialized from it a single time.
        /// </summary>
        private readonly List<Ubicacion> positions = new List<Ubicacion>();
        /// <summary>
        /// True only when the uppercased mode is exactly "UPD"; it drives the enabled state of both
        /// buttons and is sent to the page.
        /// </summary>
        private readonly bool allowMarking;
        private readonly string Modulo; // "CLI" o "INM"
        private readonly string LoteId;
        private string CliNom = "";
        private string selectedName;
        private bool hasSelection;
        /// <summary>
        /// Sent to the page inside the JSON payload, or passed to MapHtmlBuilder on the fallback
        /// path.
        /// </summary>
        private const string ApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        /// <summary>
        /// Read from settings on every access; a malformed value throws while the update is running
        /// and is reported by that method's general catch.
        /// </summary>
        private static Uri UpdateZipUri => new Uri(Properties.Settings.Default.UpdateZipUri);

        // =======================================================================
        // CONSTRUCTOR — Diseñador (ejecutado por EditorForm / WinForms Designer).
        // Solo inicializa componentes y estado seguro; no lee BD ni DSN.
        // =======================================================================
        public Form1()
        {
            // Display-only state with client 0, so nothing can be marked while the designer shows
            // the form.
            Modulo = "CLI";
            Modo = "DSP";
            EmpId = string.Empty;
            CliId = 0;
            SucCliSuc = string.Empty;
            LoteId = string.Empty;
            allowMarking = false;
            InitializeComponent();
            if (labelCliNom != null) labelCliNom.Text = "Diseño: vista previa";
            if (btnSave != null) btnSave.Enabled = false;
            if (btnQuitar != null) btnQuitar.Enabled = false;
        }

        // =======================================================================
        // CONSTRUCTOR — Ejecución real.
        // =======================================================================
        public Form1(string modulo, string modo, string empId, int cliId, string sucCliSuc, string loteId)
        {
            // Both modulo and modo are uppercased here, so a null value for either throws before
            // InitializeComponent runs.
            Modulo = modulo.ToUpperInvariant();
            EmpId = empId;
            Modo = modo.ToUpperInvariant();
            CliId = cliId;
            SucCliSuc = sucCliSuc;
            LoteId = loteId;
            // Example: "upd" becomes "UPD" and enables marking; "DSP" or any other value leaves it
            // false.
            allowMarking = (Modo == "UPD");

            InitializeComponent();
            // Wired before the module check; the save and remove handlers are wired further down,
            // only for supported modules.
            DownApp.Click += DownApp_Click;

            if (Modulo == "CLI")
            {
                if (CliId > 0)
                {
                    string dsnPath = Path.Combine(Application.StartupPath, "Conexion.DSN");
                    if (File.Exists(dsnPath))
                    {
                        string odbcCs = $@"FileDSN={dsnPath};";
                        try
                        {
                            using (var conn = new OdbcConnection(odbcCs))
                            using (var cmd = conn.CreateCommand())
                            {
                                // ODBC uses positional ? placeholders, so the parameters must be
                                // added in this order: company first, then client.
                                cmd.CommandText = "SELECT CliRuc, CliNom FROM CLIENTE WHERE CLIEMP = ? AND CLIID = ?";
                                cmd.Parameters.Add("emp", OdbcType.Char, 8).Value = EmpId;
                                var pCli = cmd.Parameters.Add("cli", OdbcType.Numeric);
                                // The client id is sent as NUMERIC(10,0).
                                pCli.Precision = 10; pCli.Scale = 0; pCli.Value = CliId;
                                conn.Open();
                                using (var rd = cmd.ExecuteReader())
                                {
                                    // Only the first row is used; with no row CliNom stays empty.
                                    if (rd.Read())
                                    {
                                        var ruc = rd.IsDBNull(0) ? "" : rd.GetString(0);
                                        var nom = rd.IsDBNull(1) ? "" : rd.GetString(1);
                                        // Both parts are trimmed, e.g. " 123 " and "Sur " give
                                        // "123 - Sur"; a NULL column contributes an empty part.
                                        CliNom = $"{ruc.Trim()} - {nom.Trim()}";
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Any failure while opening or reading falls back to a generic label,
                            // e.g. "Cliente 42".
                            CliNom = $"Cliente {CliId}";
                        }
                    }
                }

                labelCliNom.Text = !string.IsNullOrEmpty(CliNom) ? CliNom : "Todos los Clientes";

                if (allowMarking)
                {
                    // ADM (UPD): marcar/editar la ubicación del cliente-sucursal seleccionados; se muestran únicamente ellos.
                    if (!string.IsNullOrEmpty(SucCliSuc))
                    {
                        // The same SucCliSuc test in SaveAndClose picks SUCCLI or CLIENTE, so the
                        // record that is loaded here is the one that gets updated.
                        positions.AddRange(new UbicCliSuc(EmpId, CliId, SucCliSuc).Cargar());
                    }
                    else
                    {
                        positions.AddRange(new UbicCliSolo(EmpId, CliId).Cargar());
                    }
                }
                else if (CliId > 0)
                {
                    // DSP con cliente específico: cliente + todas sus sucursales, visualización únicamente.
                    positions.AddRange(new UbicCliAll(EmpId, CliId).Cargar());
                }
                else
                {
                    // DSP sin cliente específico: todos los clientes de la empresa + todas sus sucursales, visualización únicamente.
                    positions.AddRange(new ObtenerAllUbicacion(EmpId).CargarTodas());
                }
            }
            else if (Modulo == "INM")
            {
                // INM is keyed by LoteId; CliId is not used on this path.
                labelCliNom.Text = "Inmueble: " + LoteId;
                var service = new UbicLote(EmpId, loteId);
                positions.AddRange(service.Cargar());
            }
            else
            {
                MessageBox.Show("Módulo no soportado.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Close();
                // Returning skips the button wiring and layout code below.
                return;
            }

            btnSave.Click += btnSave_Click;
            btnQuitar.Click += btnQuitar_Click;
            // In DSP mode both buttons stay disabled, so no save or remove path can run.
            btnSave.Enabled = allowMarking;
            btnQuitar.Enabled = allowMarking;

            // Anclar paneles con DockStyle (igual en Diseñador y en runtime)
            panelControl.Dock = DockStyle.Top;
            panelControl.Height = 50;
            panelMap.Dock = DockStyle.Fill;
            webViewMap.Dock = DockStyle.Fill;

            // An empty list only raises a notice; the form still opens and the map still loads
            // with no points.
            if (positions.Count == 0)
            {
                MessageBox.Show("Sin Marcas registradas.", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        // =======================================================================
        // Inicialización diferida del mapa — evita ejecutar código de inicialización
        // (como cargar WebView2) cuando WinForms Designer instancia el formulario.
        // =======================================================================
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Keeps the designer from creating WebView2 or showing dialogs.
            if (DesignMode || System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime)
                return;

            // Mostrar pantalla "cargando"
            using (var loader = new LoadingForm())
            {
                loader.Show();
                // Refresh paints the loader right away, before the connectivity check starts.
                loader.Refresh();
                // The blocking check runs on the thread pool so the marquee keeps animating.
                bool hasInternet = await Task.Run(() => HasInternet());
                loader.Close();
                if (!hasInternet)
                {
                    MessageBox.Show("No hay conexión a Internet. Verifique.", "Error de conexión", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Close();
                    return;
                }
                // Runs only after a successful check; the loader is already hidden but is disposed
                // only after the map setup finishes.
                await InitializeMapAsync();
            }
        }

        /// <summary>
        /// Returns true when a stream to the URL can be opened, then disposes it right away; any
        /// exception yields false.
        /// </summary>
        private bool HasInternet()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead("http://www.google.com"))
                    return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Any exception thrown while the asset-based setup is awaited switches to the HTML-string
        /// path.
        /// </summary>
        private async Task InitializeMapAsync()
        {
            try
            {
                await InitializeWebViewFromAssetsAsync();
            }
            catch
            {
                InitializeWebViewLegacy();
            }
        }

        private async Task InitializeWebViewFromAssetsAsync()
        {
            // CoreWebView2 is null until this completes, so every later call depends on it.
            await webViewMap.EnsureCoreWebView2Async();
            // Registered before navigation so the page script can reach the object as "external"
            // from its first load.
            webViewMap.CoreWebView2.AddHostObjectToScript("external", new ScriptManager(this));

            var wwwroot = Path.Combine(Application.StartupPath, "wwwroot");
            webViewMap.CoreWebView2.SetVirtualHostNameToFolderMapping(
                "appassets", wwwroot, CoreWebView2HostResourceAccessKind.Allow);

            // Newtonsoft serializes the public fields under their declared names, e.g.
            // {"apiKey":"…","allowMarking":false,"points":[{"name":"A","lat":1.5,"lng":2.5}]}.
            var payload = new MapPayload
            {
                apiKey = ApiKey,
                allowMarking = allowMarking,
                points = new List<MapPoint>()
            };
            foreach (var p in positions)
                payload.points.Add(new MapPoint { name = p.Name ?? "", lat = p.Lat, lng = p.Lon });

            string json = JsonConvert.SerializeObject(payload);
            // Captured by the handler below so the points are posted only once, even if the page
            // navigates again.
            bool payloadSent = false;

            webViewMap.CoreWebView2.NavigationCompleted += (s, e) =>
            {
                if (!e.IsSuccess || payloadSent) return;
                string url = webViewMap.CoreWebView2.Source ?? string.Empty;
                // Only a page served from the assets host receives the points; failed loads and
                // other origins are skipped.
                if (url.StartsWith("https://appassets", StringComparison.OrdinalIgnoreCase))
                {
                    // Posted as a plain string, so the page has to parse the JSON itself.
                    webViewMap.CoreWebView2.PostWebMessageAsString(json);
                    payloadSent = true;
                }
            };

            // The handler is attached before navigating so the first completion is not missed.
            webViewMap.CoreWebView2.Navigate("https://appassets/index.html");

            webViewMap.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webViewMap.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        }

        private void InitializeWebViewLegacy()
        {
            // The continuation runs on the UI synchronization context, so CoreWebView2 and
            // MessageBox are used from the UI thread; the task is discarded on purpose.
            _ = webViewMap.EnsureCoreWebView2Async(null).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    MessageBox.Show("No se pudo cargar el mapa: " + t.Exception.GetBaseException().Message,
                                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                webViewMap.CoreWebView2.AddHostObjectToScript("external", new ScriptManager(this));

                // Names are passed unchanged here, so a null name reaches the HTML builder, unlike
                // the asset path.
                var list = new List<(string, double, double)>();
                foreach (var p in positions)
                    list.Add((p.Name, p.Lat, p.Lon));

                // allowMarking decide si la página permite marcar un punto.
                string html = MapHtmlBuilder.BuildHtml(list, ApiKey, allowMarking);

                // The page is loaded from a string, so no virtual host mapping exists on this
                // path.
                webViewMap.CoreWebView2.NavigateToString(html);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }


        // Callbacks desde JavaScript
        public void OnCoordinatesSelected(double lat, double lng)
        {
            // Picking a free point uses the fixed name "Ubicación seleccionada"; OnPointSelected
            // takes the name from the page instead.
            selectedLat = lat;
            selectedLng = lng;
            markerPlaced = true;
            hasSelection = true;
            selectedName = "Ubicación seleccionada";
        }

        public void OnPointSelected(string name, double lat, double lng)
        {
            // Si no vino nombre, deje "Ubicación"
            selectedName = string.IsNullOrWhiteSpace(name) ? "Ubicación" : name;
            selectedLat = lat;
            selectedLng = lng;
            markerPlaced = true;
            hasSelection = true;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Saving needs a prior selection callback; right after load markerPlaced is false even
            // in UPD mode.
            if (!markerPlaced)
            {
                MessageBox.Show("No hay marcador seleccionado.",
                                "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var res = MessageBox.Show("¿Desea guardar la ubicación?",
                                      "Confirmar guardado", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res != DialogResult.Yes) return;

            if (Modulo == "CLI")
            {
                var contenido = $"{EmpId};{CliId};{CliNom};{selectedLat};{selectedLng}";
                // SaveAndClose writes selectedLat/selectedLng, not this text, and exits unless the
                // DSN is missing or the update throws.
                SaveAndClose(contenido);
            }
            else if (Modulo == "INM")
            {
                var service = new UbicLote(EmpId, LoteId);
                // Whatever Guardar returns, the result is shown and the application exits.
                bool ok = service.Guardar(selectedLat, selectedLng);
                MessageBox.Show(ok ? "Ubicación guardada exitosamente." : "No se pudo guardar la ubicación del Inmueble.",
                                ok ? "Éxito" : "Error",
                                MessageBoxButtons.OK,
                                ok ? MessageBoxIcon.Information : MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        private void btnQuitar_Click(object sender, EventArgs e)
        {
            var res = MessageBox.Show("¿Desea quitar la ubicación?",
                                         "Confirmar eliminación", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res != DialogResult.Yes) return;

            if (Modulo == "CLI")
            {
                // Limpiar completamente
                selectedLat = 0;
                selectedLng = 0;
                markerPlaced = false;
                // Persistimos Lat/Lon vacíos en BD
                var contenido = $"{EmpId};{CliId};{CliNom};;";
                SaveAndClose(contenido);
            }
            else if (Modulo == "INM")
            {
                var service = new UbicLote(EmpId, LoteId);
                // For a property, removal is stored through Guardar as the pair 0,0.
                bool ok = service.Guardar(0, 0);
                MessageBox.Show(ok ? "Ubicación eliminada." : "No se pudo eliminar la ubicación del Inmueble.",
                                ok ? "Éxito" : "Error",
                                MessageBoxButtons.OK,
                                ok ? MessageBoxIcon.Information : MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        /// <summary>
        /// Updates the client or branch coordinates through the file DSN; it shows an error and
        /// keeps the form open when the DSN is missing or the update throws, and exits otherwise.
        /// </summary>
        private void SaveAndClose(string content)
        {
            string dsnPath = Path.Combine(Application.StartupPath, "Conexion.DSN");
            if (!File.Exists(dsnPath))
            {
                MessageBox.Show("No se encontró el archivo DSN: Conexion.DSN", "Error",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string odbcCs = $@"FileDSN={dsnPath};";
            try
            {
                using (var conn = new OdbcConnection(odbcCs))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // An empty SucCliSuc targets the client row; otherwise the branch row is
                        // keyed by company, branch code and client id.
                        if (string.IsNullOrEmpty(SucCliSuc))
                        {
                            cmd.CommandText = "UPDATE CLIENTE SET CliPosicionMapLat = ?, CliPosicionMapLon = ? WHERE CLIEMP = ? AND CLIID = ?";
                        }
                        else
                        {
                            cmd.CommandText = "UPDATE SUCCLI SET SucCliLatitudMaps = ?, SucCliLongitudMaps = ? WHERE SUCCLIEMP = ? AND SUCCLISUC = ? AND SUCCLIID = ?";
                        }

                        // Invariant culture keeps '.' as the decimal separator, e.g. -12.5 becomes
                        // "-12.5" rather than "-12,5"; the values are sent as CHAR(30) text.
                        string latVal = selectedLat.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        string lonVal = selectedLng.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        // Si ambos son 0 (Quitar Ubicación), guardamos vacío
                        if (selectedLat == 0.0 && selectedLng == 0.0)
                        {
                            latVal = string.Empty;
                            lonVal = string.Empty;
                        }

                        // The order must match the placeholders: lat, lon, company, then either
                        // client, or branch followed by client.
                        cmd.Parameters.Add("lat", OdbcType.Char, 30).Value = latVal;
                        cmd.Parameters.Add("lon", OdbcType.Char, 30).Value = lonVal;
                        cmd.Parameters.Add("emp", OdbcType.Char, 8).Value = EmpId;

                        if (string.IsNullOrEmpty(SucCliSuc))
                        {
                            var pCli = cmd.Parameters.Add("cli", OdbcType.Numeric);
                            pCli.Precision = 10; pCli.Scale = 0; pCli.Value = CliId;
                        }
                        else
                        {
                            // The branch code is sent as CHAR(2).
                            cmd.Parameters.Add("suc", OdbcType.Char, 2).Value = SucCliSuc;
                            var pCli2 = cmd.Parameters.Add("cli2", OdbcType.Numeric);
                            pCli2.Precision = 10; pCli2.Scale = 0; pCli2.Value = CliId;
                        }

                        int rows = cmd.ExecuteNonQuery();
                        // Zero affected rows only produces a warning; the application still exits
                        // below.
                        if (rows == 0)
                        {
                            MessageBox.Show("No se actualizó ningún registro. Verifique los parámetros.",
                                            "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            MessageBox.Show("Ubicación guardada exitosamente.", "Éxito",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al actualizar la base de datos: " + ex.Message,
                                "Error SQL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning here skips Application.Exit, so the user can retry.
                return;
            }

            Application.Exit();
        }

        // =======================================================================
        // DESCARGAR Y REEMPLAZAR APP
        // =======================================================================
        private async void DownApp_Click(object sender, EventArgs e)
        {
            // Confirmación
            var ask = MessageBox.Show(
                "¿Deseás descargar e instalar la última versión ahora?\nSe cerrará esta ventana durante la actualización.",
                "Actualizar AsignaUbicación",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (ask != DialogResult.Yes) return;

            // Disabled while the update runs; both failure paths restore them to the allowMarking
            // state.
            btnSave.Enabled = false;
            btnQuitar.Enabled = false;
            DownApp.Enabled = false;

            // Cancelled from inside the progress callbacks once the dialog reports cancellation,
            // so it is only checked as progress arrives.
            var cts = new CancellationTokenSource();

            var dlg = new UpdateProgressForm();
            try
            {
                dlg.Show(this);
                dlg.SetStatus("Descargando paquete...", 0);

                string tempRoot = Path.Combine(Path.GetTempPath(), "AsignaUbicacion_Update");
                // The fixed temp folder is wiped first so no files from an earlier run get copied.
                if (Directory.Exists(tempRoot)) Directory.Delete(tempRoot, true);
                Directory.CreateDirectory(tempRoot);

                string zipPath = Path.Combine(tempRoot, "AsignaUbicacion.zip");
                await DownloadWithProgressAsync(UpdateZipUri, zipPath, (p) =>
                {
                    if (dlg.IsCancelled) cts.Cancel();
                    dlg.SetStatus($"Descargando paquete... ({p}%)", p);
                }, cts.Token);

                // Checked again after the download in case the cancel came after the last progress
                // report.
                if (dlg.IsCancelled) throw new OperationCanceledException();

                dlg.SetStatus("Extrayendo archivos...", 0);
                string extractedDir = Path.Combine(tempRoot, "extracted");
                Directory.CreateDirectory(extractedDir);
                await ExtractZipWithProgressAsync(zipPath, extractedDir, (p) =>
                {
                    if (dlg.IsCancelled) cts.Cancel();
                    dlg.SetStatus($"Extrayendo archivos... ({p}%)", p);
                }, cts.Token);
                if (dlg.IsCancelled) throw new OperationCanceledException();

                // Reemplazar archivos de la aplicación (usa UAC para permisos)
                dlg.SetStatus("Preparando actualización...", -1);
                string exePath = Application.ExecutablePath;
                string workDir = Path.GetDirectoryName(exePath);
                string exeName = Path.GetFileName(exePath);
                string cmdScript = Path.Combine(tempRoot, "update_and_run.bat");

                // Example: args CLI UPD become "CLI UPD --from-update"; with no args only
                // "--from-update" is passed.
                string originalArgs = BuildOriginalArgsForCmd();
                const string fromUpdateArg = "--from-update";
                if (!string.IsNullOrEmpty(originalArgs))
                    originalArgs = originalArgs + " " + fromUpdateArg;
                else
                    originalArgs = fromUpdateArg;

                // The script waits 2 seconds so this process can exit, copies the extracted tree
                // over the install folder (xcopy /E subfolders, /I target is a folder, /Y no
                // prompts, /R overwrite read-only), then restarts the exe; chcp 65001 matches the
                // UTF-8 file.
                string cmdContent = $@"
@echo off
chcp 65001 >nul
setlocal
timeout /t 2 /nobreak >nul
xcopy ""{extractedDir}\*"" ""{workDir}\"" /E /I /Y /R
start """" ""{Path.Combine(workDir, exeName)}"" {originalArgs}
endlocal
";

                // Written without a BOM, since cmd would read a BOM as part of the first line.
                File.WriteAllText(cmdScript, cmdContent, new UTF8Encoding(false));

                dlg.SetStatus("Aplicando actualización...", -1);
                var psi = new ProcessStartInfo
                {
                    FileName = cmdScript,
                    UseShellExecute = true,
                    Verb = "runas" // eleva permisos UAC
                };
                try
                {
                    // The "runas" verb asks for elevation; if starting that way throws, the script
                    // is started again without it.
                    Process.Start(psi);
                }
                catch
                {
                    // Fallback si no acepta ("runas" en entornos sin UAC)
                    Process.Start(cmdScript);
                }

                dlg.SetStatus("Reiniciando aplicación...", -1);
                await Task.Delay(600);

                dlg.Close();

                // Closing and exiting release the program files before the script's 2-second wait
                // ends.
                Close();
                Application.Exit();
            }
            catch (OperationCanceledException)
            {
                dlg.Close();
                MessageBox.Show("Actualización cancelada por el usuario.",
                                "Cancelado", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DownApp.Enabled = true;
                btnSave.Enabled = allowMarking;
                btnQuitar.Enabled = allowMarking;
            }
            catch (Exception ex)
            {
                dlg.Close();
                MessageBox.Show("No se pudo actualizar: " + ex.Message,
                                "Error de actualización", MessageBoxButtons.OK, MessageBoxIcon.Error);
                DownApp.Enabled = true;
                btnSave.Enabled = allowMarking;
                btnQuitar.Enabled = allowMarking;
            }
            finally
            {
                // Runs on every path, including success after Application.Exit has been requested.
                dlg.Dispose();
                cts.Dispose();
            }
        }

        // =======================================================================
        // DESCARGA / EXTRACCIÓN CON PROGRESO
        // =======================================================================
        private static async Task DownloadWithProgressAsync(Uri uri, string destFile, Action<int> reportPercent, CancellationToken ct)
        {
            // Up to 10 minutes for the request; the token cancels both the request and the read
            // loop.
            using (var http = new HttpClient())
            {
                http.Timeout = TimeSpan.FromMinutes(10);
                // ResponseHeadersRead lets the body be streamed to disk instead of buffered in
                // memory.
                using (var resp = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct))
                {
                    resp.EnsureSuccessStatusCode();

                    // Without a Content-Length, total is -1 and no intermediate percentage is
                    // reported.
                    long total = resp.Content.Headers.ContentLength ?? -1L;
                    bool canReport = total > 0;

                    using (var stream = await resp.Content.ReadAsStreamAsync())
                    using (var fs = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true))
                    {
                        byte[] buffer = new byte[81920];
                        long readTotal = 0;
                        int read;
                        int lastPct = -1;

                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                        {
                            await fs.WriteAsync(buffer, 0, read, ct);
                            readTotal += read;
                            if (canReport)
                            {
                                // The long product avoids overflow; e.g. 40,960 of 163,840 bytes
                                // gives 25, reported only when the integer changes.
                                int pct = (int)((readTotal * 100) / total);
                                if (pct != lastPct)
                                {
                                    reportPercent(pct);
                                    lastPct = pct;
                                }
                            }
                        }
                        // With an unknown length, 100 is reported once the stream ends.
                        if (!canReport) reportPercent(100);
                    }
                }
            }
        }

        private static async Task ExtractZipWithProgressAsync(string zipPath, string destDir, Action<int> reportPercent, CancellationToken ct)
        {
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                // An empty archive reports 100 and extracts nothing.
                int total = zip.Entries.Count;
                if (total == 0)
                {
                    reportPercent(100);
                    return;
                }

                string baseDir = Path.GetFullPath(destDir);
                // The trailing separator keeps the prefix test from accepting a sibling such as
                // "extracted2".
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    baseDir += Path.DirectorySeparatorChar;

                int i = 0;
                foreach (var entry in zip.Entries)
                {
                    ct.ThrowIfCancellationRequested();

                    string target = Path.GetFullPath(Path.Combine(baseDir, entry.FullName));
                    // An entry that resolves outside the destination throws, which aborts the
                    // whole update.
                    if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Entrada de paquete fuera de la carpeta de destino: " + entry.FullName);
                    string parent = Path.GetDirectoryName(target);
                    if (!string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
                        Directory.CreateDirectory(parent);

                    // An entry with an empty Name is a directory entry.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        // carpeta
                        Directory.CreateDirectory(target);
                    }
                    else
                    {
                        entry.ExtractToFile(target, overwrite: true);
                    }

                    i++;
                    // Example: 3 of 8 entries gives 37.
                    int pct = (int)((i * 100.0) / total);
                    reportPercent(pct);

                    // Yields between entries so the UI can process messages, including the
                    // dialog's cancel.
                    await Task.Yield();
                }
            }
        }

        /// <summary>
        /// Skips args[0] (the exe path) and quotes any empty argument or one containing whitespace,
        /// quotes or cmd metacharacters, doubling inner quotes; e.g. CLI and Mi Lote give CLI "Mi
        /// Lote".
        /// </summary>
        private static string BuildOriginalArgsForCmd()
        {
            var args = Environment.GetCommandLineArgs();
            if (args == null || args.Length <= 1) return string.Empty;

            char[] needs = { ' ', '\t', '&', '|', '^', '<', '>', '(', ')', '\"' };
            var sb = new StringBuilder();
            for (int i = 1; i < args.Length; i++)
            {
                string a = args[i] ?? string.Empty;
                if (a.Length == 0 || a.IndexOfAny(needs) >= 0)
                    a = "\"" + a.Replace("\"", "\"\"") + "\"";
                sb.Append(a);
                if (i < args.Length - 1) sb.Append(' ');
            }
            return sb.ToString();
        }
    }

    // =======================================================================
    // MODELOS PARA EL MAPA
    // =======================================================================
    internal class MapPoint
    {
        /// <summary>
        /// The lowercase field names become the JSON keys the page reads.
        /// </summary>
        public string name;
        public double lat;
        public double lng;
    }

    internal class MapPayload
    {
        public string apiKey;
        public bool allowMarking;
        public List<MapPoint> points;
    }

    // =======================================================================
    // PANTALLA DE CARGA FORMULARIO
    // =======================================================================
    public class LoadingForm : Form
    {
        /// <summary>
        /// A borderless, topmost marquee window used only during the connectivity check in OnShown.
        /// </summary>
        private ProgressBar progressBar;
        private Label label;

        public LoadingForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            progressBar = new ProgressBar();
            label = new Label();

            this.SuspendLayout();

            // 
            // progressBar
            // 
            progressBar.Style = ProgressBarStyle.Marquee;
            progressBar.MarqueeAnimationSpeed = 30;
            progressBar.Dock = DockStyle.Bottom;
            progressBar.Height = 20;

            // 
            // label
            // 
            label.Text = "Comprobando conexión...";
            label.Dock = DockStyle.Fill;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            // 
            // LoadingForm
            // 
            this.ClientSize = new System.Drawing.Size(300, 60);
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(label);
            this.Controls.Add(progressBar);

            this.TopMost = true;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }
    }
}
