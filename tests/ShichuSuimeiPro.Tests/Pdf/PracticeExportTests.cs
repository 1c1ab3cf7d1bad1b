/*
 * Exercises the practice exports: the mail reading draft and its PDF, the follow-up letter, the
 * appointment prep sheet, the text and RTF report, and the iCalendar file. Most builders and
 * exporters are called directly, in the order the app's command-line handlers call them, with a
 * container only where stores or readings are needed. PDF output is read back with pdftotext in
 * layout mode and stripped of all whitespace, so phrases match wherever the lines wrap. The last
 * test checks that each rejected request throws before its output folder is created.
 */
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Application.Readings;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Pdf;
using ShichuSuimeiPro.Tests.Application;
using ShichuSuimeiPro.Tests.Core;
using ShichuSuimeiPro.Tests.FortuneKit;

namespace ShichuSuimeiPro.Tests.Pdf;

/// <summary>Mail reading pack, follow-up letter, prep sheet, text/RTF report and ICS export.</summary>
public sealed class PracticeExportTests
{
    /// <summary>
    /// Shared by the prep sheet, ICS and rejection tests.
    /// </summary>
    private static readonly DateOnly Day = new(2026, 3, 10);

    /// <summary>The PDF's text as pdftotext extracts it in layout order, whitespace removed (lines wrap anywhere).</summary>
    private static string PdfText(string path)
    {
        using var process = Process.Start(new ProcessStartInfo("pdftotext", ["-layout", "-enc", "UTF-8", path, "-"]) { RedirectStandardOutput = true })!;
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // Removing all whitespace also removes spaces inside phrases, so expected strings must
        // contain none (see the Replace at the prep-sheet chart check).
        return Regex.Replace(text, @"\s", "");
    }

    [Fact]
    public void MailDraftOfTheRequestedLengthAndItsPdfWithTheTemplatesFilledIn()
    {
        var dir = AppServices.TempDir();
        using var sp = AppServices.Build(dir);
        // The loose name resolves to the work category, whose ReadingTheme drives the reading.
        var category = MailDraftBuilder.ResolveCategoryFromLoose("仕事運");
        var reading = sp.GetRequiredService<ExecuteReadingUseCase>().Execute(AppServices.Hanako, "STANDARD_JP", category.ReadingTheme);

        // The target is 1200 characters. The draft reports its own count and the accepted bounds,
        // and the count must fall within them.
        var draft = MailDraftBuilder.Build(reading.Text.DeliveryText, category.Id, 1200);

        Assert.InRange(draft.CharCount, draft.LowerBound, draft.UpperBound);
        Assert.Contains(draft.UsedHeadings, h => h.StartsWith("仕事の深掘り", StringComparison.Ordinal));
        var templates = new JsonMailTemplateStore(Path.Combine(dir, "mail-templates.json")).Load();
        // Fills both placeholders. The PDF must then contain no "{customerName}".
        string Fill(string t) => t.Replace("{customerName}", "山田花子").Replace("{category}", category.Label);
        var result = new MailReadingPdfExporter().Export(new MailReadingPdfRequest(
            "山田花子", category.Label, 1200, draft.Text, Fill(templates.Greeting), Fill(templates.Closing), Fill(templates.Disclaimer), dir, null, SaveAlsoJson: true));

        var text = PdfText(result.OutputPath);
        Assert.Contains("このたびは「仕事」のご相談をお寄せいただき", text);
        Assert.Contains("【" + draft.UsedHeadings[^1] + "】", text);
        Assert.Contains("専門家へご相談ください", text);
        Assert.DoesNotContain("{customerName}", text);
        // SaveAlsoJson writes a .json file beside the PDF with the same base name.
        Assert.True(File.Exists(Path.ChangeExtension(result.OutputPath, ".json")));
    }

    /// <summary>
    /// Japanese, English and upper-case names map to ids, while null and unknown names fall back to
    /// "general".
    /// </summary>
    [Theory]
    [InlineData(null, "general")]
    [InlineData("恋愛運", "love")]
    [InlineData("career", "work")]
    [InlineData("MONEY", "money")]
    [InlineData("占い全般", "general")]
    public void LooseCategoryNames(string? text, string id) => Assert.Equal(id, MailDraftBuilder.ResolveCategoryFromLoose(text).Id);

