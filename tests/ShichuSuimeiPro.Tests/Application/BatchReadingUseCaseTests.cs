using System.Text;
using Microsoft.Extensions.DependencyInjection;
using ShichuSuimeiPro.Application.Batch;

namespace ShichuSuimeiPro.Tests.Application;

public class BatchReadingUseCaseTests
{
    [Fact]
    public void Batch_reads_every_person_and_keeps_a_rejected_row()
    {
        var dir = AppServices.TempDir();
        var input = Path.Combine(dir, "clients.csv");
        File.WriteAllText(input, "氏名,生年月日,性別,時刻\n山田花子,1990/05/15,女,10:30\n\n\"鈴木,太郎\",1987-11-3,M\n誤入力,1990/13/45,男\n", Encoding.UTF8);
        using var sp = AppServices.Build(dir);

        var result = sp.GetRequiredService<BatchReadingUseCase>().Execute(input, "STANDARD_JP", Path.Combine(dir, "out.csv"));

        Assert.Equal((3, 2, 1), (result.Total, result.Success, result.Failed));
        Assert.Equal("鈴木,太郎", result.Rows[1].DisplayName);
        Assert.Equal("1987/11/03", result.Rows[1].BirthDate);
        Assert.EndsWith(" (時不明)", result.Rows[1].FourPillars);
        Assert.Equal("生年月日の形式が不正（yyyy/MM/dd）", result.Rows[2].Error);
        Assert.Equal("", result.Rows[2].FourPillars);
        var csv = File.ReadAllLines(result.OutputCsvPath, Encoding.UTF8);
        Assert.Equal("氏名,生年月日,性別,四柱,日干,身強身弱,格局,用神,空亡,エラー", csv[0]);
        Assert.StartsWith("\"鈴木,太郎\",1987/11/03,男,", csv[2]);
    }

    [Fact]
    public void A_missing_input_file_is_refused_before_anything_is_written()
    {
        var dir = AppServices.TempDir();
        using var sp = AppServices.Build(dir);
        Assert.Throws<FileNotFoundException>(() => sp.GetRequiredService<BatchReadingUseCase>().Execute(Path.Combine(dir, "none.csv"), "STANDARD_JP"));
        Assert.Empty(Directory.GetFiles(dir));
    }
}
