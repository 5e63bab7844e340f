using System.Security.Cryptography;
using System.Text;

namespace Platform.Products.Storage;

/// <summary>
/// Ids of entities named once for all (cuts, features, words): the same name always gives the same
/// id.
/// </summary>
public static class IdByNameGenerator
{
    public static Guid Generate(string name) => new(MD5.HashData(Encoding.UTF8.GetBytes(name)));
}
