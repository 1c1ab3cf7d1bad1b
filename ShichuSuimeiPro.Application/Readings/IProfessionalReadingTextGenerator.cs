/*
 * Contract that turns a chart and a theme string into a reading text DTO.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using ShichuSuimeiPro.Core.Domain;
using ShichuSuimeiPro.Core.Services;

namespace ShichuSuimeiPro.Application.Readings;

public interface IProfessionalReadingTextGenerator
{
    ReadingTextDto Generate(ChartResult chart, string theme);
}
