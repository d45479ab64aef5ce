/*
 * Reads two lookup tables through an ODBC file DSN that sits beside the executable, and writes
 * each one as a compact JSON array under wwwroot/JSON in the same base directory. Each public
 * export first checks that the DSN file exists, then queries through its Get method, then
 * serializes through WriteJson, and returns the path it wrote. ExportAll runs the rubro export
 * before the client-type export, so a failure in the first stops the second. Every failure is
 * logged to the console and rethrown; ODBC errors are first wrapped in a plain Exception that
 * keeps the original as its inner exception.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace AsignaUbicacion
{
    public class ExportTablasBasicas
    {
        /// <summary>
        /// Never null, because the constructor turns null into an empty string; it is the only
        /// filter applied to TIPOCLI rows.
        /// </summary>
        private readonly string _empId;
        private readonly string _dsnPath;

        public ExportTablasBasicas(string empId)
        {
            _empId = empId ?? "";
            // The path is resolved against the application base directory, not the current working
            // directory, so it does not change with where the process was launched.
            _dsnPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conexion.DSN");
        }

        public string ExportRubros()
        {
            // A missing DSN surfaces here as a FileNotFoundException that carries the path, before
            // any ODBC connection is attempted.
            EnsureDsn();
            var list = GetRubros();
            string outPath = Path.Combine(GetOutDir(), "RUBRO.json");
            // Writing replaces any earlier RUBRO.json completely.
            WriteJson(outPath, list);
            return outPath;
        }

        public string ExportTipoCli()
        {
            EnsureDsn();
            var list = GetTipoCli(_empId);
            string outPath = Path.Combine(GetOutDir(), "TIPOCLI.json");
            WriteJson(outPath, list);
            return outPath;
        }

        public void ExportAll()
        {
            // Each export opens and closes its own connection.
            ExportRubros();
            ExportTipoCli();
        }

        // ---------- Datos ----------
        // Método para obtener la lista de rubros
        private List<RubroDto> GetRubros()
        {
            var list = new List<RubroDto>();
            // The connection string holds only the DSN file reference, so driver, server and
            // credentials all come from that file.
            string cs = "FileDSN=" + _dsnPath + ";";

            const string sql = "SELECT RubroId, RubroDesc FROM RUBRO ORDER BY RubroDesc";

            try
            {
                using (var conn = new OdbcConnection(cs))
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    Console.WriteLine("[ExportTablasBasicas] Ejecutando SQL RUBRO...");
                    conn.Open();

                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // A NULL id becomes an empty string, and trimming means an id of only
                            // spaces also ends up empty.
                            string id = rd.IsDBNull(0) ? "" : rd.GetString(0).Trim();
                            string name = rd.IsDBNull(1) ? "" : rd.GetString(1).Trim();

                            // Rows whose id is empty after trimming are dropped, so the count
                            // logged below is the number of rows kept, not the number read.
                            if (id != "")
                            {
                                list.Add(new RubroDto { RUBROID = id, RUBRODESC = name });
                            }
                        }
                    }
                }

                Console.WriteLine($"[ExportTablasBasicas] RUBRO: {list.Count} filas leídas.");
                return list;
            }
            catch (OdbcException ex)
            {
                Console.WriteLine("[ExportTablasBasicas][GetRubros] Error ODBC: " + ex.Message);
                // The wrapped message prefixes the table name, while the ODBC details stay
                // reachable through InnerException.
                throw new Exception("Error al consultar RUBRO (ODBC). Detalles: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ExportTablasBasicas][GetRubros] Error general: " + ex.Message);
                // A bare throw rethrows with the original stack trace intact.
                throw;
            }
        }

        // Método para obtener la lista de tipos de cliente
        private List<TipoCliDto> GetTipoCli(string empId)
        {
            var list = new List<TipoCliDto>();
            string cs = "FileDSN=" + _dsnPath + ";";

            // ODBC binds parameters by position through the question mark, so the name given to
            // the parameter below is not used for matching.
            const string sql = "SELECT TipoCliId, TipoCliDesc FROM TIPOCLI WHERE TipoCliEmp = ? ORDER BY TipoCliDesc";

            try
            {
                using (var conn = new OdbcConnection(cs))
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // The value is sent as a CHAR of size 8, and a null empId is turned into an
                    // empty string instead of a DB null.
                    cmd.Parameters.Add("emp", OdbcType.Char, 8).Value = empId ?? "";
                    Console.WriteLine("[ExportTablasBasicas] Ejecutando SQL TIPOCLI...");
                    conn.Open();

                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // Rows with a NULL id are skipped, and the id is read as a 32-bit
                            // integer.
                            if (!rd.IsDBNull(0))
                            {
                                int id = rd.GetInt32(0);
                                string name = rd.IsDBNull(1) ? "" : rd.GetString(1).Trim();
                                list.Add(new TipoCliDto { TIPOCLIID = id, TIPOCLIDESC = name });
                            }
                        }
                    }
                }

                Console.WriteLine($"[ExportTablasBasicas] TIPOCLI: {list.Count} filas leídas.");
                return list;
            }
            catch (OdbcException ex)
            {
                Console.WriteLine("[ExportTablasBasicas][GetTipoCli] Error ODBC: " + ex.Message);
                throw new Exception("Error al consultar TIPOCLI (ODBC). Detalles: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ExportTablasBasicas][GetTipoCli] Error general: " + ex.Message);
                throw;
            }
        }

        private void EnsureDsn()
        {
            // Only the file's existence is checked; its contents are first read when the
            // connection opens.
            if (!File.Exists(_dsnPath))
                throw new FileNotFoundException("No se encuentra Conexion.DSN", _dsnPath);
        }

        private string GetOutDir()
        {
            var outDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot", "JSON");
            // CreateDirectory creates any missing parents and does nothing if the folder already
            // exists.
            Directory.CreateDirectory(outDir);
            return outDir;
        }
        

        // Escribe directamente el archivo JSON en el directorio de salida
        private static void WriteJson<T>(string path, List<T> data)
        {
            try
            {
                // The output has no indentation, HTML-sensitive characters are escaped, null
                // properties are left out, and DefaultNamingStrategy keeps keys exactly as
                // declared, for example RUBROID and RUBRODESC.
                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.None,
                    StringEscapeHandling = StringEscapeHandling.EscapeHtml,  // Evitar problemas con caracteres especiales
                    NullValueHandling = NullValueHandling.Ignore,            // Omite valores null
                    ContractResolver = new DefaultContractResolver
                    { NamingStrategy = new DefaultNamingStrategy() }    // Conserva los nombres de las propiedades
                };

                // A null list is written as [] rather than null.
                string json = JsonConvert.SerializeObject(data ?? new List<T>(), settings);

                // The file is overwritten as UTF-8 text.
                File.WriteAllText(path, json);

                //Imprime que el archivo se ha escrito correctamente
                Console.WriteLine($"[ExportTablasBasicas] JSON escrito: {path} ({data?.Count ?? 0} registros)");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[ExportTablasBasicas][WriteJson] Error al escribir JSON: {ex.Message}");
                throw;
            }
        }

        // DTOs para tipos específicos de datos
        public class RubroDto
        {
            /// <summary>
            /// These property names become the JSON keys verbatim, because of the naming strategy
            /// used in WriteJson.
            /// </summary>
            public string RUBROID { get; set; }
            public string RUBRODESC { get; set; }
        }

        public class TipoCliDto
        {
            /// <summary>
            /// This id is numeric, while the rubro id is a string.
            /// </summary>
            public int TIPOCLIID { get; set; }
            public string TIPOCLIDESC { get; set; }
        }
    }
}
