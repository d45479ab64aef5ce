/*
 * Declares the data shapes exchanged around a map view: filter inputs, per-point metadata,
 * dropdown options, UI defaults, license and branch details, uppercase-keyed client records for
 * JSON, and a per-marker record that joins a client with its licenses and branches. The types hold
 * data only, with no logic beyond default initializers. String fields mostly default to an empty
 * string, and the JSON client record starts with empty lists, so readers of fresh instances meet
 * fewer nulls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.Web.WebView2.WinForms;

namespace AsignaUbicacion
{
    public class FilterParams
    {
        /// <summary>
        /// Every string filter defaults to an empty string rather than null, so callers can test
        /// for "not set" by comparing with "".
        /// </summary>
        public string EmpId { get; set; } = "";          // TIPOCLI.TIPOCLIEMP (y sucursal.empId)
        public string Q { get; set; } = "";              // búsqueda por nombre
        public string CliRubro { get; set; } = "";       // CHAR(8) o vacío
        public string CliTip { get; set; } = "";         // número como string o vacío
        /// <summary>
        /// These numeric defaults apply whenever a caller leaves the fields unset; what each number
        /// selects is decided by the code that reads them.
        /// </summary>
        public int CliReg { get; set; } = 2;
        public int CliMoroso { get; set; } = 3;
        public int CliEstadoCarga { get; set; } = 3;
        public int RangoAlfa { get; set; } = 1;
    }

    /// <summary>
    /// The property names are lowercase, so default serialization emits them exactly as written;
    /// tipoCliId is nullable, which lets a missing type be told apart from 0.
    /// </summary>
    internal class PointMeta
    {
        public int registro { get; set; }
        public int estado { get; set; }
        public int carga { get; set; }
        public int? tipoCliId { get; set; }
        public string rubroId { get; set; } = "";
        public bool hasLocation { get; set; }
    }

    /// <summary>
    /// A value and label pair, both defaulting to an empty string.
    /// </summary>
    internal class Option
    {
        public string value { get; set; } = "";
        public string label { get; set; } = "";
    }

    /// <summary>
    /// Here cliTip is int?, while FilterParams.CliTip is a string, so moving a value between the
    /// two needs parsing.
    /// </summary>
    internal class UiDefaults
    {
        public int rangoAlfa { get; set; }
        public int ubicData { get; set; }
        public int cliEstadoCarga { get; set; }
        public int cliMoroso { get; set; }
        public int cliReg { get; set; }
        public int? cliTip { get; set; }
        public string cliRubro { get; set; } = "";
    }

    // ===== Licencia =====
    internal class LicenciaDto
    {
        /// <summary>
        /// Every field except the description is nullable, so a license row with missing columns
        /// can still be represented.
        /// </summary>
        public int? tipoCliId { get; set; }
        public string tipoCliDesc { get; set; } = "";
        public short? licTipo { get; set; }
        public short? licServ { get; set; }
        public int? licCant { get; set; }
        public DateTime? licFec { get; set; }
        public short? licEstado { get; set; }
    }

    /// <summary>
    /// FECHAALTA is a string rather than a DateTime, so its date format is fixed by whatever code
    /// fills it.
    /// </summary>
    public class LicenciaJson
    {
        public int? TIPOSISTEMAID { get; set; }
        public string NOMBRELICENCIA { get; set; }
        public string FECHAALTA { get; set; }
    }

    public class SucursalJson
    {
        public string SUCURSALID { get; set; }
        public string NOMBRESUCURSAL { get; set; }
        public string SUCURSALTEL { get; set; }
        public string SUCURSALDIR { get; set; }
        public string SUCURSALMAIL { get; set; }
        /// <summary>
        /// Nullable coordinates allow a branch that has no position.
        /// </summary>
        public double? LAT { get; set; }
        public double? LON { get; set; }
    }

    public class ClienteJson
    {
        public string RUC { get; set; }
        public string NOMBRE { get; set; }
        public string TELEFONO { get; set; }
        public string CONTACTO { get; set; }
        public string EMAIL { get; set; }
        public int? TIPOCLI_ID { get; set; }
        public string TIPOCLIDESC { get; set; }
        public string RUBRO_ID { get; set; }
        public string RUBRODESC { get; set; }
        public double? LAT { get; set; }
        public double? LON { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can add to them without a null check.
        /// </summary>
        public List<SucursalJson> SUCURSALES { get; set; } = new List<SucursalJson>();
        public List<LicenciaJson> LICENCIAS { get; set; } = new List<LicenciaJson>();
    }


    // === Licencias: estructura que devolvemos por marcador (cliente) ===
    public class LicenciaDet
    {
        /// <summary>
        /// Carries the same fields as LicenciaDto, with PascalCase names.
        /// </summary>
        public int? TipoCliId { get; set; }
        public string TipoCliDesc { get; set; }
        public short? LicTipo { get; set; }
        public short? LicServ { get; set; }
        public int? LicCant { get; set; }
        public DateTime? LicFec { get; set; }
        public short? LicEstado { get; set; }
    }

    // === Sucursales: estructura que devolvemos ===
    public class BranchDet
    {
        public string IdChar { get; set; }     // SUCURSALID (CHAR(8))
        public string Nombre { get; set; }     // NOMBRESUCURSAL
        public double? Lat { get; set; }       // LAT (double)
        public double? Lng { get; set; }       // LON (double)
    }

    // === Ubicacion: cliente con licencias y sucursales ===
    public class UbicacionDet
    {
        // Marker (cliente)
        public string Name { get; set; }
        /// <summary>
        /// Unlike the branch coordinates, these are non-nullable and default to 0 when unset.
        /// </summary>
        public double Lat { get; set; }
        public double Lon { get; set; }

        // Extras del cliente
        public string CliRuc { get; set; }
        public string CliNom { get; set; }
        public string CliTel { get; set; }
        public string CliContacto { get; set; }
        public string CliMail { get; set; }
        public string TipoCliDesc { get; set; }
        public string RubroDesc { get; set; }
        public int? TipoCliId { get; set; }    // usado para colorear
        public string RubroId { get; set; }
        public List<LicenciaDet> Licencias { get; set; }

        // Sucursales
        public bool IsBranch { get; set; }
        public string SucursalId { get; set; }                // CHAR(8)
        public string SucursalNom { get; set; }
        /// <summary>
        /// Neither flag nor count is computed from Branches, so whoever fills this record must keep
        /// them consistent with that list.
        /// </summary>
        public bool HasBranches { get; set; }                 // badge "S"
        public int BranchesCount { get; set; }                // cantidad
        public List<BranchDet> Branches { get; set; }         // lista de sucursales

        // ownerId
        public int CliId { get; set; }
    }
}
