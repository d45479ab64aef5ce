/*
 * Loads the position of one branch, found by company, client id and branch code, from the ODBC
 * source in Conexion.DSN. The query joins SUCCLI to CLIENTE, so a branch row whose client does not
 * exist is not returned. Names and coordinate text follow the same rules as the client-only
 * loader: NULL becomes "", and a row is kept only when both coordinates parse with the invariant
 * culture. A missing DSN file and every exception give an empty or partial list with no message.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.IO;

namespace AsignaUbicacion
{
     /// <summary>Clase para cargar ubicaciones exlusivamente de sucursales</summary>
     public class UbicCliSuc
     {
          private readonly string EmpId;
          private readonly int CliId;
          /// <summary>
          /// The code is bound as a Char(2) parameter when querying.
          /// </summary>
          private readonly string SucCliSuc;   // “PK” dentro de (EMP,CLIID)
          private readonly string DsnPath;

          public UbicCliSuc(string empId, int cliId, string sucCliSuc)
          {
               EmpId = empId;
               CliId = cliId;
               SucCliSuc = sucCliSuc;
               DsnPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Conexion.DSN");
          }

          public List<Ubicacion> Cargar()
          {
               var lista = new List<Ubicacion>();
               if (!File.Exists(DsnPath)) return lista;
               string connStr = "FileDSN=" + DsnPath + ";";

               // Exceptions are swallowed here, so a database failure looks like a branch with no
               // position.
               try
               {
                    using (var conn = new OdbcConnection(connStr))
                    using (var cmd = new OdbcCommand(
                        @"SELECT S.SucCliSucNom, S.SucCliLatitudMaps, S.SucCliLongitudMaps
                          FROM SUCCLI S
                          INNER JOIN CLIENTE C
                            ON S.SUCCLIEMP = C.CLIEMP
                           AND S.SUCCLIID  = C.CLIID
                            WHERE C.CLIEMP = ?
                              AND C.CLIID  = ?
                             AND S.SUCCLISUC = ?", conn))
                    {
                         cmd.Parameters.Add("emp", OdbcType.Char, 8).Value = EmpId;
                         var pCli = cmd.Parameters.Add("cli", OdbcType.Numeric);
                         pCli.Precision = 10;
                         pCli.Scale = 0;
                         pCli.Value = CliId;
                         // This is the third positional parameter, matching the S.SUCCLISUC = ?
                         // marker. Moving the Add calls out of emp, cli, suc order would bind
                         // values to the wrong columns.
                         cmd.Parameters.Add("suc", OdbcType.Char, 2).Value = SucCliSuc;
                         conn.Open();
                         using (var dr = cmd.ExecuteReader())
                         {
                              while (dr.Read())
                              {
                                   var nombre = dr.IsDBNull(0) ? "" : dr.GetString(0);
                                   var lat = dr.IsDBNull(1) ? "" : dr.GetString(1);
                                   var lon = dr.IsDBNull(2) ? "" : dr.GetString(2);

                                   // NumberStyles.Float accepts "-57.5759" or "-5.75759E1", but a
                                   // comma decimal such as "-57,5759" fails and the branch is left
                                   // out.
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
