/*
 * Builds each loader or saver for company EMP1 and compares the names and coordinates it returns
 * with the rows of sample-data.sql, which the constructor reloads before every test. Some tests
 * first edit rows through Db.Query to see which rows get dropped. The parcel test runs inside
 * Ui.Capture so that any message box would be recorded and fail the check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace AsignaUbicacion.Tests
{
    /// <summary>The loaders and the savers against the sample database (stubs/sample-data.sql).</summary>
    public class DataTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from the same rows.
        /// </summary>
        public DataTests() => Db.Reset();

        private static string[] Names(List<Ubicacion> points) => points.Select(p => p.Name).ToArray();

        [Fact]
        public void CargarTodas_GivesBranchesWithPoints_AndOwnPointOnlyOfCustomersWithoutBranches()
        {
            var points = new ObtenerAllUbicacion("EMP1").CargarTodas();

            // Sorted because only the set is checked: two branches of Distribuidora Norte, named
            // 'customer - branch', plus Ferretería Central's own point.
            Assert.Equal(new[] { "Distribuidora Norte - Casa Matriz", "Distribuidora Norte - Depósito", "Ferretería Central" },
                         Names(points).OrderBy(n => n));
            var casaMatriz = points.Single(p => p.Name.EndsWith("Casa Matriz"));
            Assert.Equal((-25.2637, -57.5759), (casaMatriz.Lat, casaMatriz.Lon));

            // A comma as the decimal separator is no number here: the branch is left out.
            Db.Query("UPDATE SUCCLI SET SucCliLatitudMaps = ?, SucCliLongitudMaps = ? WHERE SucCliSuc = ?", "-25,3350", "-57,5200", "02");
            // Branch 02 is Depósito, the name that disappears here.
            Assert.Equal(new[] { "Distribuidora Norte - Casa Matriz", "Ferretería Central" },
                         Names(new ObtenerAllUbicacion("EMP1").CargarTodas()).OrderBy(n => n));
        }

        [Fact]
        public void UbicCliAll_GivesBranchesWhenAnyExist_ElseOwnPoint_WithoutRowsLackingNumbers()
        {
            // Branch 03 loses its latitude, so customer 2 still lists just Casa Matriz and
            // Depósito.
            Db.Query("UPDATE SUCCLI SET SucCliLatitudMaps = NULL WHERE SucCliSuc = ?", "03");
            Assert.Equal(new[] { "Casa Matriz", "Depósito" }, Names(new UbicCliAll("EMP1", 2).Cargar()).OrderBy(n => n));
            var own = new UbicCliAll("EMP1", 1).Cargar().Single();
            Assert.Equal(("Ferretería Central", -25.2865, -57.6470), (own.Name, own.Lat, own.Lon));
            // Customer 3 has nothing usable, which gives an empty list rather than an error.
            Assert.Empty(new UbicCliAll("EMP1", 3).Cargar());
        }

        [Fact]
        public void UpdateLoads_GiveTheCustomersPoint_AndOneBranchsPoint()
        {
            var own = new UbicCliSolo("EMP1", 1).Cargar().Single();
            Assert.Equal(("Ferretería Central", -25.2865, -57.6470), (own.Name, own.Lat, own.Lon));

            var branch = new UbicCliSuc("EMP1", 2, "02").Cargar().Single();
            Assert.Equal(("Depósito", -25.3350, -57.5200), (branch.Name, branch.Lat, branch.Lon));
        }

        [Fact]
        public void UbicLote_LoadsTheParcel_SavesItToItsLotsOnly_ClearsIt_AndRefusesAnUnknownOne()
        {
            List<Ubicacion> loaded = null;
            var results = new List<bool>();
            var lots = new List<string>();
            // Capture runs the action on this thread before it returns, so loaded, results and
            // lots are filled when the asserts run.
            var messages = Ui.Capture(() =>
            {
                loaded = new UbicLote("EMP1", "F001").Cargar();
                results.Add(new UbicLote("EMP1", "F001").Guardar(-25.5, -57.25));
                lots.Add(Db.Query("SELECT FracGeoData FROM FRACCION WHERE FracId = ?", "F001"));
                lots.Add(Db.Query("SELECT LoteGeoData FROM LOTE ORDER BY LoteId"));
                results.Add(new UbicLote("EMP1", "F001").Guardar(0, 0));
                lots.Add(Db.Query("SELECT LoteGeoData FROM LOTE ORDER BY LoteId"));
                results.Add(new UbicLote("EMP1", "F999").Guardar(-1, -1));
                lots.Add(Db.Query("SELECT FracGeoData FROM FRACCION ORDER BY FracId"));
            });

            Assert.Empty(messages);
            var point = loaded.Single();
            Assert.Equal(("Inmueble: F001", -25.4, -57.4), (point.Name, point.Lat, point.Lon));
            Assert.Equal(new[] { true, true, false }, results);
            // Db.Query joins rows with '|' and turns NULL into an empty part, so the expected
            // strings read as follows. The parcel gets the point, and its two lots get it while
            // the third lot stays empty. Saving 0,0 empties all three lots. After the refused
            // F999, both parcels read empty.
            Assert.Equal(new[] { "-25.5,-57.25", "-25.5,-57.25|-25.5,-57.25|", "||", "|" }, lots);
        }

        [Fact]
        public void ExportAll_WritesBothTables_AndNeedsConexionDsn()
        {
            var export = new ExportTablasBasicas("EMP1");
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot", "JSON");

            export.ExportAll();

            var rubros = JsonConvert.DeserializeObject<List<ExportTablasBasicas.RubroDto>>(File.ReadAllText(Path.Combine(dir, "RUBRO.json")));
            // Expected in this order, Alimentos before Construcción, not by id.
            Assert.Equal(new[] { "R02 Alimentos", "R01 Construcción" }, rubros.Select(r => r.RUBROID + " " + r.RUBRODESC));
            var tipos = JsonConvert.DeserializeObject<List<ExportTablasBasicas.TipoCliDto>>(File.ReadAllText(Path.Combine(dir, "TIPOCLI.json")));
            Assert.Equal(new[] { "1 Mayorista", "2 Minorista" }, tipos.Select(t => t.TIPOCLIID + " " + t.TIPOCLIDESC));

            var dsn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conexion.DSN");
            // Without the DSN file ExportAll must throw FileNotFoundException; finally puts the
            // file back so later tests can reach the database.
            File.Move(dsn, dsn + ".aparte");
            try { Assert.Throws<FileNotFoundException>(() => export.ExportAll()); }
            finally { File.Move(dsn + ".aparte", dsn); }
        }
    }
}