    [Fact]
    public void FollowUpFindsTheCustomersAtATurningPointAndWritesALetter()
    {
        var today = new DateOnly(2026, 3, 1);
        var customers = new (string, string, DateOnly, TimeOnly?, Gender)[]
        {
            ("C1", "山田花子", new DateOnly(1990, 3, 15), new TimeOnly(10, 30), Gender.Female),
            ("C2", "鈴木太郎", new DateOnly(1987, 11, 3), new TimeOnly(23, 30), Gender.Male),
        };
        // C1's birthday, two weeks after today, must be among the detected events.
        var events = FollowUpDetector.DetectAll(CoreCharts.Engine, customers, today, 1);
        Assert.Contains(events, e => e.CustomerId == "C1" && e.Kind == FollowUpKinds.Birthday && e.Date == new DateOnly(2026, 3, 15));

        // As App --export-followup does for the customer of the first event.
        var target = customers.First(c => c.Item1 == events[0].CustomerId);
        // The chart uses the detector's default profile and the current year, the same as the
        // events were based on.
        var chart = CoreCharts.Engine.Calculate(new(target.Item2, target.Item3, target.Item4, target.Item5), FollowUpDetector.DefaultProfile, today.Year);
        var snapshot = LiveCockpitSnapshotBuilder.Build(CoreCharts.Engine, chart, today);
        // This file does not exist in the fresh folder, so the templates are whatever Load returns
        // for a missing file.
        var templates = new JsonMailTemplateStore(Path.Combine(AppServices.TempDir(), "none.json")).Load();
        // Only the events of the chosen customer go into the letter.
        var mine = events.Where(e => e.CustomerId == target.Item1).ToList();
        string Fill(string t) => t.Replace("{customerName}", target.Item2).Replace("{category}", "今月のお便り");
        var result = new FollowUpLetterPdfExporter().Export(new FollowUpLetterPdfRequest(
            target.Item1, target.Item2, snapshot.ThisMonth!.TermLabel, snapshot.ThisMonth.Pillar.Kanji, snapshot.ThisMonth.StemTenGod,
            snapshot.ThisYear.IsVoidYear, chart.Profile.VoidLabel, mine,
            Fill(templates.Greeting), Fill(templates.Closing), Fill(templates.Disclaimer), AppServices.TempDir()));

        var text = PdfText(result.OutputPath);
        Assert.Equal(1, result.PageCount);
        Assert.Contains($"{target.Item2}様", text);
        Assert.Contains(snapshot.ThisMonth.TermLabel + snapshot.ThisMonth.Pillar.Kanji + snapshot.ThisMonth.StemTenGod, text);
        // The expected phrase depends on whether this year is a void year.
        Assert.Contains($"今年は{chart.Profile.VoidLabel}の年か" + (snapshot.ThisYear.IsVoidYear ? "該当あり" : "なし"), text);
        Assert.All(mine, e => Assert.Contains(e.Kind + e.Title, text));
    }

