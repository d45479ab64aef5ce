/*
 * Serves a one-file update package from the local server, points the UpdateZipUri setting at it
 * and clicks DownApp, answering Yes. It then checks that the package was extracted under the temp
 * folder. It also checks that update_and_run.bat copies the package over the program folder and
 * restarts the program.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using Xunit;

namespace AsignaUbicacion.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void DownApp_DownloadsAndExtractsThePackage_AndWritesTheUpdateScript()
        {
            byte[] zip;
            using (var memory = new MemoryStream())
            {
                // The archive is disposed before ToArray, since ZipArchive writes its central
                // directory only on dispose.
                using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry("wwwroot/nuevo.txt").Open()))
                    writer.Write("versión nueva");
                zip = memory.ToArray();
            }
            // The indexer sets the in-memory value of Settings.Default.
            var settings = (ApplicationSettingsBase)typeof(Form1).Assembly
                .GetType("AsignaUbicacion.Properties.Settings").GetProperty("Default").GetValue(null);
            var temp = Path.Combine(Path.GetTempPath(), "AsignaUbicacion_Update");

            string[] messages;
            using (var server = new LocalHttp(zip))
            {
                // The file name carries a percent-encoded ó, so the download must handle an
                // encoded path.
                settings["UpdateZipUri"] = server.Url + "AsignaUbicaci%C3%B3n.zip";
                messages = Ui.RunForm(() => new Form1("CLI", "DSP", "EMP1", 1, "", ""), "Yes", f =>
                {
                    Ui.Click(f, "DownApp");
                    // The script runs only on Windows: here the job ends with its error message
                    // and enables the button again; then the window is closed.
                    var done = new Timer { Interval = 50, Enabled = true };
                    done.Tick += (s, e) => { if (Ui.Field<Button>(f, "DownApp").Enabled) { done.Dispose(); f.Close(); } };
                }).ToArray();
            }

            // The first message is the confirmation, answered Yes.
            Assert.Equal("Actualizar AsignaUbicación: ¿Deseás descargar e instalar la última versión ahora?\nSe cerrará esta ventana durante la actualización.", messages[0]);
            Assert.Equal("versión nueva", File.ReadAllText(Path.Combine(temp, "extracted", "wwwroot", "nuevo.txt")));
            // The test command's temp folder has an accent: the script must keep it.
            var script = File.ReadAllText(Path.Combine(temp, "update_and_run.bat"));
            var workDir = Path.GetDirectoryName(Application.ExecutablePath);
            Assert.Contains($"xcopy \"{Path.Combine(temp, "extracted")}\\*\" \"{workDir}\\\" /E /I /Y /R", script);
            Assert.Contains($"start \"\" \"{Application.ExecutablePath}\" ", script);
            // Carriage returns are removed so either line ending passes.
            Assert.EndsWith(" --from-update\nendlocal\n", script.Replace("\r", ""));
            Assert.StartsWith("Error de actualización: No se pudo actualizar: ", messages[1]);
        }
    }
}
