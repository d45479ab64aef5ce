/*
 * Loads the locations of one client, taking either its branches or its own position. Cargar opens
 * one connection and first checks with TOP 1 whether any branch row joins to the client. It then
 * runs either the branch query (branch name and coordinates) or the client query (client name and
 * position) on the same connection. NULL text becomes "", and a row is dropped when either
 * coordinate fails invariant-culture parsing. A missing DSN file gives an empty list, and database
 * errors are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.IO;

namespace AsignaUbicacion
{
     /// <summary>Clase para cargar ubicaciones sin importar si el cliente tiene sucursales o no</summary>
     public class UbicCliAll
     {
          private readonly string EmpId;
          private readonly int CliId;
          private readonly string DsnPath;

          public UbicCliAll(string empId, int cliId)
          {
               EmpId = empId;
               CliId = cliId;
               DsnPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conexion.DSN");
          }

          public List<Ubicacion> Cargar()
          {
               var lista = new List<Ubicacion>();
               if (!File.Exists(DsnPath)) return lista;
               var connStr = "FileDSN=" + DsnPath + ";";

               using (var conn = new OdbcConnection(connStr))
               {
                    // The one open connection serves both commands. The check's reader is closed
                    // by its using block before the second command runs.
                    conn.Open();
                    // Primero comprobamos si hay sucursales: devolvemos sólo las sucursales
                    bool hasSuc;
                    using (var chk = new OdbcCommand(
                        @"SELECT TOP 1 1
                          FROM SUCCLI S
                          INNER JOIN CLIENTE C
                            ON S.SUCCLIEMP = C.CLIEMP
                           AND S.SUCCLIID  = C.CLIID
                          WHERE C.CLIEMP = ?
                            AND C.CLIID  = ?", conn))
                    {
                         chk.Parameters.Add("emp", OdbcType.Char, 8).Value = EmpId;
                         // Numeric with precision 10 and scale 0 holds any int, since int.MaxValue
                         // (2147483647) has ten digits.
                         var pCli1 = chk.Parameters.Add("cli", OdbcType.Numeric);
                         pCli1.Precision = 10; pCli1.Scale = 0;
                         pCli1.Value = CliId;
                         // hasSuc is true as soon as one row exists, whatever the coordinates. A
                         // client whose branches all lack coordinates therefore gets an empty
                         // list, never its own position.
                         using (var dr = chk.ExecuteReader()) hasSuc = dr.Read();
                    }

                    var sql = hasSuc
                        ? @"SELECT S.SucCliSucNom, S.SucCliLatitudMaps, S.SucCliLongitudMaps
                        FROM SUCCLI S
                        INNER JOIN CLIENTE C
                          ON S.SUCCLIEMP = C.CLIEMP
                         AND S.SUCCLIID  = C.CLIID
                        WHERE C.CLIEMP = ? AND C.CLIID = ?"
                        : @"SELECT C.CliNom, C.CliPosicionMapLat, C.CliPosicionMapLon
                        FROM CLIENTE C
                        WHERE C.CLIEMP = ? AND C.CLIID = ?";

                    using (var cmd = new OdbcCommand(sql, conn))
                    {
                         // Each command needs its own parameters, added in the same emp-then-cli
                         // order as the two ? markers.
                         cmd.Parameters.Add("emp", OdbcType.Char, 8).Value = EmpId;
                         var pCli2 = cmd.Parameters.Add("cli", OdbcType.Numeric);
                         pCli2.Precision = 10; pCli2.Scale = 0;
                         pCli2.Value = CliId;
                         using (var dr = cmd.ExecuteReader())
                         {
                              while (dr.Read())
                              {
                                   // NULL columns are read as "", as in UbicCliSolo.
                                   var name = dr.IsDBNull(0) ? "" : dr.GetString(0);
                                   var latS = dr.IsDBNull(1) ? "" : dr.GetString(1);
                                   var lonS = dr.IsDBNull(2) ? "" : dr.GetString(2);
                                   // An empty string fails TryParse, so a NULL coordinate drops
                                   // the row instead of plotting it at zero.
                                   if (double.TryParse(latS, NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                                       && double.TryParse(lonS, NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                                   {
                                        lista.Add(new Ubicacion { Name = name, Lat = lat, Lon = lon });
                                   }
                              }
                         }
                    }
               }

               return lista;
          }
     }
}