    [Fact]
    public async Task PrepSheetForADayWithTwoAppointments()
    {
        // Both stores must be initialized before customers, sessions or appointments are written.
        using var host = new FortuneKitHost();
        await host.Get<InitializeCustomerStoreUseCase>().ExecuteAsync();
        await host.Get<InitializePracticeStoreUseCase>().ExecuteAsync();
        var hanako = await host.Get<CreateCustomerUseCase>().ExecuteAsync(new CreateCustomerRequest("山田花子", "", new DateOnly(1990, 5, 15), new TimeOnly(10, 30), Gender.Female, null, ""));
        await host.Get<CreateReadingSessionUseCase>().ExecuteAsync(new CreateReadingSessionRequest(hanako.CustomerId, "STANDARD_JP", "転職", "", "", "", "", ""));
        var notes = new JsonCockpitNoteStore(Path.Combine(host.Root, "cockpit-notes.json"));
        // A saved note. The newest note by SavedAt is the one picked for the sheet.
        notes.Append(hanako.CustomerId, new CockpitNoteEntry(DateTimeOffset.Now, "仕事", 300, "上司との関係を気にしている", "N-1"));
        var book = host.Get<CreateAppointmentUseCase>();
        // The 14:00 booking is for a name with no customer record, the 10:00 booking is for the
        // registered customer, and the third booking is on the next day. The sheet should
        // therefore list two bookings, mark one as unregistered and put 10:00 first, although it
        // was booked second.
        await book.ExecuteAsync(new CreateAppointmentRequest("佐藤一郎", new DateTimeOffset(Day.ToDateTime(new TimeOnly(14, 0))), 5000, "金運", "予約", ""));
        await book.ExecuteAsync(new CreateAppointmentRequest("山田花子", new DateTimeOffset(Day.ToDateTime(new TimeOnly(10, 0))), 8000, "仕事", "予約", ""));
        await book.ExecuteAsync(new CreateAppointmentRequest("山田花子", new DateTimeOffset(Day.AddDays(1).ToDateTime(new TimeOnly(10, 0))), 8000, "仕事", "予約", ""));

        // As App --export-prepsheet does.
        var customers = await host.Get<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 500, 0));
        var inputs = new List<PrepSheetEntry>();
        // Bookings are matched to Day by the local calendar date of ScheduledAt.
        foreach (var appointment in (await host.Get<ListAppointmentsUseCase>().ExecuteAsync(2000)).Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) == Day))
        {
            // Names are compared exactly after trimming. A lookup is made only when exactly one
            // customer matches, and more than one match sets hasDuplicateNames.
            var matches = customers.Where(c => c.DisplayName == appointment.CustomerName.Trim()).ToList();
            var single = matches.Count == 1 ? matches[0] : null;
            var lookup = single is null ? null : new PrepSheetContentBuilder.CustomerLookup(single.CustomerId, single.DisplayName, single.BirthDate, single.BirthTime, single.Gender);
            // Only the most recent session is fetched, with a limit of 1.
            var session = single is null ? null : (await host.Get<ListReadingSessionsUseCase>().ExecuteAsync(single.CustomerId, 1)).FirstOrDefault();
            var note = single is null ? null : notes.Load(single.CustomerId).OrderByDescending(n => n.SavedAt).FirstOrDefault();
            inputs.Add(PrepSheetContentBuilder.Build(CoreCharts.Engine, appointment, lookup, Day, session, note, hasDuplicateNames: matches.Count > 1));
        }

        var result = new PrepSheetPdfExporter().Export(new PrepSheetPdfRequest(Day, inputs, Path.Combine(host.Root, "out")));

        var text = PdfText(result.OutputPath);
        Assert.Contains("予約2件", text);
        var chart = CoreCharts.Engine.Calculate(new("山田花子", new DateOnly(1990, 5, 15), new TimeOnly(10, 30), Gender.Female), CalculationProfile.Standard, 2026);
        // Spaces are removed from the pillar kanji because PdfText strips all whitespace.
        Assert.Contains("四柱：" + CoreCharts.Kanji(chart).Replace(" ", ""), text);
        Assert.Contains("上司との関係を気にしている", text);
        Assert.Contains("転職", text);
        Assert.Contains("顧客台帳に登録がありません", text);
        Assert.True(text.IndexOf("10:00", StringComparison.Ordinal) < text.IndexOf("14:00", StringComparison.Ordinal));
    }

    [Fact]
    public void ReadingAsTextAndAsRtfReadBack()
    {
        var dir = AppServices.TempDir();
        var lines = new[] { new ReadingLineDto("命式", "日柱", "甲子", ""), new ReadingLineDto("判定", "格局", "正官格", "月支から") };
        // The body holds braces and a backslash, which RTF has to escape.
        TextReportExportRequest Request(TextReportFormat format) =>
            new("山田花子", "仕事", "標準", "【総合所見】\n命式は{甲}\\です。", lines, dir, format, null);

        var txt = new TextReportExporter().Export(Request(TextReportFormat.PlainText));
        var rtf = new TextReportExporter().Export(Request(TextReportFormat.Rtf));

        var bytes = File.ReadAllBytes(txt.OutputPath);
        // The plain-text file starts with the UTF-8 byte order mark.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes[..3]);
        var plain = Encoding.UTF8.GetString(bytes[3..]);
        Assert.Contains("【総合所見】", plain);
        Assert.Contains("格局: 正官格（月支から）", plain);
        var raw = File.ReadAllText(rtf.OutputPath, Encoding.ASCII);
        Assert.StartsWith(@"{\rtf1", raw);
        Assert.True(raw.All(c => c < 0x80));
        var decoded = Regex.Replace(raw, @"\\u(-?\d+)\?", m => ((char)(short)int.Parse(m.Groups[1].Value)).ToString());
        Assert.Contains(@"命式は\{甲\}\\です。", decoded);
        Assert.Contains("格局: 正官格（月支から）", decoded);
        Assert.Contains("対象：山田花子 様", decoded);
        // Every character is ASCII and so one byte, so the length in characters equals
        // BytesWritten.
        Assert.Equal(rtf.BytesWritten, raw.Length);
    }

    [Fact]
    public void IcsOfTheAppointmentsInAWindowAndOfAnEmptyWindow()
    {
        var dir = AppServices.TempDir();
        // Every booking is at 10:00 local time. The categories hold a semicolon that must be
        // escaped.
        AppointmentDto At(string id, string name, DateOnly day, string notes) =>
            new(id, name, new DateTimeOffset(day.ToDateTime(new TimeOnly(10, 0))), 5000, "仕事;転職", "予約", notes);
        // With a 7-day window from Day, A1 (day 0) and A2 (day 6) are inside, while A3 (day 7) and
        // A4 (day -1) are not, which gives 2 events. A1's note of 40 three-byte characters is long
        // enough to force line folding.
        var appointments = new[]
        {
            At("A1", "山田花子", Day, new string('長', 40) + "、メモ,です"),
            At("A2", "鈴木太郎", Day.AddDays(6), ""),
            At("A3", "佐藤一郎", Day.AddDays(7), ""),
            At("A4", "高橋", Day.AddDays(-1), ""),
        };

        var result = new IcsExporter().Export(new IcsExportRequest(appointments, Day, 7, dir));
        var empty = new IcsExporter().Export(new IcsExportRequest(appointments, new DateOnly(2030, 1, 1), 31, dir));

        Assert.Equal(2, result.EventCount);
        var raw = File.ReadAllText(result.OutputPath, Encoding.UTF8);
        // Every line break must be CRLF, never a bare LF.
        Assert.DoesNotMatch(@"[^\r]\n", raw);
        // Each physical line is at most 75 UTF-8 octets, as iCalendar folding requires.
        Assert.All(raw.Split("\r\n"), line => Assert.InRange(Encoding.UTF8.GetByteCount(line), 0, 75));
        // Unfolding removes each CRLF followed by a space, so a folded value reads whole again.
        var unfolded = raw.Replace("\r\n ", "");
        Assert.Contains("SUMMARY:鑑定：山田花子", unfolded);
        // Start times are written in UTC with a Z suffix.
        Assert.Contains($"DTSTART:{appointments[0].ScheduledAt.UtcDateTime:yyyyMMdd'T'HHmmss'Z'}", unfolded);
        // The semicolon is escaped, and the line break inside DESCRIPTION becomes the two
        // characters \n.
        Assert.Contains(@"テーマ：仕事\;転職\n", unfolded);
        Assert.Contains(@"長、メモ\,です", unfolded);
        Assert.DoesNotContain("佐藤一郎", unfolded);
        // A window with no bookings still writes the calendar wrapper, with no VEVENT.
        Assert.Equal(0, empty.EventCount);
        var none = File.ReadAllText(empty.OutputPath);
        Assert.StartsWith("BEGIN:VCALENDAR\r\nVERSION:2.0\r\n", none);
        Assert.EndsWith("END:VCALENDAR\r\n", none);
        Assert.DoesNotContain("VEVENT", none);
    }

    [Fact]
    public void RejectedRequestsWriteNothing()
    {
        var dir = Path.Combine(AppServices.TempDir(), "out");
        // Each request below is rejected: whitespace-only text, length 0, blank fields, empty
        // lists, a blank folder or a zero-day window.
        Assert.Throws<ArgumentException>(() => MailDraftBuilder.Build(" ", "general", 1200));
        Assert.Throws<ArgumentOutOfRangeException>(() => MailDraftBuilder.Build("【a】\nb。", "general", 0));
        Assert.Throws<ArgumentException>(() => new MailReadingPdfExporter().Export(new MailReadingPdfRequest("山田花子", "仕事", 1200, " ", "", "", "", dir, null)));
        Assert.Throws<ArgumentException>(() => new FollowUpLetterPdfExporter().Export(new FollowUpLetterPdfRequest("", " ", "", "", "", false, "空亡", [], "", "", "", dir)));
        Assert.Throws<ArgumentException>(() => new PrepSheetPdfExporter().Export(new PrepSheetPdfRequest(Day, [], " ")));
        Assert.Throws<ArgumentException>(() => new TextReportExporter().Export(new TextReportExportRequest("", null, "", "", [], dir, TextReportFormat.Txt, null)));
        Assert.Throws<ArgumentException>(() => new IcsExporter().Export(new IcsExportRequest([], Day, 0, dir)));
        // None of the rejected calls created the output folder.
        Assert.False(Directory.Exists(dir));
    }
}
