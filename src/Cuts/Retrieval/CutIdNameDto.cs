/*
 * Id-name pair that also carries the cut's status.
 */
using Core.Contracts.Http;

namespace Platform.Products.LegacyRussian.Cuts.Retrieval;

public class CutIdNameDto : IdNameDto
{
    public CutStatus Status { get; set; }
}
