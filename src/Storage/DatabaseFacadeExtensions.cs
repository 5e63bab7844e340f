using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Platform.Products.Storage;

public static class DatabaseFacadeExtensions
{
    /// <summary>
    /// Opens the context's own connection, so that Dapper runs on it and inside its transaction.
    /// </summary>
    public static async Task<DbConnection> GetOpenConnectionAsync(this DatabaseFacade database, CancellationToken ct = default)
    {
        await database.OpenConnectionAsync(ct);
        return database.GetDbConnection();
    }
}
