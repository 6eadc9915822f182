namespace Brivirel.Desktop.Services;

/// <summary>
/// Configuração de atualizações do Brivirel para Velopack + Azure Blob Storage.
/// </summary>
public static class UpdateConfig
{
    /// <summary>Azure Blob Storage account name.</summary>
    public const string AzureAccount = "exampleaccount";

    /// <summary>Azure Blob Storage container name.</summary>
    public const string AzureContainer = "velopackwin";

    /// <summary>Public blob URL where Velopack releases are hosted.</summary>
    public const string PublicUrl = "https://exampleaccount.blob.example/velopackwin";
}
