/*
 * Checks encrypted backup and restore of the customer database. A backup file must not expose the
 * SQLite header or customer text. Restoring a valid backup replaces the whole database. An altered
 * file, a non-backup file, or a backup read with a different key file must throw
 * InvalidDataException and leave the database byte-for-byte unchanged.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;

namespace ShichuSuimeiPro.Tests.FortuneKit;

public class BackupTests
{
    /// <summary>
    /// Adds a customer with fixed birth data and returns the stored display name.
    /// </summary>
    private static async Task<string> AddCustomer(FortuneKitHost host, string name) =>
        (await host.Get<CreateCustomerUseCase>().ExecuteAsync(
            new CreateCustomerRequest(name, "", new DateOnly(1985, 1, 2), null, Gender.Male, null, ""))).DisplayName;

    /// <summary>
    /// Lists up to 100 customers with an empty query, from offset 0.
    /// </summary>
    private static async Task<string[]> Names(FortuneKitHost host) =>
        (await host.Get<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 100, 0))).Select(c => c.DisplayName).ToArray();

    [Fact]
    public async Task Backup_is_encrypted_and_restores_the_database()
    {
        using var host = new FortuneKitHost();
        await host.Get<InitializeCustomerStoreUseCase>().ExecuteAsync();
        await AddCustomer(host, "佐藤花子");
        // The backup goes into a folder under the host's temporary root, and the call returns the
        // written file's path.
        var backup = await host.Get<CreateBackupUseCase>().ExecuteAsync(Path.Combine(host.Root, "Backups"));
        Assert.StartsWith("shichu-suimei-pro-", Path.GetFileName(backup));
        var bytes = File.ReadAllBytes(backup);
        // Neither the SQLite file header nor the UTF-8 bytes of a customer name may appear
        // anywhere in the backup.
        Assert.Equal(-1, bytes.AsSpan().IndexOf("SQLite format 3"u8));
        Assert.Equal(-1, bytes.AsSpan().IndexOf("佐藤花子"u8));

        await AddCustomer(host, "鈴木一郎");
        await host.Get<RestoreBackupUseCase>().ExecuteAsync(backup);
        // The customer added after the backup is gone, so restore replaces the database instead of
        // merging into it.
        Assert.Equal(["佐藤花子"], await Names(host));
    }

    [Theory]
    [InlineData("tampered")]
    [InlineData("foreign")]
    [InlineData("other-key")]
    public async Task Altered_or_foreign_file_is_refused_and_the_database_is_left_as_it_was(string kind)
    {
        using var host = new FortuneKitHost();
        await host.Get<InitializeCustomerStoreUseCase>().ExecuteAsync();
        await AddCustomer(host, "佐藤花子");
        var backup = await host.Get<CreateBackupUseCase>().ExecuteAsync(Path.Combine(host.Root, "Backups"));
        await AddCustomer(host, "鈴木一郎");
        var bytes = File.ReadAllBytes(backup);
        switch (kind)
        {
            // Flips the lowest bit of the fifth-to-last byte, a single-bit change near the end of
            // the file.
            case "tampered": bytes[^5] ^= 0x01; File.WriteAllBytes(backup, bytes); break;
            // Puts the raw database file where the backup was, a file that was never produced by
            // the backup service.
            case "foreign": File.Copy(host.DatabasePath, backup, overwrite: true); break;
            // Overwrites the key file beside the database with a different random 32-byte key, so
            // the untouched backup is read with the wrong key.
            case "other-key": File.WriteAllBytes(host.DatabasePath + ".backup-key", RandomNumberGenerator.GetBytes(32)); break;
        }
        // Hashing the database before and after proves that a refused restore writes nothing to
        // it.
        var before = SHA256.HashData(File.ReadAllBytes(host.DatabasePath));

        await Assert.ThrowsAsync<InvalidDataException>(() => host.Get<RestoreBackupUseCase>().ExecuteAsync(backup));
        Assert.Equal(before, SHA256.HashData(File.ReadAllBytes(host.DatabasePath)));
        // Both customers are still present, so the refused restore left search results unchanged
        // as well.
        Assert.Equal(["鈴木一郎", "佐藤花子"], await Names(host));
    }
}
