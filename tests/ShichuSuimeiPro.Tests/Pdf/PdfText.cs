using System.Diagnostics;
using FortuneKit.Application.Operations;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Operations;
using ShichuSuimeiPro.Core.Services;
using ShichuSuimeiPro.Pdf;

namespace ShichuSuimeiPro.Tests.Pdf;

/// <summary>Reads a written PDF back: its text per page through poppler's pdftotext (which gives the full-width space as a plain one).</summary>
internal static class PdfText
{
    public static string[] Pages(string pdfPath)
    {
        using var process = Process.Start(new ProcessStartInfo("pdftotext", ["-enc", "UTF-8", pdfPath, "-"])
        {
            RedirectStandardOutput = true,
            StandardOutputEncoding = System.Text.Encoding.UTF8,
        })!;
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        // pdftotext ends every page with a form feed.
        return text.Split('\f')[..^1];
    }

    /// <summary>The PDF services registered as App.ConfigureServices (007) registers them; the layout file sits in dir.</summary>
    public static ServiceProvider Services(string dir)
    {
        var services = new ServiceCollection();
        services.AddSingleton<ISolarTermProvider>(_ => Core.CoreCharts.Terms);
        services.AddSingleton<IShichuCalculationEngine, ShichuCalculationEngine>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(Path.Combine(dir, "report-layout.json")));
        services.AddSingleton<IReadingReportExporter, SimplePdfReportExporter>();
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddSingleton<IKaiunTechoPdfExporter, KaiunTechoPdfExporter>();
        services.AddSingleton<IMonthlyDeepReportPdfExporter, MonthlyDeepReportPdfExporter>();
        services.AddSingleton<IRuleSetComparisonPdfExporter, RuleSetComparisonPdfExporter>();
        services.AddSingleton<IFamilyMatrixPdfExporter, FamilyMatrixPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, LecturerKitPdfExporter>();
        services.AddTransient<ExportPdfReportUseCase>();
        return services.BuildServiceProvider();
    }

    /// <summary>Plain SVG markup standing in for the charts (ChartSvgBuilder comes with 006).</summary>
    public static string Svg(string label) =>
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"300\" height=\"200\" viewBox=\"0 0 300 200\">"
        + "<rect x=\"5\" y=\"5\" width=\"290\" height=\"190\" fill=\"#F6F2E9\" stroke=\"#1F3A5F\"/>"
        + "<polygon points=\"150,20 260,90 220,180 80,180 40,90\" fill=\"#B39B62\" fill-opacity=\"0.5\" stroke=\"#8E2F3C\"/>"
        + "<circle cx=\"150\" cy=\"100\" r=\"30\" fill=\"none\" stroke=\"#1F9D57\" stroke-width=\"3\"/>"
        + $"<text x=\"20\" y=\"30\" font-size=\"16\">{label}</text></svg>";
}
