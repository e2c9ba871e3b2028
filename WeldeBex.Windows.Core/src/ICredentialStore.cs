/*
 * Contract to read, save and delete a single API key string.
 */
namespace WeldeBex.Windows.Core;

public interface ICredentialStore
{
    string? Read();
    void Save(string apiKey);
    void Delete();
}
