/*
 * The main window: the abap_spec*.xml files of the editor folder, "Meu SAP" and the ready themes,
 * a preview of the selected theme with its text/background contrast, and the button that applies
 * it, and the backups of the folder to restore one. The "Ajuda" menu chooses the editor folder by
 * hand or waits for SAP GUI to be found. Everything it changes goes through Instalador.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Replaced on every Carregar, so every other method works on the folder loaded last.
/// </summary>
public class Janela : Form
{
    Instalador instalador;
    readonly Label pasta = new Label { Dock = DockStyle.Top, Height = 48 };
    readonly ComboBox arquivos = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
    readonly ListBox temas = new ListBox { Dock = DockStyle.Left, Width = 220 };
    readonly TableLayoutPanel amostras = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 5 };
    readonly Label contraste = new Label { Dock = DockStyle.Bottom, Height = 24 };
    readonly ListBox backups = new ListBox { Dock = DockStyle.Fill };
    /// <summary>
    /// Holds the full backup paths in the same order as the file names shown in backups, so a list
    /// index maps straight back to a path in Restaurar.
    /// </summary>
    string[] caminhosBackup = new string[0];
    readonly Button encontrar = new Button { Dock = DockStyle.Top, Height = 32 };

    public Janela(string pastaInicial)
    {
        Text = "Temas ABAP " + Versao.Numero;
        Size = new Size(900, 560);
        // Adds five row styles of 20% and, on the first three passes only, three column styles of
        // 33.3%, matching the grid's RowCount and ColumnCount.
        for (int i = 0; i < 5; i++)
        {
            amostras.RowStyles.Add(new RowStyle(SizeType.Percent, 20));
            if (i < 3) amostras.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3f));
        }
        var aplicar = new Button { Dock = DockStyle.Bottom, Height = 32, Text = L.T("Aplicar o tema") };
        aplicar.Click += delegate { Aplicar(); };
        arquivos.SelectedIndexChanged += delegate { LerTemas(); };
        temas.SelectedIndexChanged += delegate { Mostrar(); };
        var restaurar = new Button { Dock = DockStyle.Bottom, Height = 32, Text = L.T("Restaurar o backup") };
        restaurar.Click += delegate { Restaurar(); };
        var lateral = new Panel { Dock = DockStyle.Right, Width = 260 };
        // backups comes first in the list, so as the Fill control it gets the space left after the
        // bottom button and the top label are docked.
        lateral.Controls.AddRange(new Control[] { backups, restaurar, new Label { Dock = DockStyle.Top, Text = L.T("Backups") } });
        var ajuda = new ToolStripMenuItem(L.T("Ajuda"));
        ajuda.DropDownItems.Add(L.T("Escolher a pasta do editor manualmente..."), null, delegate { Escolher(); });
        ajuda.DropDownItems.Add(L.T("Encontrar o SAP GUI aberto..."), null, delegate { Encontrar(); });
        var menu = new MenuStrip();
        menu.Items.Add(ajuda);
        encontrar.Text = L.T("Encontrar o SAP GUI aberto...");
        encontrar.Click += delegate { Encontrar(); };
        // Docking is laid out from the end of this list backwards, so menu, pasta, encontrar and
        // arquivos stack down from the top, temas and lateral take the sides, and amostras, listed
        // first, fills what remains.
        Controls.AddRange(new Control[] { amostras, contraste, aplicar, lateral, temas, arquivos, encontrar, pasta, menu });
        MainMenuStrip = menu;
        // Runs last, after every control and handler exists, because loading fires the selection
        // handlers that fill temas and amostras.
        Carregar(pastaInicial);
    }

    // Lembra a pasta só quando ela tem arquivo de cores (veja PastaInicial).
    public static string[] ArquivosLembrando(Instalador instalador, string arquivoConfig)
    {
        string[] nomes = instalador.Arquivos();
        // An empty or wrong folder never overwrites the remembered one; the first test shows the
        // earlier folder surviving a call on an empty folder.
        if (nomes.Length > 0) Instalador.LembrarPasta(arquivoConfig, instalador.Pasta);
        return nomes;
    }

    void Carregar(string novaPasta)
    {
        instalador = new Instalador(novaPasta);
        string[] nomes = ArquivosLembrando(instalador, Program.ArquivoConfig);
        // With colour files the label names the folder; otherwise SemArquivo is told whether SAP
        // GUI is installed or an installation was remembered by the wait dialog.
        pasta.Text = nomes.Length > 0 ? L.F("Pasta do editor: {0}", instalador.Pasta) : Instalador.SemArquivo(instalador.Pasta,
            Instalador.SapInstalado() || Instalador.InstalacaoLembrada(Program.ArquivoInstalacao));
        encontrar.Visible = nomes.Length == 0;
        arquivos.Items.Clear();
        arquivos.Items.AddRange(nomes);
        // Selecting the first name fires SelectedIndexChanged, which calls LerTemas; with no names
        // LerTemas is called directly so the ready themes still appear.
        if (nomes.Length > 0) arquivos.SelectedIndex = 0; else LerTemas();
        ListarBackups();
    }

    void Escolher()
    {
        // The dialog opens on the current folder, and nothing is reloaded unless the user
        // confirms.
        using (var dialogo = new FolderBrowserDialog { SelectedPath = instalador.Pasta })
            if (dialogo.ShowDialog(this) == DialogResult.OK) Carregar(dialogo.SelectedPath);
    }

    void Encontrar()
    {
        using (var espera = new Espera(instalador)) espera.ShowDialog(this);
        // Reloads the same folder after the modal wait closes, so the label's installation check
        // sees an installation the wait may have remembered.
        Carregar(instalador.Pasta);
    }

    void ListarBackups()
    {
        caminhosBackup = instalador.ListarBackups();
        backups.Items.Clear();
        backups.Items.AddRange(caminhosBackup.Select(b => (object)Path.GetFileName(b)).ToArray());
    }

    // As cores que o arquivo tem agora; exceção quando ele não é um arquivo de cores válido.
    public static Tema MeuSap(string caminho)
    {
        // Size is checked before the file is read, and the text decoded with ArquivoCores.Bytes is
        // validated before its colours are read; any failure throws.
        ArquivoCores.ValidarTamanho(caminho);
        string xml = ArquivoCores.Bytes.GetString(File.ReadAllBytes(caminho));
        ArquivoCores.Validar(xml);
        return new Tema(L.T("Meu SAP"), ArquivoCores.Ler(xml), false) { EhMeuSap = true, Origem = caminho };
    }

    void LerTemas()
    {
        temas.Items.Clear();
        if (arquivos.SelectedItem != null)
        {
            // A file that fails to load puts its error message in the list instead of a Tema, so
            // selecting that item clears the preview and Aplicar does nothing.
            try { temas.Items.Add(MeuSap(Path.Combine(instalador.Pasta, (string)arquivos.SelectedItem))); }
            catch (Exception erro) { temas.Items.Add(erro.Message); }
        }
        temas.Items.AddRange(Catalogo.Prontos().ToArray());
        // Selecting the first item fires Mostrar, so the preview always follows a reload.
        temas.SelectedIndex = 0;
    }

    public static string Contraste(Tema tema)
    {
        // Identical colours give a ratio of 1, shown as 1.0:1; the test expects 21 for the
        // nostalgia theme.
        double razao = ArquivoCores.Contraste(tema.Cores[Catalogo.Indice("texto")], tema.Cores[Catalogo.Indice("fundo")]);
        return L.F("Contraste do texto sobre o fundo: {0:0.0}:1", razao);
    }

    void Mostrar()
    {
        var tema = temas.SelectedItem as Tema;
        amostras.Controls.Clear();
        contraste.Text = tema == null ? "" : Contraste(tema);
        if (tema == null) return;
        for (int i = 0; i < tema.Cores.Length; i++)
        {
            Color cor = ColorTranslator.FromHtml(tema.Cores[i]);
            // Text is black when the swatch contrasts with black above 4.5:1 and white otherwise,
            // so the label stays readable on light and dark colours.
            amostras.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, BackColor = cor,
                ForeColor = ArquivoCores.Contraste(tema.Cores[i], "#000000") > 4.5 ? Color.Black : Color.White, Text = L.T(Catalogo.Rotulos[i]) + "\n" + tema.Cores[i] });
        }
    }

    void Aplicar()
    {
        var tema = temas.SelectedItem as Tema;
        // Nothing happens unless a real Tema, not an error message, and a colour file are both
        // selected.
        if (tema == null || arquivos.SelectedItem == null) return;
        try
        {
            List<string> ausentes;
            // Returns the path of the folder backup and fills ausentes with the colour names the
            // file has no place for.
            string backup = instalador.AplicarComAusentes((string)arquivos.SelectedItem, tema.Cores, out ausentes);
            string texto = L.F("Tema aplicado. Backup da pasta em: {0}", backup);
            // The missing names come back in Portuguese, as the test's Região do usuário shows,
            // and are translated here through L.T.
            if (ausentes.Count > 0) texto += "\n\n" + L.F("O arquivo não tem lugar para: {0}", string.Join(", ", ausentes.Select(L.T)));
            MessageBox.Show(this, texto, Text);
            // Rereading refreshes Meu SAP with the colours just written, and relisting shows the
            // new backup.
            LerTemas();
            ListarBackups();
        }
        catch (Exception erro) { MessageBox.Show(this, erro.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
    }

    void Restaurar()
    {
        if (backups.SelectedIndex < 0) return;
        // The index maps into caminhosBackup because both were filled together in ListarBackups.
        string backup = caminhosBackup[backups.SelectedIndex];
        if (MessageBox.Show(this, L.F("Restaurar os arquivos de cores do backup {0}?", Path.GetFileName(backup)), Text,
            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        try
        {
            // Restaurar returns the number of files restored, two for the test folder, and also
            // leaves a backup named antes-de-restaurar.
            MessageBox.Show(this, L.F("Arquivos de cores restaurados: {0}", instalador.Restaurar(backup)), Text);
            LerTemas();
            ListarBackups();
        }
        catch (Exception erro) { MessageBox.Show(this, erro.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
    }
}
