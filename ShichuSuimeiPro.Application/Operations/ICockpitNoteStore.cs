/*
 * Contract for per-customer note storage. Every operation is keyed by a customer id; Update and
 * Delete address single entries, and DeleteAll clears a customer's notes.
 */
using System.Text.Json;

namespace ShichuSuimeiPro.Application.Operations;

public interface ICockpitNoteStore
{
    IReadOnlyList<CockpitNoteEntry> Load(string customerId);

    void Append(string customerId, CockpitNoteEntry entry);

    void Update(string customerId, CockpitNoteEntry entry);

    void Delete(string customerId, string entryId);

    void DeleteAll(string customerId);
}
