/*
 * Immutable record reporting a written lecturer kit PDF and the outcome message.
 */
using System;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Positional record, so two results are equal when every field is equal.
/// </summary>
public sealed record LecturerKitPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int MaskedCellCount,
    DateTimeOffset CreatedAt,
    string Message);
