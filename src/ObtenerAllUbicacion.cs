/*
 * Loads every mapped location of one company from the ODBC source described by the Conexion.DSN
 * file in the application folder. CargarTodas runs two queries, each on its own connection. The
 * first returns every branch with non-empty coordinate text, named "client - branch". The second
 * returns clients that have no branch rows but have coordinate text of their own, and reads them
 * through ParseRow. Coordinates are stored as text and parsed with the invariant culture, and rows
 * that fail to parse are dropped. A missing DSN file gives an empty list, while connection and
 * query errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.IO;

namespace AsignaUbicacion
{
    /// <summary>
    /// Holds a display name and a latitude/longitude pair. Every loader in these files returns a
    /// list of these.
    /// </summary>
    public class Ubicacion { public string Name { get; set; } public double Lat { get; set; } public double Lon { get; set; } }

    /// <summary>
    /// Carga todas las localizaciones: Clientes + Sucursales.
    /// </summary>
    public class ObtenerAllUbicacion
    {
        private readonly string EmpId;
        private readonly string DsnPath;

        public ObtenerAllUbicacion(string empId)
        {
            EmpId = empId;
            // The path is resolved against the application's base folder, so the current working
            // directory does not matter.
            DsnPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conexion.DSN");
        }

        public List<Ubicacion> CargarTodas()
        {
            var lista = new List<Ubicacion>();
            // A missing DSN file returns an empty list with no message, which looks the same to
            // the caller as a company with no locations.
            if (!File.Exists(DsnPath)) return lista;
            var connStr = "FileDSN=" + DsnPath + ";";

            // 1) Clientes + sus sucursales con coordenadas
            using (var conn = new OdbcConnection(connStr))
            using (var cmd = new OdbcCommand(@"
    SELECT 
      C.CliNom,
      S.SucCliSucNom,
      S.SucCliLatitudMaps,
      S.SucCliLongitudMaps
    FROM SUCCLI S
    INNER JOIN CLIENTE C
      ON S.SUCCLIEMP = C.CLIEMP
     AND S.SUCCLIID  = C.CLIID
    WHERE C.CLIEMP = ?
      AND S.SucCliLatitudMaps <> ''
      AND S.SucCliLongitudMaps <> ''", conn))
            {
                // ODBC binds ? markers by position, so the order of Add calls matters and the name
                // "emp" is only a label.
                cmd.Parameters.Add("emp", OdbcType.Char, 8).Value = EmpId;
                conn.Open();

                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Nombre combinado: "CliNom - SucCliSucNom"
                        var cliNom = dr.IsDBNull(0) ? "" : dr.GetString(0);
                        var sucNom = dr.IsDBNull(1) ? "" : dr.GetString(1);
                        // An empty client name still keeps the separator, so a NULL CliNom with
                        // branch "Centro" gives " - Centro".
                        var name = $"{cliNom} - {sucNom}";

                        // These columns are read without a DBNull check because the WHERE clause
                        // compares them with '', and a NULL fails that comparison.
                        var latStr = dr.GetString(2);
                        var lonStr = dr.GetString(3);

                        double lat, lon;
                        // NumberStyles.Float allows a sign, a decimal point and an exponent, but
                        // no thousands separators. So "-25.26" parses, while "-25,26" fails and
                        // the row is skipped.
                        if (double.TryParse(latStr, NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                            && double.TryParse(lonStr, NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
                        {
                            lista.Add(new Ubicacion { Name = name, Lat = lat, Lon = lon });
                        }
                    }
                }
            }

            // 2) Clientes SIN sucursales pero con CliPosicionMapLat/Lon
            using (var conn = new OdbcConnection(connStr))
            using (var cmd = new OdbcCommand(@"
                SELECT
                  C.CliNom             AS Nombre,
                  C.CliPosicionMapLat  AS Lat,
                  C.CliPosicionMapLon  AS Lon
                FROM CLIENTE C
                WHERE C.CLIEMP = ?
                  AND C.CliPosicionMapLat <> ''
                  AND C.CliPosicionMapLon <> ''
                  AND NOT EXISTS (
                    SELECT 1 FROM SUCCLI S
                     WHERE S.SUCCLIEMP = C.CLIEMP
                       AND S.SUCCLIID  = C.CLIID
                  )", conn))
            {
                // NOT EXISTS drops a client that has any branch row, even if no branch has
                // coordinates. Such a client appears in neither query.
                cmd.Parameters.Add("emp", OdbcType.Char, 8).Value = EmpId;
                conn.Open();

                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // As in the branch query, a row whose text does not parse is skipped.
                        var ubic = ParseRow(dr, 0, 1, 2);
                        if (ubic != null) lista.Add(ubic);
                    }
                }
            }

            // Branch entries come first in the list, followed by the entries for clients without
            // branches.
            return lista;
        }

        /// <summary>
        /// Reads three string columns; a failed parse gives null. A NULL name is read as "".
        /// </summary>
        private Ubicacion ParseRow(OdbcDataReader dr, int idxName, int idxLat, int idxLon)
        {
            var name = dr.IsDBNull(idxName) ? "" : dr.GetString(idxName);
            var latS = dr.GetString(idxLat);
            var lonS = dr.GetString(idxLon);

            double lat = 0, lon = 0;
            // The zero starting values only satisfy definite assignment. Null is returned if
            // either text fails to parse.
            if (!double.TryParse(latS, NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(lonS, NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
                return null;

            return new Ubicacion { Name = name, Lat = lat, Lon = lon };
        }
    }
}
