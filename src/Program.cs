/*
 * Starts the program: takes the editor folder from the shortcut argument, the remembered folder or
 * the default, and opens the main window on it, in English unless the user's language is Portuguese.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

static class Program
{
    // Pasta do programa: a pasta lembrada do editor e a instalação do SAP achada.
    static readonly string PastaConfig = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TemasAbap");
    public static readonly string ArquivoConfig = Path.Combine(PastaConfig, "pasta.txt");
    public static readonly string ArquivoInstalacao = Path.Combine(PastaConfig, "instalacao.txt");

    [STAThread]
    static void Main(string[] args)
    {
        L.Ingles = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != "pt";
        Application.EnableVisualStyles();
        Application.Run(new Janela(Instalador.PastaInicial(args.Length > 0 ? args[0] : null, ArquivoConfig)));
    }
}
