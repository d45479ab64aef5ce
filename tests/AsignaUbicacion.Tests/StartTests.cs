/*
 * Starts the program through its entry point with bad arguments and expects one message box and no
 * window.
 */
using Xunit;

namespace AsignaUbicacion.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData(new[] { "CLI", "DSP" },
            "Parámetros faltantes: Uso: AsignaUbicacion.exe <modulo> <modo> <empid> <cliid> <suclisuc> <loteid>")]
        [InlineData(new[] { "CLI", "DSP", "EMP1", "x", "", "" }, "Error: Valor de cliid inválido.")]
        [InlineData(new[] { "XXX", "DSP", "EMP1", "0", "", "" }, "Error: Módulo no soportado.")]
        public void Main_WithBadArguments_ShowsTheMessageAndEndsWithoutWindow(string[] args, string message)
        {
            // Invoking the entry point runs Main as the executable would; Capture answers the box
            // so Main can return.
            var messages = Ui.Capture(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { args }));

            Assert.Equal(new[] { message }, messages);
        }
    }
}
