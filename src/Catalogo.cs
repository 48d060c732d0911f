/*
 * Holds a fixed catalogue of editor colour elements and ready-made colour schemes. Four parallel
 * arrays describe each element by position: an internal key, a display label, a settings entry id
 * and the attribute it writes. Indice turns a key into that shared position. Prontos builds the
 * schemes, and each scheme's colour list uses the same positions, so one index links a colour to
 * its label, entry and attribute.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Static only, with no instance state; every array is read-only as a reference, but its elements
/// can still be overwritten by callers.
/// </summary>
public static class Catalogo {
  /// <summary>
  /// Defines the positions shared by every other array and by each scheme's colours; all hold 15
  /// entries, so inserting or reordering here needs the same edit in every parallel list.
  /// </summary>
  public static readonly string[] Chaves = new string[] {
    "fundo",
    "texto",
    "fundoSomenteLeitura",
    "linhaAtual",
    "selecaoTexto",
    "selecaoFundo",
    "numeroLinha",
    "margem",
    "comentarios",
    "palavrasChave",
    "textos",
    "numeros",
    "operadores",
    "simbolos",
    "regiao"
  };

  /// <summary>
  /// Display labels, matched to Chaves by position; e.g. index 4, "selecaoTexto", shows as "Texto
  /// selecionado".
  /// </summary>
  public static readonly string[] Rotulos = new string[] {
    "Fundo",
    "Texto normal",
    "Fundo em exibição",
    "Linha atual",
    "Texto selecionado",
    "Fundo da seleção",
    "Número da linha",
    "Margem de seleção",
    "Comentários",
    "Palavras-chave",
    "Textos (strings)",
    "Números",
    "Operadores",
    "Símbolos",
    "Região do usuário"
  };

  /// <summary>
  /// Settings entry ids by position. Some ids repeat ("30" at 0 and 1, "2" at 4 and 5), so an id
  /// alone does not identify an element; the pair with Atributos does.
  /// </summary>
  public static readonly string[] Ids = new string[] {
    "30",
    "30",
    "9",
    "5",
    "2",
    "2",
    "4",
    "1",
    "31",
    "52",
    "33",
    "32",
    "55",
    "70",
    "20"
  };

  /// <summary>
  /// Names which colour of an entry is set: "bkclr" for the background and "clr" for the
  /// foreground, e.g. entry "30" gets bkclr from fundo and clr from texto.
  /// </summary>
  public static readonly string[] Atributos = new string[] {
    "bkclr",
    "clr",
    "clr",
    "bkclr",
    "clr",
    "bkclr",
    "clr",
    "clr",
    "clr",
    "clr",
    "clr",
    "clr",
    "clr",
    "clr",
    "clr"
  };

  /// <summary>
  /// Searches Chaves with exact, case-sensitive matching and returns -1 for an unknown or null key,
  /// which callers must check before indexing. Example: "selecaoFundo" gives 5, so Ids[5] is "2",
  /// Atributos[5] is "bkclr", and in the "vscode" scheme the colour is "#264f78".
  /// </summary>
  public static int Indice(string chave) {
    return Array.IndexOf(Chaves, chave);
  }

  /// <summary>
  /// Builds a new list on every call, so callers can change their copy without affecting later
  /// calls; it holds 15 schemes, each with an id, a display name, 15 colours and a flag.
  /// </summary>
  public static List<Tema> Prontos() {
    // Colours are "#rrggbb" text in Chaves order, so the n-th colour of a scheme belongs to
    // Rotulos[n], Ids[n] and Atributos[n].
    return new List<Tema> {
      new Tema("preto", "Preto clássico", new[] {
        "#000000", "#c0c0c0", "#004040", "#282828",
        "#ffffff", "#306897", "#388e8e", "#333333",
        "#00ff00", "#40e0d0", "#ffff00", "#ffff00",
        "#ffffff", "#808080", "#7b7bc0" }, true),

      new Tema("obsidiana", "Obsidiana GALVEREX", new[] {
        "#0b0e14", "#e6edf3", "#141926", "#192133",
        "#090b10", "#f59e0b", "#8b9ab0", "#232c40",
        "#8c9fb8", "#f59e0b", "#4ade80", "#fb7185",
        "#fca5a5", "#94a3b8", "#60a5fa" }, true),

      new Tema("vscode", "VS Code escuro", new[] {
        "#1e1e1e", "#d4d4d4", "#252526", "#2a2d2e",
        "#ffffff", "#264f78", "#858585", "#333333",
        "#6a9955", "#569cd6", "#ce9178", "#b5cea8",
        "#d4d4d4", "#808080", "#c586c0" }, true),

      new Tema("dracula", "Dracula", new[] {
        "#282a36", "#f8f8f2", "#21222c", "#44475a",
        "#f8f8f2", "#44475a", "#6272a4", "#343746",
        "#6272a4", "#ff79c6", "#f1fa8c", "#bd93f9",
        "#ff79c6", "#f8f8f2", "#8be9fd" }, true),

      new Tema("nord", "Nord", new[] {
        "#2e3440", "#d8dee9", "#292e39", "#3b4252",
        "#eceff4", "#434c5e", "#4c566a", "#3b4252",
        "#616e88", "#81a1c1", "#a3be8c", "#b48ead",
        "#81a1c1", "#eceff4", "#8fbcbb" }, true),

      new Tema("tokyonight", "Tokyo Night", new[] {
        "#1a1b26", "#c0caf5", "#1f2335", "#24283b",
        "#ffffff", "#33467c", "#7a84a8", "#292e42",
        "#838db8", "#bb9af7", "#9ece6a", "#ff9e64",
        "#89ddff", "#9aa5ce", "#7dcfff" }, true),

      new Tema("catppuccin", "Catppuccin Mocha", new[] {
        "#1e1e2e", "#cdd6f4", "#242438", "#2b2b40",
        "#1e1e2e", "#89b4fa", "#8990ad", "#313244",
        "#9399b2", "#cba6f7", "#a6e3a1", "#fab387",
        "#89dceb", "#a6adc8", "#f5c2e7" }, true),

      new Tema("cafequente", "Café Quente", new[] {
        "#1d2021", "#ebdbb2", "#262321", "#2e2b29",
        "#1d2021", "#fabd2f", "#928374", "#3c3836",
        "#a89984", "#fb6a56", "#b8bb26", "#d3869b",
        "#fe8019", "#bdae93", "#83a598" }, true),

      new Tema("esmeralda", "Esmeralda Noturna", new[] {
        "#0d1b18", "#d8f3dc", "#132622", "#18302b",
        "#091512", "#34d399", "#7ba396", "#1e3a34",
        "#84b0a1", "#34d399", "#fde047", "#fb923c",
        "#67e8f9", "#94b8ac", "#a78bfa" }, true),

      new Tema("papelclaro", "Papel Claro", new[] {
        "#faf8f2", "#1f2937", "#eef2f6", "#efe9da",
        "#ffffff", "#2563eb", "#64748b", "#e5dfd0",
        "#576b5c", "#1d4ed8", "#166534", "#9a3412",
        "#be123c", "#475569", "#6d28d9" }, true),

      new Tema("nostalgia", "Nostalgia", new[] {
        "#ffffff", "#000000", "#dfebf5", "#ffffff",
        "#ffffff", "#306897", "#0000ff", "#f2ecd9",
        "#0063a4", "#000000", "#000000", "#000000",
        "#000000", "#808080", "#7b7bc0" }, true),

      new Tema("tbdark", "TB Dark", new[] {
        "#252525", "#c0c0c0", "#000000", "#3c3c3c",
        "#ffffff", "#ff8040", "#6c6c6c", "#f2ecd9",
        "#808080", "#88c4ff", "#98fb98", "#fde24d",
        "#98fb98", "#c0c0c0", "#7b7bc0" }, true),

      new Tema("onedark", "One Dark", new[] {
        "#202328", "#abb1be", "#3e444d", "#2c313d",
        "#202328", "#abb1be", "#4b5363", "#f2ecd9",
        "#5b6573", "#c579db", "#98c27c", "#3399ff",
        "#e0ccf9", "#808080", "#7b7bc0" }, true),

      new Tema("citrusgrove", "Citrus Grove", new[] {
        "#004040", "#ffffe0", "#282828", "#4c4c4c",
        "#ffffff", "#306897", "#ffff00", "#f2ecd9",
        "#808080", "#3cb371", "#40e0d0", "#3399ff",
        "#ffd700", "#808080", "#7b7bc0" }, true),

      new Tema("sap760", "Padrão SAP 7.60", new[] {
        "#ffffff", "#000000", "#e6eef0", "#d9e5f2",
        "#ffffff", "#306897", "#388e8e", "#f2ecd9",
        "#a52a00", "#0000ff", "#4da619", "#3399ff",
        "#800080", "#808080", "#7b7bc0" }, true)
    };
  }
}
