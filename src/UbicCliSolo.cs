/*
 * Loads only the client's own map position, found by company and client id, from the ODBC source
 * in Conexion.DSN. One query reads name, latitude text and longitude text, turning NULL into ""
 * and keeping only rows where both coordinates parse with the invariant culture. Every exception
 * is swallowed, so the caller gets an empty or partial list whether the data is missing or the
 * database fails.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.IO;


namespace AsignaUbicacion
{
     /// <summary>Clase para carga solo la ubicación del cliente</summary>
     public class UbicCliSolo
     {
          private readonly string EmpId;
          private readonly int CliId;
          private readonly string DsnPath;

          public UbicCliSolo(string empId, int cliId)
          {
               EmpId = empId;
               CliId = cliId;
               DsnPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conexion.DSN");
          }

          public List<Ubicacion> Cargar()
          {
               var lista = new List<Ubicacion>();
               // A missing DSN file gives an empty list and no message.
               if (!System.IO.File.Exists(DsnPath)) return lista;
               string connStr = "FileDSN=" + DsnPath + ";";

               // Any connection, query or read failure ends loading without a message and returns
               // whatever rows were already added.
               try
               {
                    using (var conn = new OdbcConnection(connStr))
                    using (var cmd = new OdbcCommand(
                        @"SELECT C.CliNom, C.CliPosicionMapLat, C.CliPosicionMapLon
                  FROM CLIENTE C
                  WHERE C.CLIEMP = ? AND C.CLIID = ?", conn))
                    {
                         cmd.Parameters.Add("emp", OdbcType.Char, 8).Value = EmpId;
                         var pCli = cmd.Parameters.Add("cli", OdbcType.Numeric);
                         // Scale 0 with precision 10 matches a whole-number id wide enough for any
                         // int value.
                         pCli.Precision = 10;
                         pCli.Scale = 0;
                         pCli.Value = CliId;

                         conn.Open();
                         using (var dr = cmd.ExecuteReader())
                         {
                              while (dr.Read())
                              {
                                   var nombre = dr.IsDBNull(0) ? "" : dr.GetString(0);
                                   var lat = dr.IsDBNull(1) ? "" : dr.GetString(1);
                                   var lon = dr.IsDBNull(2) ? "" : dr.GetString(2);

                                   // Both coordinates must parse. An empty or NULL coordinate
                                   // therefore drops the row instead of placing it at zero.
                                   if (double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var latDec)
                                       && double.TryParse(lon, NumberStyles.Float, CultureInfo.InvariantCulture, out var lonDec))
                                   {
                                        lista.Add(new Ubicacion { Name = nombre, Lat = latDec, Lon = lonDec });
                                   }
                              }
                         }
                    }
               }
               catch
               {
               }

               return lista;
          }

     }
}
