/*
 * Read model of a cut with its name, timestamps, status, and the id-name pairs of its brands and
 * features.
 */
using Core.Contracts.Http;

namespace Platform.Products.LegacyRussian.Cuts.Retrieval;

public class Cut
{
    public Guid Id { get; set; }
    public string Name { get; set; } = null!;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public CutStatus Status { get; set; }
    public IdNameDto[] Brands { get; set; } = null!;
    public IdNameDto[] Features { get; set; } = null!;
}
