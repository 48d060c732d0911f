/*
 * Checks, with xUnit, the choice of starting folder, the listing and reading of colour files,
 * contrast, applying with a backup, restoring, the SAP GUI wait and the English texts. Most tests
 * work on Editor(), a fresh copy of the stubs editor folder inside a new temp folder, so each test
 * can write freely. Stubs is found once by climbing from the test binary folder to the first
 * parent that holds a stubs folder. The wait test starts the stubs saplogon as a real process and
 * kills it in a finally block so it cannot outlive the test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The stand-in saplogon would make every other write refuse, so nothing runs in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Testes
{
    static readonly string Stubs = Raiz();

    static string Raiz()
    {
        string d = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(d, "stubs"))) d = Path.GetDirectoryName(d);
        return Path.Combine(d, "stubs");
    }

    // Uma cópia da pasta de exemplo, para gravar à vontade.
    static Instalador Editor()
    {
        // A new GUID folder for each call keeps the copies apart, and the editor subfolder leaves
        // room beside it for files such as the vazia folder.
        string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "editor");
        Directory.CreateDirectory(pasta);
        foreach (string f in Directory.GetFiles(Path.Combine(Stubs, "editor")))
            File.Copy(f, Path.Combine(pasta, Path.GetFileName(f)));
        return new Instalador(pasta);
    }

    /// <summary>
    /// First throws when no ready theme has the id, so the test fails at once.
    /// </summary>
    static Tema Pronto(string id) { return Catalogo.Prontos().First(t => t.Id == id); }

    [Fact]
    public void InicioUsaArgumentoDepoisPastaLembradaSoComArquivo()
    {
        Instalador editor = Editor();
        string config = Path.Combine(editor.RaizBackup, "..", "config.txt");
        // An argument wins over the remembered folder and is returned unchanged.
        Assert.Equal("/x", Instalador.PastaInicial("/x", config));
        Janela.ArquivosLembrando(editor, config);
        Assert.Equal(editor.Pasta, Instalador.PastaInicial(null, config));
        string vazia = Path.Combine(editor.Pasta, "..", "vazia");
        Directory.CreateDirectory(vazia);
        // An empty folder lists nothing, so the next check still finds the editor folder
        // remembered.
        Assert.Empty(Janela.ArquivosLembrando(new Instalador(vazia), config));
        Assert.Equal(editor.Pasta, Instalador.PastaInicial(null, config));
    }

    [Fact]
    public void ListaOsArquivosDeCoresEMeuSap()
    {
        Instalador editor = Editor();
        // A hyphenated copy must not be listed as a colour file.
        File.WriteAllText(Path.Combine(editor.Pasta, "abap_spec-copia.xml"), "x");
        Assert.Equal(new[] { "abap_spec.xml", "abap_spec_escuro.xml" }, editor.Arquivos().OrderBy(n => n));
        Tema meu = Janela.MeuSap(Path.Combine(editor.Pasta, "abap_spec_escuro.xml"));
        Assert.True(meu.EhMeuSap);
        Assert.Equal("#000000", meu.Cores[Catalogo.Indice("fundo")]);
        Assert.Equal("#00ff00", meu.Cores[Catalogo.Indice("comentarios")]);
    }

    [Fact]
    public void ContrasteDoTextoSobreOFundo()
    {
        // The nostalgia theme is expected to reach 21:1, and equal greys must give exactly 1 to
        // three decimals.
        Assert.Contains("21", Janela.Contraste(Pronto("nostalgia")));
        Assert.Equal(1.0, ArquivoCores.Contraste("#808080", "#808080"), 3);
    }

    [Fact]
    public void AplicaOTemaComBackupDentroDaRaizEAvisaAsAusentes()
    {
        Instalador editor = Editor();
        string antes = File.ReadAllText(Path.Combine(editor.Pasta, "abap_spec.xml"));
        List<string> ausentes;
        string backup = editor.AplicarComAusentes("abap_spec.xml", Pronto("dracula").Cores, out ausentes);
        Assert.Empty(ausentes);
        Assert.Equal(Pronto("dracula").Cores, Janela.MeuSap(Path.Combine(editor.Pasta, "abap_spec.xml")).Cores);
        // The backup must sit directly inside RaizBackup and hold the file as it was before.
        Assert.Equal(Path.Combine(editor.RaizBackup, Path.GetFileName(backup)), backup);
        Assert.Equal(antes, File.ReadAllText(Path.Combine(backup, "abap_spec.xml")));
        // Nord on the dark file reports the one colour that file has no place for, while dracula
        // fit the plain file entirely.
        editor.AplicarComAusentes("abap_spec_escuro.xml", Pronto("nord").Cores, out ausentes);
        Assert.Equal(new[] { "Região do usuário" }, ausentes);
    }

    [Fact]
    public void RecusaArquivoInvalidoSemDeixarBackup()
    {
        Instalador editor = Editor();
        File.WriteAllText(Path.Combine(editor.Pasta, "abap_spec_outro.xml"), "<XMLConfigSettings><FILEINFO/></XMLConfigSettings>");
        List<string> ausentes;
        Assert.Throws<Exception>(() => editor.AplicarComAusentes("abap_spec_outro.xml", Pronto("nord").Cores, out ausentes));
        Assert.Throws<Exception>(() => Janela.MeuSap(Path.Combine(editor.Pasta, "abap_spec_outro.xml")));
        // Validation must fail before any backup is made, as the empty listing confirms.
        Assert.Empty(editor.ListarBackups());
    }

    [Fact]
    public void RestauraAsCoresAnterioresEListaOBackupDeAntes()
    {
        Instalador editor = Editor();
        string arquivo = Path.Combine(editor.Pasta, "abap_spec.xml");
        string[] antes = Janela.MeuSap(arquivo).Cores;
        List<string> ausentes;
        string backup = editor.AplicarComAusentes("abap_spec.xml", Pronto("dracula").Cores, out ausentes);
        // Two colour files are restored, and restoring adds its own backup, which is listed first.
        Assert.Equal(2, editor.Restaurar(backup));
        Assert.Equal(antes, Janela.MeuSap(arquivo).Cores);
        Assert.Equal(2, editor.ListarBackups().Length);
        Assert.EndsWith("antes-de-restaurar", editor.ListarBackups()[0]);
    }

    [Fact]
    public void RecusaBackupSemArquivoDeCoresValido()
    {
        Instalador editor = Editor();
        string vazio = Path.Combine(editor.RaizBackup, "vazio");
        Directory.CreateDirectory(vazio);
        // A folder without a colour file and one with invalid XML are both refused, and neither
        // attempt adds a backup.
        Assert.Throws<Exception>(() => editor.Restaurar(vazio));
        File.WriteAllText(Path.Combine(vazio, "abap_spec.xml"), "<x/>");
        Assert.Throws<Exception>(() => editor.Restaurar(vazio));
        Assert.Equal(new[] { vazio }, editor.ListarBackups());
    }

    [Fact]
    public void EsperaVeOSapAbertoEDepoisFechado()
    {
        Instalador editor = Editor();
        string instalacao = Path.Combine(editor.RaizBackup, "..", "instalacao.txt");
        var localizacao = new Localizacao();
        using (Process sap = Process.Start(Path.Combine(Stubs, "sap", "saplogon")))
        {
            try
            {
                // Gives the saplogon process time to start before it is looked for.
                Thread.Sleep(300);
                Assert.Equal("saplogon", editor.SapAberto());
                Assert.InRange(editor.EstadoUsuarioSap(), 0, 2);
                List<string> ausentes;
                // While it runs, every write is refused with exactly the FecheOSap message.
                Exception erro = Assert.Throws<Exception>(() => editor.AplicarComAusentes("abap_spec.xml", Pronto("nord").Cores, out ausentes));
                Assert.Equal(Instalador.FecheOSap("saplogon"), erro.Message);
                // Olhar returns false while SAP GUI runs, yet already finds the installation
                // folder and remembers it.
                Assert.False(Espera.Olhar(localizacao, editor, instalacao));
                Assert.Equal(Path.Combine(Stubs, "sap"), localizacao.Pasta);
                Assert.True(Instalador.InstalacaoLembrada(instalacao));
            }
            finally { sap.Kill(); sap.WaitForExit(); }
        }
        // Once the process is killed and has exited, the same step reports SAP GUI closed.
        Assert.True(Espera.Olhar(localizacao, editor, instalacao));
    }

    [Fact]
    public void MensagemEmInglesSoComInglesLigado()
    {
        // L.Ingles is static, so the finally block sets it back to false for the other tests.
        try
        {
            L.Ingles = true;
            Assert.StartsWith("Close SAP GUI completely first", Instalador.FecheOSap("saplogon"));
            Assert.Contains("(running: saplogon)", Instalador.FecheOSap("saplogon"));
            L.Ingles = false;
            Assert.StartsWith("Feche o SAP GUI por completo antes", Instalador.FecheOSap("saplogon"));
        }
        finally { L.Ingles = false; }
    }

    [Fact]
    public void FrasesInglesasTemOsMesmosMarcadores()
    {
        // Collects each {n} marker with any format, such as {0:0.0}, sorted so that a translation
        // may reorder markers but not drop or change one.
        Func<string, string[]> marcadores = texto => Regex.Matches(texto, @"\{\d+[^}]*\}").Cast<Match>().Select(m => m.Value).OrderBy(m => m).ToArray();
        foreach (var par in L.En) Assert.Equal(marcadores(par.Key), marcadores(par.Value));
    }
}
