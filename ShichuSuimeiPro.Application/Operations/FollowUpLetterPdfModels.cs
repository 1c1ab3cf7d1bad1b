/*
 * Immutable records carry a follow-up letter's contents in and report the finished PDF's path,
 * size and page count back.
 */
using System;
using System.Collections.Generic;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Application.Operations;

/// <summary>
/// Profile, IsTrial and DesignThemeId may be omitted, defaulting to null, false and null.
/// </summary>
public sealed record FollowUpLetterPdfRequest(
    string CustomerId,
    string CustomerName,
    string ThisMonthTermLabel,
    string ThisMonthPillarKanji,
    string ThisMonthTenGod,
    bool ThisYearIsVoid,
    string VoidLabel,
    IReadOnlyList<FollowUpEvent> UpcomingEvents,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>
/// Same fields as LecturerKitPdfResult, without MaskedCellCount.
/// </summary>
public sealed record FollowUpLetterPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
