/// <summary>
/// Program version text, stored as a compile-time string constant.
/// </summary>
public static class Versao {
  public const string Numero = "1.0";
}
