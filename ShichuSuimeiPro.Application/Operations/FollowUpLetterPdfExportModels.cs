/*
 * Contract for a follow-up letter PDF. The request and result records live in
 * FollowUpLetterPdfModels.cs.
 */
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Rulesets;

namespace ShichuSuimeiPro.Application.Operations;

public interface IFollowUpLetterPdfExporter
{
    FollowUpLetterPdfResult Export(FollowUpLetterPdfRequest request);
}
