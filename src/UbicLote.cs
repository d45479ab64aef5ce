/*
 * Reads and writes the position of one FRACCION record, stored as "lat,lon" text in FracGeoData.
 * Cargar returns at most one point, labelled with the lot id. It shows a message box for a missing
 * DSN file, a bad format or a database error. Guardar writes the new text in a transaction and
 * then copies it to every LOTE row joined to that record. An all-zero pair clears the text. Both
 * ids are trimmed once in the constructor, so both methods bind the same values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace AsignaUbicacion
{
    public class UbicLote
    {
        private readonly string EmpId;
        private readonly string LoteId;
        private readonly string DsnPath;

        public UbicLote(string empId, string loteId)
        {
            // Recortamos espacios en blanco
            EmpId = empId?.Trim() ?? "";
            // Null ids become "", so later binding never gets a null, and surrounding spaces are
            // removed before the ids are used as parameters.
            LoteId = loteId?.Trim() ?? "";

            DsnPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conexion.DSN");
        }

        public List<Ubicacion> Cargar()
        {
            var lista = new List<Ubicacion>();

            // Unlike the client loaders, this loader tells the user when the DSN file is missing.
            if (!File.Exists(DsnPath))
            {
                MessageBox.Show("No se encontró el archivo de conexión DSN.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return lista;
            }

            try
            {
                using (var conn = new OdbcConnection("FileDSN=" + DsnPath + ";"))
                using (var cmd = new OdbcCommand(@"
SELECT FracGeoData
FROM FRACCION
WHERE FracEmp = ? AND FracId = ?", conn))
                {
                    cmd.Parameters.Add("FracEmp", OdbcType.Char, 8).Value = EmpId;
                    cmd.Parameters.Add("FracId", OdbcType.Char, 50).Value = LoteId;

                    conn.Open();

                    using (var dr = cmd.ExecuteReader())
                    {
                        // Only the first matching row is read. An absent or blank value returns an
                        // empty list with no message.
                        if (dr.Read())
                        {
                            var raw = dr.IsDBNull(0) ? "" : dr.GetString(0).Trim();

                            if (!string.IsNullOrWhiteSpace(raw))
                            {
                                // The text must split into exactly two parts. "-25.2637,-57.5759"
                                // passes, while a decimal-comma value like "-25,2637,-57,5759"
                                // gives four parts and triggers the format warning.
                                var partes = raw.Split(',');

                                // NumberStyles.Any allows surrounding whitespace, so "-25.26,
                                // -57.57" parses. After the split no commas are left for its
                                // thousands-separator rule to act on.
                                if (partes.Length == 2 &&
                                    double.TryParse(partes[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var lat) &&
                                    double.TryParse(partes[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var lon))
                                {
                                    lista.Add(new Ubicacion
                                    {
                                        Name = $"Inmueble: {LoteId}",
                                        Lat = lat,
                                        Lon = lon
                                    });
                                }
                                else
                                {
                                    MessageBox.Show($"Formato inválido en FracGeoData de '{LoteId}': '{raw}'. Esperado: lat,lon",
                                                    "Error de formato", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After a database error the message is shown and the list comes back empty.
                MessageBox.Show("Error al cargar ubicación:\n" + ex.Message, "Error SQL", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return lista;
        }


        /// <summary>
        /// Returns true only when the FRACCION row was updated and the transaction was committed.
        /// </summary>
        public bool Guardar(double lat, double lon)
        {
            if (!File.Exists(DsnPath)) return false;

            // A (0,0) pair is taken to mean clear the position and is stored as "". Otherwise lat
            // -25.2637 and lon -57.5759 are stored as "-25.2637,-57.5759", using dots in any
            // culture.
            string formatted = (lat == 0 && lon == 0)
                ? ""
                : lat.ToString(CultureInfo.InvariantCulture) + "," + lon.ToString(CultureInfo.InvariantCulture);

            try
            {
                using (var conn = new OdbcConnection("FileDSN=" + DsnPath + ";"))
                {
                    conn.Open();
                    // The transaction makes the FRACCION update and the LOTE copy commit together
                    // or not at all.
                    using (var transaction = conn.BeginTransaction())
                    {
                        // 1) Actualizar en FRACCION
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.Transaction = transaction;
                            cmd.CommandText = @"
UPDATE FRACCION
SET FracGeoData = ?
WHERE FracEmp = ? AND FracId = ?";
                            cmd.Parameters.Add("FracGeoData", OdbcType.VarChar, 500).Value = formatted;
                            cmd.Parameters.Add("FracEmp", OdbcType.Char, 8).Value = EmpId;
                            cmd.Parameters.Add("FracId", OdbcType.Char, 50).Value = LoteId;

                            // Zero affected rows means no FRACCION record has this company and id.
                            // The rollback undoes nothing, and false tells the caller nothing was
                            // saved.
                            if (cmd.ExecuteNonQuery() <= 0)
                            {
                                transaction.Rollback();
                                return false;
                            }
                        }
                        // 2) Propagar en LOTE
                        using (var cmd2 = conn.CreateCommand())
                        {
                            cmd2.Transaction = transaction;
                            // This uses UPDATE ... FROM with a JOIN. Inside the transaction
                            // F.FracGeoData already holds the new text, so every joined LOTE row
                            // receives the value just written.
                            cmd2.CommandText = @"
UPDATE L
SET L.LoteGeoData = F.FracGeoData
FROM LOTE L
JOIN FRACCION F
  ON F.FracEmp = L.LoteEmp
 AND F.FracId  = L.LoteFrac
WHERE F.FracEmp = ? AND F.FracId = ?";
                            cmd2.Parameters.Add("FracEmp", OdbcType.Char, 8).Value = EmpId;
                            cmd2.Parameters.Add("FracId", OdbcType.Char, 50).Value = LoteId;
                            // The row count is ignored, so a record with no LOTE rows still
                            // commits and returns true.
                            cmd2.ExecuteNonQuery();
                        }

                        transaction.Commit();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception the transaction is disposed without a commit, so neither update
                // is kept, and the user sees the message.
                MessageBox.Show("Error al actualizar y propagar la ubicación:\n" + ex.Message,
                                "Error SQL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }


    }
}
