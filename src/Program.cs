using System;
using System.Windows.Forms;
using System.Net;

namespace AsignaUbicacion
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Forces TLS 1.2 for outgoing HTTPS connections made from this process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // All six positional arguments are required even when the module does not use them;
            // unused ones are passed as placeholders.
            if (args.Length < 6)
            {
                MessageBox.Show(
                    "Uso: AsignaUbicacion.exe <modulo> <modo> <empid> <cliid> <suclisuc> <loteid>",
                    "Parámetros faltantes", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Module and mode are upper-cased so that the form can compare them without regard to
            // case.
            var modulo = args[0].ToUpper();
            var modo = args[1].ToUpper();
            var empId = args[2];
            var sucCliSuc = args[4];
            var loteId = args[5];
            // cliid must be an integer because the loaders bind it as NUMERIC(10,0).
            if (!int.TryParse(args[3], out var cliId))
            {
                MessageBox.Show("Valor de cliid inválido.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var form = new Form1(
                modulo,  // CLI o INM
                modo,    // DSP o UPD
                empId,
                cliId,
                sucCliSuc, // vacío: ubicación del cliente, no de una sucursal
                loteId   // solo en INM
            );
            // Con un módulo no soportado el constructor ya cerró (y liberó) el formulario.
            if (!form.IsDisposed) Application.Run(form);
        }
    }
}
